/*
 * Renders one unit entry in a factory order list. Each UnitDetails is classified as new_unit,
 * available, locked or limit, and that state drives which logical group is shown, the dimming and
 * whether the button can be pressed. Refresh gets the state from GetCurrentState and rebuilds the
 * groups only when the bound data object or the state changes. It then fills the content for that
 * state, the icon, the built-units counter and the info button. Most setters remember the last
 * value they applied (star count, cost and style, icon class, unit count) and return early when it
 * repeats, so refreshing an unchanged row touches few UI objects. Clicks go up the hierarchy
 * through SendMessageUpwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIOrderUnitsItemWidget : UIScrollItem
{
    private const string LOCKED_GROUP_NAME = "locked";
    private const string AVAILABLE_GROUP_NAME = "available";
    private const string NEW_UNIT_GROUP_NAME = "new_unit";
    private const string LIMIT_GROUP_NAME = "limit";
    public int ClassId = -1;
    public Image[] Stars;
    public GameObject IconContainer;
    public Image Icon;
    public UIIconValueCostCounter Cost;
    public GameObject UnitsCountGroup;
    public GameObject InfoButton;
    public FxText LockedText;
    public FxText NewItemText;
    public FxText UnitsInQueue;
    public FxFontStyle availableStyle;
    public FxFontStyle unavailableStyle;
    public FX_Btn itemButton;
    public CanvasGroup canvasGroup;

    /// <summary>
    /// Starting these caches at int.MinValue lets the first EnableStars and
    /// SetupUnitsCountGroupActivity calls get past their equality checks and apply.
    /// </summary>
    private int _lastEnabledStarsCount = int.MinValue;
    private int _lastAlreadyBuiltUnitsCount = int.MinValue;
    private State _currentState;
    /// <summary>
    /// A cost of -1 with ResourceType.none differs from any real cost, so the first SetupCost call
    /// draws the counter.
    /// </summary>
    private CostValueType _previousCost = new CostValueType(-1, ResourceType.none);
    private FxFontStyle _previousFontStyle;
    private int _lastUnitClass;

    private const string INFO_CLICK_HANDLER = "InfoClickHandler";
    private const string ITEM_CLICK_HANDLER = "ItemClickHandler";

    private enum State
    {
        new_unit,
        available,
        locked,
        limit
    }

    /// <summary>
    /// The info button is visible only once the tutorial is completed, and SetActive is called only
    /// when the visibility has to change.
    /// </summary>
    public void ControlInfoButtonActivity()
    {
        bool tutorialCompleted = ClassSingleton<LibModel>.get.TutorialCompleted();
        if (InfoButton.activeSelf == tutorialCompleted)
        {
            return;
        }
        InfoButton.SetActive(tutorialCompleted);
    }


    public void EnableStars(int starsToEnable)
    {
        if (_lastEnabledStarsCount == starsToEnable)
        {
            return;
        }
        // Requests above Stars.Length are clamped: asking for 7 on a five-star row lights all
        // five, and the clamped value is what gets cached.
        starsToEnable = Mathf.Min(starsToEnable, Stars.Length);
        for (int i = starsToEnable; i < Stars.Length; i++)
        {
            Stars[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < starsToEnable; i++)
        {
            Stars[i].gameObject.SetActive(true);
        }
        _lastEnabledStarsCount = starsToEnable;
    }

    protected override void Refresh(IScrollItemData itemData)
    {
        // This is read before base.Refresh runs. When itemData is a different object, the logical
        // groups are rebuilt even if the state has not changed.
        var isDataNew = itemData != ScrollItemData;
        base.Refresh(itemData);
        var data = itemData as UnitDetails;
        // Reset first, so any data that is not UnitDetails leaves ClassId at -1.
        ClassId = -1;
        if (data == null)
        {
            return;
        }
        ClassId = data.ClassId;
        State currentState = GetCurrentState(data);
        if (isDataNew || _currentState != currentState)
        {
            DisableAllLogicalGroups();
            SwitchOnGroupByCurrentState(currentState);
        }
        _currentState = currentState;
        SetupIcon(data.ClassId);
        Cost.ResourceIconsSetupMapping = GlobalConstants.UIResourcesIconsSmall;
        // Only available and new_unit rows can be pressed. Locked and limit rows stay visible but
        // ignore input.
        itemButton.interactable = currentState == State.available || currentState == State.new_unit;

        SetupContentByCurrentState(data, currentState);
        SetupUnitsCountGroupActivity(data);
        ControlInfoButtonActivity();
    }

    private void SetupUnitsCountGroupActivity(UnitDetails data)
    {
        // The built count comes from the model's factory_units table, keyed by the factory id and
        // then the class id.
        int unitsCount = ClassSingleton<LibModel>.get.Get("factory_units",
            data.factoryId.ToString(), data.ClassId.ToString());
        if (_lastAlreadyBuiltUnitsCount == unitsCount)
        {
            return;
        }
        _lastAlreadyBuiltUnitsCount = unitsCount;

        // The counter group appears only when at least one unit of this class exists. The text is
        // still updated for a count of zero.
        var unitsExist = unitsCount > 0;
        if (UnitsCountGroup.activeSelf != unitsExist)
        {
            UnitsCountGroup.SetActive(unitsExist);
        }
        UnitsInQueue.text = TextHelper.ToDigitNumber(unitsCount);
    }

    private void SetupContentByCurrentState(UnitDetails data, State currentState)
    {
        switch (currentState)
        {
            case State.available:
                EnableStars(data.Level);
                SetupCost(data);
                break;
            case State.locked:
                LockedText.text = !data.LabUnit
                    ? string.Format(GlobalConstants.FactoryStrings.FactoryRequired, data.RequiredFactoryLevel)
                    : string.Format(GlobalConstants.FactoryStrings.UnitsLaboratoryRequired, data.RequiredUnitLabLevel);
                break;
            case State.new_unit:
                NewItemText.text = GlobalConstants.DialogStrings.NewUnit;
                break;
            case State.limit:
                LockedText.text = GlobalConstants.ActionsErrorsCodes.LocalizationCodes["limit_has_been_reached_no_format"];
                break;
        }
    }

    private void SetupCost(UnitDetails data)
    {
        // The style depends on whether resources are enough right now. The counter is redrawn only
        // when the cost value, the cost type or that style differs from the last drawn one.
        var style = CostValueType.EnoughResources(data.UnitCost) ? availableStyle : unavailableStyle;
        if (_previousCost.Value == data.UnitCost.Value && _previousCost.Type == data.UnitCost.Type &&
            _previousFontStyle == style)
        {
            return;
        }
        Cost.SetupCost(data.UnitCost, style, true, TextAnchor.MiddleCenter);
        _previousCost.Value = data.UnitCost.Value;
        _previousCost.Type = data.UnitCost.Type;
        _previousFontStyle = style;
    }

    /// <summary>
    /// Unavailable units are always locked. Available ones become new_unit when IsNew is set, and
    /// any available unit becomes limit when its housing would overflow capacity.
    /// </summary>
    private static State GetCurrentState(UnitDetails data)
    {
        State currentState = data.Available ? State.available : State.locked;
        if (data.IsNew && data.Available)
        {
            currentState = State.new_unit;
        }

        var config = LibProcessor.GetConfigUnitByCode(data.Code);
        int housingSpace = (int) config.GetValueOrDefault("HousingSpace", 0);

        if (data.Available)
        {
            // Example: with currentUnits 18, HousingSpace 3 and maxUnits 20, 21 exceeds 20, so the
            // state is limit. With maxUnits 21 the state stays unchanged.
            currentState = (data.currentUnits + housingSpace <= data.maxUnits) ? currentState : State.limit;
        }

        return currentState;
    }

    private void SetupIcon(int unitClass)
    {
        // The atlas is looked up only when the class changes. If no sprite is found, the whole
        // icon container is hidden instead of showing an empty image.
        if (_lastUnitClass == unitClass)
        {
            return;
        }
        if (Icon.SetImageFromAtlas(unitClass.ToString(), false, false))
        {
            IconContainer.SetActive(true);
        }
        else
        {
            IconContainer.SetActive(false);
        }
        _lastUnitClass = unitClass;
    }

    public void InfoClick()
    {
        // This passes the ClassId of the currently bound UnitDetails to the nearest
        // InfoClickHandler up the hierarchy.
        SendMessageUpwards(INFO_CLICK_HANDLER, (ScrollItemData as UnitDetails).ClassId);
    }

    public void ItemClick()
    {
        // This passes the widget itself, so the handler can read ClassId and the bound data from
        // it.
        SendMessageUpwards(ITEM_CLICK_HANDLER, this);
    }

    private void SwitchOnGroupByCurrentState(State currentState)
    {
        switch (currentState)
        {
            case State.available:
                EnableLogicalGroup(AVAILABLE_GROUP_NAME);
                canvasGroup.alpha = 1f;
                break;
            case State.locked:
                EnableLogicalGroup(LOCKED_GROUP_NAME);
                // Locked and limit rows are drawn at half alpha. Available and new_unit rows are
                // drawn fully opaque.
                canvasGroup.alpha = 0.5f;
                break;
            case State.new_unit:
                EnableLogicalGroup(NEW_UNIT_GROUP_NAME);
                canvasGroup.alpha = 1f;
                break;
            case State.limit:
                EnableLogicalGroup(LIMIT_GROUP_NAME);
                canvasGroup.alpha = 0.5f;
                break;
        }
    }
}
