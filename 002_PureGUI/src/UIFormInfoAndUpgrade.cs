/*
 * Fills a Unity dialog that shows an object's stats in one of two modes: info mode, or an upgrade
 * preview that compares the current, next-level and max-level configs. A caller first sets the
 * public data (CurrentObjectData, NextLevelItemConfig, MaxLevelItemConfig, Cost and the hidden
 * flags) and then calls Init. Init resets every group, builds a class name from class_id and finds
 * the matching Info layout in InfoUpgradeSetup. SetupForm then runs texts, timers, stat widgets,
 * model or icon, scrolls, reason text, crystal panel and unit-upgrade timer in that order. Stat
 * widgets are taken from fixed pools marked busy, and each counter text is built from its data
 * item's format strings, counting buff and drone bay bonuses per line. Button clicks only raise
 * UIAction events for the form's owner, and the scroll loading message is cleared by one-shot
 * ScrollPopulated handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Класс формы общей информации и улучшений(Тренировка труппы, исследования,)
/// </summary>
public class UIFormInfoAndUpgrade : UIForm
{
  #region Data
    #region UnityPublicVariables

    public FxText TitleTextSprite;
    public FxText LevelTextSprite;
    public FxText ReasonTextSprite;

    /* Построен
     * в процессе апгрейда
     */
    public FxText InfoBorderDescriptionTextSprite;
    /// <summary>
    /// Every Reset restores the default alignment. The statue alignment replaces it only when
    /// ControlBuffsCapText writes the cap text, so the next object displayed starts with the
    /// default alignment again.
    /// </summary>
    public TextAnchor DefaultAlignmentInfoBorderDescriptionText;
    public TextAnchor StatueBuffAlignmentInfoBorderDescriptionText;

    /* Под островом тут описание у военного
     */
    public FxText DescriptionUnderBordersTextSprite;
    /// <summary>
    /// Shown by SetupSquadUnitsInside when squad housing reaches its limit; Reset hides it again.
    /// </summary>
    public FxText SquadHQIsFullText;

    /* Доступные технологии
     * изучить
     * строить для улучшения башен и ловушек
     */
    public string AvailableTechnologyGroupID;
    public FxText AvailableTechnologyTextSprite;
    /// <summary>
    /// Made visible while a scroll refreshes. It is hidden again when that scroll's ScrollPopulated
    /// handler runs, when UpdateScroll starts, or on Reset.
    /// </summary>
    public FxText LoadingScrollTextSprite;

    /// <summary>
    /// The spacing of this group is chosen in SetupFieldsAndScaleInfoWidgets from the number of
    /// field entries, and the spacing of the line group from the number of lines.
    /// </summary>
    public VerticalLayoutGroup FieldInfoWidgetsGroup;
    public VerticalLayoutGroup LineScalesWidgetsGroup;

    /// <summary>
    /// Logical group enabled only when a populated scroll's content is larger than the scroll,
    /// together with that scroll's arrow buttons.
    /// </summary>
    public string ScrollsUnlockActiveGroupId;

    // Информация о статуе
    public GameObject StatueInfoGroup;
    public FxText StatueBonusLabelTextSprite;
    public FxText StatueReclaimLabelTextSprite;
    public FxText StatueBonusCounterTextSprite;
    public UIIconValueCostCounter StatueReclaimCostCounter;

    /// <summary>
    /// AvailableTechnologyScroll lists AvailableTechnologyItem entries for UnitsAndTechnologies
    /// layouts. LabUnitsAndPerksScroll lists UnitDetails for perk, lab unit and aurora layouts.
    /// UpdateScroll hides both and then activates at most one.
    /// </summary>
    public UIScrollList AvailableTechnologyScroll;
    public UIScrollList LabUnitsAndPerksScroll;

    /// <summary>
    /// Class ids as strings that count as already available. IsPerkOrLabUnitAvailable compares them
    /// by exact string equality, and a null or empty array marks every perk and lab unit as
    /// unavailable.
    /// </summary>
    [HideInInspector]
    public string[] AvailablePerksOrLabUnits;

    /// <summary>
    /// Preassigned widget pools; no widgets are created here. A layout with more entries than
    /// pooled widgets shows only as many entries as the pool holds, in list order.
    /// </summary>
    public List<UIFieldInfoWidget> FieldsWidgetsPool = new List<UIFieldInfoWidget>();
    public List<UILineScaleWidget> LineScaleWidgetsPool = new List<UILineScaleWidget>();

    public FX_Btn BackButton;
    public FX_Btn UnderFieldsInfoButton;

    public GameObject UpgradeButtonGroup;
    public FX_Btn UpgradeButton;
    public UIIconValueCostCounter UpgradeButtonCostCounter;
    public FxFontStyle UpgradeButtonCostAvailableFontStyle;
    public FxFontStyle UpgradeButtonCostUnavailableFontStyle;
    public FxFontStyle UpgradeButtonCostGrayFontStyle;

    public GameObject CancelYesButtonsGroup;
    public UIIconValueCostCounter YesButtonCostCounter;
    public FX_Btn CancelButton;

    public UIRenderer3D Model;
    public UnityEngine.UI.Image ModelGroupIcon;

    public UICrystalsInfoPanel CrystalsPanel;

    public ScrollButtonsController AvailableTechnologyScrollButtons;
    public ScrollButtonsController LabUnitsAndPerksScrollButtons;

    public GameObject UnitUpgradingGroup;
    public FxText UnitUpgradingTimeLabel;
    public FxText UnitUpgradingTimeCounter;
    public UIIconValueCostCounter UnitUpgradingFinishNowButtonCost;

    public GameObject TimeCounterExpLevelGroup;
    public FxText ExpLevelCounterTextSprite;
    public FxText TimeCounterWithIconTextSprite;

    public GameObject UpgradeTimeWithLabelGroup;
    public FxText UpgradeTimeLabelTextSprite;
    public FxText UpgradeTimeCounterTextSprite;

    /// <summary>
    /// Events raised by the click handlers below. The form itself runs no close, upgrade, purchase
    /// or removal logic.
    /// </summary>
    public UIForm.UIAction OnCloseEvent = new UIForm.UIAction();
    public UIForm.UIAction OnUpgradeEvent = new UIForm.UIAction();
    public UIForm.UIAction BackButtonEvent = new UIForm.UIAction();
    public UIForm.UIAction UnderFieldsInfoButtonEvent = new UIForm.UIAction();
    public UIForm.UIAction OnScrollItemEvent = new UIForm.UIAction();
    public UIForm.UIAction OnReasonTextEvent = new UIForm.UIAction();
    public UIForm.UIAction OnUnitUpgradeFinishNowEvent = new UIForm.UIAction();
    public UIForm.UIAction CancelButtonEvent = new UIForm.UIAction();
    public UIForm.UIAction YesButtonEvent = new UIForm.UIAction();
    /// <summary>
    /// Config of the object as it is now. It must be set before Init, because the class name,
    /// level, title and most counters are read from it.
    /// </summary>
    public Dictionary<string, object> CurrentObjectData;
    /// <summary>
    /// Config of the level the upgrade leads to. It is used for upgrade-mode gains, the build time
    /// of buildings and the upgrade-mode model. MaxLevelItemConfig supplies the end value of every
    /// line scale.
    /// </summary>
    public Dictionary<string, object> NextLevelItemConfig;
    public Dictionary<string, object> MaxLevelItemConfig;

    #endregion
    
    #region PrivateDataDynamic

    /// <summary>
    /// SpaceportCurrentUnits and SpaceportUnitsLimit start at -1, and SetupUnitsReady shows them as
    /// they are, so the caller fills both before a UnitsReady line is displayed.
    /// </summary>
    [HideInInspector]
    public int SpaceportCurrentUnits = -1;
    [HideInInspector]
    public int SpaceportUnitsLimit = -1;
    /// <summary>
    /// Upgrade price. SetupUpgradeButton compares it with the player's minerals, uranium or gold
    /// ore to pick the cost font, and a null Cost is treated as affordable.
    /// </summary>
    [HideInInspector]
    public CostValueType Cost;
    [HideInInspector]
    public List<AvailableTechnologyItem> AvailableTechnologyData;
    /// <summary>
    /// Switches lookups between the unit and shop item tables: the unit_ or shop_item_ localisation
    /// key, UpgradeTime or BuildTime, and unit or item model configs.
    /// </summary>
    [HideInInspector]
    public bool IsUnit;
    /// <summary>
    /// ForceHideUnderFieldsInfoButton overrides the layout's ShowUnderFieldsInfoButton.
    /// GrayScaleUnderFieldsInfoButton picks the gray or available label style and the button tint.
    /// </summary>
    [HideInInspector]
    public bool ForceHideUnderFieldsInfoButton;
    [HideInInspector]
    public bool GrayScaleUnderFieldsInfoButton;
    /// <summary>
    /// Live map object behind the form. Several setups read its runtime state instead of config:
    /// ion cannon targets, prismatic multitargeting, linked hero, boost and the renderer code.
    /// OnDestroy clears it.
    /// </summary>
    [HideInInspector]
    public MapObject SelectedObject;
    /// <summary>
    /// Together with a positive _hpDronBay, this adds a drone bay term to Hitpoints lines; see
    /// SetDroneBayBuff.
    /// </summary>
    [HideInInspector]
    public bool UnderDroneBayBuff;
    /// <summary>
    /// A positive value is added to the buffed damage of Damage lines and prismatic damage before
    /// the conversion to damage per second.
    /// </summary>
    [HideInInspector]
    public int AuraDmgIncreaseBuff;
    /// <summary>
    /// A value above zero shows the experience group instead of the labelled upgrade time group;
    /// see SetExpLevelCounter.
    /// </summary>
    [HideInInspector]
    public int Experience;
    /// <summary>
    /// Shown only in upgrade mode and only when not empty. ReasonTextClicked raises
    /// OnReasonTextEvent.
    /// </summary>
    [HideInInspector]
    public string ReasonText = string.Empty;
    [HideInInspector]
    public StatueItemData Statue;  // Отображает данные статуи в этой форме
    /// <summary>
    /// Vertical anchored positions for the inside-border description, picked by the layout's
    /// DescriptionType. The X position is kept.
    /// </summary>
    public float DescriptionInsideBorderCenterY;
    public float DescriptionInsideBorderBottomY;

    /// <summary>
    /// _info selects info mode, which shows current values only, over upgrade mode, which shows the
    /// current value plus the gain to the next level. Init sets it, and nearly every setup step
    /// reads it.
    /// </summary>
    bool _info;
    /// <summary>
    /// Hitpoint bonus shown as a separate term of a Hitpoints line when UnderDroneBayBuff is set.
    /// </summary>
    int _hpDronBay;
    /// <summary>
    /// Passed as the world flag to every Config buffed-value lookup.
    /// </summary>
    bool _ourWorld;
    /// <summary>
    /// Layout found for the current class name. It stays null when the lookup fails, which stops
    /// OnEnable and RefreshScrollFieldsAndScaleInfoWidgetsForOpenedForm from redrawing.
    /// </summary>
    Info _setup;
    /// <summary>
    /// Argument substituted into the under-borders description format string.
    /// </summary>
    object _descriptionParam;
    /// <summary>
    /// True when Init received unit upgrade info. It makes SetupRenderer pick the next-level config
    /// even in info mode.
    /// </summary>
    bool _isUpgrading;
    /// <summary>
    /// A non-null value turns on unit upgrading mode. That mode skips scrolls, stat widgets and the
    /// crystals panel and shows the timer group instead.
    /// </summary>
    InfoUpgradeSetup.UnitUpgradingInfo _unitUpgradingInfo;
    /// <summary>
    /// These flags block a second += of the same ScrollPopulated handler when a scroll is refreshed
    /// again before it finished populating.
    /// </summary>
    bool _perksScrollPopulatedSubscribed;
    bool _unitsAvailableTechnologyScrollPopulatedSubscribed;


    #endregion

  #endregion
  #region UnityMethods
    #region PublicMethods

    #region UnityCallBacks
    
    /// <summary>
    /// The renderer's object and _setup survive a disable, so the model is applied again when the
    /// form reappears after a setup. Labels are localised again on every enable.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if ( Model.ObjectToRender != null && _setup != null )
            SetupRenderer(_setup);

        LocalizeLocalizableSpritesTexts();
    }

    /// <summary>
    /// Drops pending ScrollPopulated handlers so a hidden form ignores a scroll that finishes
    /// later. The flags are reset as well, so the next refresh subscribes anew.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        UnsubscribeFromPerksScrollPopulated();
        UnsubscribeFromAvailableTechnologyScrollPopulated();
    }

    /// <summary>
    /// Releases the reference to the map object.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        SelectedObject = null;
    }

    #endregion

    #region Other

    /// <summary>
    /// Spacing values used by SetupFieldsAndScaleInfoWidgets. Line scales use the 4Lines value from
    /// four entries up. Field widgets use the default below six, the 6Fields value at exactly six
    /// and the 7Fields value above six.
    /// </summary>
    public int SpacingBetweenLineScaleWidgets;
    public int SpacingBetweenLineScaleWidgets4Lines;
    public int DefaultSpacingBetweenFieldInfoWidgets;
    public int SpacingBetweenFieldsInfoWidgets6Fields;
    public int SpacingBetweenFieldsInfoWidgets7Fields;

    /// <summary>
    /// Writes fixed labels from GlobalConstants into text objects that no setup step fills. The
    /// back button label is set only when that button has a text component.
    /// </summary>
    private void LocalizeLocalizableSpritesTexts()
    {
        UpgradeTimeLabelTextSprite.text = GlobalConstants.FormBuildingUpgradeConstants.UpgradeTimeLabelText;
        SquadHQIsFullText.text = GlobalConstants.FormBuildingUpgradeConstants.SquadHQIsFullText;
        LoadingScrollTextSprite.text = GlobalConstants.DialogStrings.Loading;

        if (BackButton.FxTextProp != null)
            BackButton.FxTextProp.text = GlobalConstants.FormSquadControlConstants.SquadInfoBackButton;

        StatueBonusLabelTextSprite.text = GlobalConstants.FormBuildingUpgradeConstants.StatueBonusLabel;
        StatueReclaimLabelTextSprite.text = GlobalConstants.FormTechLabConstants.ReclaimToReceiveText;
        UnitUpgradingTimeLabel.text = GlobalConstants.FormLaboratoryResearchConstants.TimeRemainingLabelText;
    }

    /// <summary>
    /// Параметр определяет режим сложного апгрейда юнита.
    /// Отличается от обычного апгрейда строения тем, что трубуется задержка между покупкой и применением апгрейда.
    /// </summary>
    private bool unitUpgradingMode { get { return _unitUpgradingInfo != null; } }

    /// <summary>
    /// Stores the mode and context, clears every group through Reset, then builds the class name
    /// from CurrentObjectData and runs SetupForm. The setup steps read the public data fields
    /// directly, so they must be filled before this call. _setup is cleared first so that a failed
    /// lookup never leaves the previous layout in use.
    /// </summary>
    public void Init(bool info, int HpDronBay = 0, bool ourWorld = true, bool backButton = false, MapObject selectedObject = null, object descriptionParam = null, InfoUpgradeSetup.UnitUpgradingInfo unitUpgradingInfo = null)
    {
        _info = info;
        _hpDronBay = HpDronBay;
        _ourWorld = ourWorld;
        _setup = null;
        _descriptionParam = descriptionParam;
        _unitUpgradingInfo = unitUpgradingInfo;
        _isUpgrading = unitUpgradingInfo != null;
        SelectedObject = selectedObject;

        // Reset must run before SetupForm, because setup steps only switch things on; anything a
        // step does not touch stays hidden.
        Reset(backButton);
        var className = GetClassName(info);
        SetupForm(className);
    }

    /// <summary>
    /// Runs the setup steps in a fixed order. The upgrade button comes before the null check, so in
    /// upgrade mode it still appears when no layout is found. Every other step needs a layout and
    /// is skipped after the error is logged.
    /// </summary>
    public void SetupForm(string className)
    {
        _setup = GetInfoByClassName(className);
        SetupUpgradeButton();

        if (_setup == null) {
            zalleZo.Error(this, "Setup info for current class name not found");
            return;
        }

        SetupTexts(_setup);
        SetupBuildTimeAndExp(_setup);
        SetupFieldsAndScaleInfoWidgets(_setup);
        SetupRenderer(_setup);
        UpdateScroll(_setup);
        SetupReasonText(_setup);
        SetupCrystalsInfoGroup(_setup);
        SetupUnitUpgradingInfo();
    }

    /// <summary>
    /// Rebuilds only the stat widgets and the scroll from the layout already found, for callers
    /// whose data changed while the form is open. Title, model, timers and buttons keep their
    /// current state.
    /// </summary>
    public void RefreshScrollFieldsAndScaleInfoWidgetsForOpenedForm()
    {
        if (_setup == null)
            return;
        
        SetupFieldsAndScaleInfoWidgets(_setup);
        UpdateScroll(_setup);
    }

    /// <summary>
    /// Asks InfoUpgradeSetup to initialise its class list, then returns the first layout whose
    /// ClassName matches exactly. Returns null when the singleton is not instantiated or no entry
    /// matches, for example for a null class name from GetClassName.
    /// </summary>
    private Info GetInfoByClassName(string className)
    {
        var infoUpgrade = MonoSingleton<InfoUpgradeSetup>.get;

        if (!MonoSingleton<InfoUpgradeSetup>.isInstantinated)
            return null;

        infoUpgrade.InitializeClassesInfo();
        return infoUpgrade.ClassesInfo.Find(el => el.ClassName == className);
    }

    #endregion

    #region UnitUpgrading

    /// <summary>
    /// Resets the timer counter's format strings, then applies the info stored by Init.
    /// </summary>
    private void SetupUnitUpgradingInfo()
    {
        UnitUpgradingTimeCounter.SetEmptyTimeFormatStrings();
        UpdateUnitUpgradingInfo(_unitUpgradingInfo);
    }
    
    /// <summary>
    /// Can be called repeatedly while the form is open to refresh the timer and the finish-now
    /// price. Does nothing in upgrade mode or outside unit upgrading mode. A null argument is
    /// ignored, so the stored info is kept.
    /// </summary>
    public void UpdateUnitUpgradingInfo( InfoUpgradeSetup.UnitUpgradingInfo unitUpgradingInfo )
    {
        if (!_info || !unitUpgradingMode) return;
        if (unitUpgradingInfo == null) return;

        _unitUpgradingInfo = unitUpgradingInfo;
        UnitUpgradingGroup.SetActive(true);

        // An empty time string keeps the previous timer text instead of blanking it.
        if (!string.IsNullOrEmpty(unitUpgradingInfo.TimeUpgradeIn))
            UnitUpgradingTimeCounter.text = unitUpgradingInfo.TimeUpgradeIn;

        // The finish-now price uses the available font when Cost.Enough() is true and the
        // unavailable font otherwise.
        var color = unitUpgradingInfo.Cost.Enough() ? UpgradeButtonCostAvailableFontStyle : UpgradeButtonCostUnavailableFontStyle;

        UnitUpgradingFinishNowButtonCost.SetupCost(unitUpgradingInfo.Cost, color);
    }

    #endregion

    #region ObelisksCrystals

    /// <summary>
    /// Shows the crystal counters only when the layout asks for them, the app is in Builder state,
    /// no unit upgrade is shown and the selected object is a TechLabBuilderMapObject. A failed
    /// check leaves the panel as Reset left it, hidden.
    /// </summary>
    private void SetupCrystalsInfoGroup(Info setup)
    {
        if (!setup.ShowCrystalsInfoPanel)
            return;

        if (MonoSingleton<App>.get.AppState != AppState.Builder)
            return;

        if (unitUpgradingMode)
            return;

        // Show Crystals panel only for obelisk
        var techLabObject = SelectedObject as TechLabBuilderMapObject;
        if (techLabObject == null)
            return;

        // All crystal and booster amounts are read from UserInfo during this SetupForm call. The
        // statue count comes from TechLabBuilderMapObject and the maximum from the selected lab.
        CrystalsPanel.SetupCounters(
            MonoSingleton<UserInfo>.get.entity_fr,
            MonoSingleton<UserInfo>.get.entity_sh,
            MonoSingleton<UserInfo>.get.entity_cr,
            MonoSingleton<UserInfo>.get.shadow_fr,
            MonoSingleton<UserInfo>.get.shadow_sh,
            MonoSingleton<UserInfo>.get.shadow_cr,
            MonoSingleton<UserInfo>.get.spirit_fr,
            MonoSingleton<UserInfo>.get.spirit_sh,
            MonoSingleton<UserInfo>.get.spirit_cr,
            MonoSingleton<UserInfo>.get.impulse_fr,
            MonoSingleton<UserInfo>.get.impulse_sh,
            MonoSingleton<UserInfo>.get.impulse_cr,
            MonoSingleton<UserInfo>.get.statue_booster,
            TechLabBuilderMapObject.GetStatuesCount(),
            techLabObject.GetMaxStatues());

        CrystalsPanel.Active = true;
    }

    #endregion ObelisksCrystals

    #region Setups

    /// <summary>
    /// Upgrade mode only, and only for a non-empty ReasonText set before Init.
    /// </summary>
    private void SetupReasonText(Info setup)
    {
        if (_info)
            return;

        if (string.IsNullOrEmpty(ReasonText))
            return;

        ReasonTextSprite.gameObject.SetActive(true);
        ReasonTextSprite.text = ReasonText;
    }

    /// <summary>
    /// Shows the cost button in upgrade mode unless the layout sets DontShowUpgradeButton; it also
    /// shows when no layout was found. Any resource type other than minerals, uranium or gold ore
    /// never counts as unaffordable. Example: a Cost of 500 minerals with 300 minerals owned picks
    /// UpgradeButtonCostUnavailableFontStyle.
    /// </summary>
    private void SetupUpgradeButton()
    {
        if (_info)
            return;

        if (_setup != null && _setup.DontShowUpgradeButton)
            return;

        bool notEnoughResourcesToBuy = Cost != null &&
                                       ((Cost.Type == ResourceType.minerals && Cost.Value > MonoSingleton<UserInfo>.get.minerals) ||
                                       (Cost.Type == ResourceType.uranium && Cost.Value > MonoSingleton<UserInfo>.get.uranium) ||
                                       (Cost.Type == ResourceType.gold_ore && Cost.Value > MonoSingleton<UserInfo>.get.gold_ore));
        var usingFont = notEnoughResourcesToBuy
            ? UpgradeButtonCostUnavailableFontStyle
            : UpgradeButtonCostAvailableFontStyle;
        UpgradeButtonGroup.SetActive(true);
        UpgradeButtonCostCounter.SetupCost(Cost, usingFont);
    }

    /// <summary>
    /// Upgrade mode only. Units read the buffed UpgradeTime from their current config; buildings
    /// read the buffed BuildTime from the next-level config, keyed by class_id (0 when missing).
    /// Both time labels get the same text, because SetExpLevelCounter decides which of their groups
    /// is visible.
    /// </summary>
    private void SetupBuildTimeAndExp(Info setup)
    {
        if (_info)
            return;

        if (setup.DontShowUpgradeTime)
            return;
        
        SetExpLevelCounter();

        var upgradeTimeInSec = IsUnit
            ? Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "UpgradeTime", CurrentObjectData, _ourWorld)
            : Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "class_id", 0), "BuildTime", NextLevelItemConfig, _ourWorld);

        // A buffed time of zero shows the instant label instead of a formatted duration.
        if (upgradeTimeInSec == 0)
        {
            UpgradeTimeCounterTextSprite.text = GlobalConstants.FormBuildingUpgradeConstants.InstantLabelText;
            TimeCounterWithIconTextSprite.text= GlobalConstants.FormBuildingUpgradeConstants.InstantLabelText;
        }
        else
        {
            var buildTimeFormated = FormUtility.FormatSecondsWithoutZeros(upgradeTimeInSec, true);
            UpgradeTimeCounterTextSprite.text = buildTimeFormated;
            TimeCounterWithIconTextSprite.text = buildTimeFormated;
        }
    }

    /// <summary>
    /// Without ShowModel the class icon is used. Otherwise an explicit PathForModel wins, falling
    /// back to the icon when loading fails. If there is no path, a model code is taken from config,
    /// possibly replaced by a ClassForModel upgrade code and its UpgradeTo target, or by the live
    /// object's own code. The layout's SetupModelDelegate runs last.
    /// </summary>
    private void SetupRenderer(Info setup)
    {
        if (!setup.ShowModel)
        {
            SetupIcon((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0));
            return;
        }
        Model.gameObject.SetActive(true);

        // Изменение пути к модели по определенному событию
        if ( null != setup.FillPathForModelDelegate )
            setup.FillPathForModelDelegate( SelectedObject, setup );

        // The fill delegate has already run, so it may have set the PathForModel checked here.
        if ( !string.IsNullOrEmpty( setup.PathForModel ) ) {
            if ( !FormUtility.SetModelToRenderer( Model, setup.PathForModel ) ) {
                SetupIcon((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0));
                Model.gameObject.SetActive(false);
            }
            return;
        }

        // Upgrade mode and unit upgrading show the next-level model; plain info mode shows the
        // current one. The same dictionary is the fallback config passed to SetModelToRenderer.
        var conf = !_info || _isUpgrading ? NextLevelItemConfig : CurrentObjectData;
        var code = DictionaryUtils.GetValueOrDefault(conf, "code", 0).ToString();

				// A positive ClassForModel replaces the code with the value LibModel stores under
				// user/upgrades for that class. In upgrade mode, when that code's config has a
				// non-zero UpgradeTo, that target code is used instead.
				if ( setup.ClassForModel > 0) {
						code = ClassSingleton<LibModel>.get.Get("user","upgrades",setup.ClassForModel.ToString()).ToString();
						if (!_info) {
                Dictionary<string, object> nextBuildingData = IsUnit
                    ? LibProcessor.GetConfigAllUnitsByCode(code)
                    : LibProcessor.GetConfigItemByCode(code);
                if (nextBuildingData != null) {
                    var fakeMax = (int)DictionaryUtils.GetValueOrDefault(nextBuildingData, "UpgradeTo", 0);
                    if (fakeMax != 0) {
                        code = fakeMax.ToString();
                    }
                }
            }
        }

        // Except in info mode for an object still under construction, a layout with
        // GetCodeForRendererFromObject takes the code from the live object. This overrides both
        // the config code and the ClassForModel code.
        if (!InfoAndBuildingProcessState() &&
            setup.GetCodeForRendererFromObject &&
            SelectedObject != null)
        {
            code = SelectedObject.GetCodeForRendererInfo();
        }
        SetModelToRenderer(code.ToString(), conf);

        // Установка события для SetStateRenderer
        if ( null != setup.SetupModelDelegate )
            setup.SetupModelDelegate( Model, SelectedObject );
    }

    /// <summary>
    /// True only in info mode for a selected object whose state is a BuildingProcessState.
    /// </summary>
    bool InfoAndBuildingProcessState()
    {
        return _info &&
            SelectedObject != null &&
            SelectedObject.ObjState is BuildingProcessState;
    }

    /// <summary>
    /// Looks up the icon in the atlas by the class id as text and shows the image only when the
    /// lookup succeeds; otherwise the picture area stays empty.
    /// </summary>
    private void SetupIcon(int unitClass)
    {
        if (FormUtility.SetImageFromAtlas(ModelGroupIcon, unitClass.ToString(), false)){
          ModelGroupIcon.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Finds the model config by code in the units table or the items table, depending on IsUnit,
    /// and falls back to the passed dictionary when the code is unknown. Passes asset_version
    /// (default "1") to FormUtility, plus builder_suffix for items. Nothing is rendered when both
    /// configs are null.
    /// </summary>
    private void SetModelToRenderer(string code, Dictionary<string, object> properties)
    {
        if (IsUnit)
        {
            var value = LibProcessor.GetConfigAllUnitsByCode(code);
            if (value == null) value = properties;

            if (value != null)
            {
                FormUtility.SetModelToRenderer(Model, SelectedObject, true, code,
                    DictionaryUtils.GetValueOrDefault(value, "asset_version", "1").ToString());
            }
            return;
        }

        var upgradeToValue = LibProcessor.GetConfigItemByCode(code);
        if (upgradeToValue == null)
            upgradeToValue = properties;

        if (upgradeToValue != null)
        {
            FormUtility.SetModelToRenderer(Model, SelectedObject, false, code,
                DictionaryUtils.GetValueOrDefault(upgradeToValue, "asset_version", "1").ToString(),
                DictionaryUtils.GetValueOrDefault(upgradeToValue, "builder_suffix", string.Empty).ToString());
        }
    }

    /// <summary>
    /// The name comes from localisation key unit_&lt;key&gt; or shop_item_&lt;key&gt;, where the
    /// key is given by GetDescriptionKey. When that lookup returns an empty string, the config's
    /// Name is used.
    /// </summary>
    private void SetupTexts(Info setup)
    {
        int level = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "level", 0);
        var localizedName = string.Empty;
        var klNumber = GetDescriptionKey();

        if (IsUnit)
            localizedName = L10N.GetLocalizedL10NInfo("unit_" + klNumber, false);
        else
            localizedName = L10N.GetLocalizedL10NInfo("shop_item_" + klNumber, false);

        // A level of 0, or a missing level, hides the label; the text is still formatted.
        LevelTextSprite.gameObject.SetActive(level > 0);
        LevelTextSprite.text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.CounterLevelText, level);

        // Info mode shows the bare name. Upgrade mode uses the layout's custom title when it
        // returns a non-empty string, and otherwise wraps the name in UpgradeToTitleText.
        if (_info)
            TitleTextSprite.text = string.IsNullOrEmpty(localizedName)
                ? DictionaryUtils.GetValueOrDefault(CurrentObjectData, "Name", string.Empty).ToString()
                : localizedName;
        else
        {
            var customTitle = setup.GetCustomTitle == null
                ? string.Empty
                : setup.GetCustomTitle(SelectedObject, CurrentObjectData, localizedName);

            TitleTextSprite.text = string.IsNullOrEmpty(customTitle)
                ? string.Format(GlobalConstants.FormBuildingUpgradeConstants.UpgradeToTitleText,
                        string.IsNullOrEmpty(localizedName) ? DictionaryUtils.GetValueOrDefault(CurrentObjectData, "Name", string.Empty) : localizedName)
                : customTitle;
        }

        // A non-empty custom description replaces the localised one, which is looked up with the
        // description key itself.
        var customDescription = setup.GetCustomDescription == null
            ? string.Empty
            : setup.GetCustomDescription(SelectedObject, CurrentObjectData);

        var description = string.IsNullOrEmpty(customDescription) ? L10N.GetLocalizedL10NInfo(klNumber , false) : customDescription;
        // The two inside-border modes share one text object and differ only in Y. The
        // under-borders mode uses its own text with _descriptionParam. The statue mode also fills
        // the statue group, whose cap text can replace the inside-border text.
        switch (setup.DescriptionType)
        {
            case Info.Description.InsideBorderBottom:
                InfoBorderDescriptionTextSprite.gameObject.SetActive(true);
                InfoBorderDescriptionTextSprite.text = description;
                InfoBorderDescriptionTextSprite.rectTransform.anchoredPosition = new Vector2(InfoBorderDescriptionTextSprite.rectTransform.anchoredPosition.x, DescriptionInsideBorderBottomY);
                break;
            case Info.Description.InsideBorderCenter:
                InfoBorderDescriptionTextSprite.gameObject.SetActive(true);
                InfoBorderDescriptionTextSprite.text = description;
                InfoBorderDescriptionTextSprite.rectTransform.anchoredPosition = new Vector2(InfoBorderDescriptionTextSprite.rectTransform.anchoredPosition.x, DescriptionInsideBorderCenterY);
                break;
            case Info.Description.UnderBorders:
                SetupUnderbordersDescription(description);
                break;
            case Info.Description.StatueBuffWithUnderBorders:
                SetupStatue();
                SetupUnderbordersDescription(description);
                break;
            case Info.Description.None:
                break;
        }

        // Labels are set even while the Cancel/Yes group stays hidden, so the group shows the
        // right texts when it is switched on later.
        SetupTextForCancelYesButtons(setup);
    }

    void SetupTextForCancelYesButtons(Info setup)
    {
        CancelButton.FxTextProp.text = Info.GetCustomLabelText(setup.CancelButtonText);
        YesButtonCostCounter.SetupText(Info.GetCustomLabelText(setup.YesButtonText));
    }

    /// <summary>
    /// Info mode reads description_id from the current config and upgrade mode from the next-level
    /// config; either falls back to the current class_id. Example: in upgrade mode, with no
    /// description_id in the next config and class_id 7, the key is "7".
    /// </summary>
    private string GetDescriptionKey()
    {
        var confData = _info ? CurrentObjectData : NextLevelItemConfig;
        var id = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", string.Empty).ToString();
        return DictionaryUtils.GetValueOrDefault(confData, "description_id", id).ToString();
    }

    /// <summary>
    /// The description is used as a composite format string with _descriptionParam as argument {0}.
    /// Text with unmatched braces makes string.Format throw a FormatException.
    /// </summary>
    private void SetupUnderbordersDescription(string description)
    {
        DescriptionUnderBordersTextSprite.gameObject.SetActive(true);
        DescriptionUnderBordersTextSprite.text=string.Format(description,_descriptionParam);
    }

    /// <summary>
    /// A null Statue leaves the group hidden. Otherwise the buff text and reclaim price are filled,
    /// and ControlBuffsCapText may add the cap text.
    /// </summary>
    private void SetupStatue()
    {
        if (Statue == null)
            return;

        StatueInfoGroup.SetActive(true);

        StatueBonusCounterTextSprite.text = Statue.BuffText;
        StatueReclaimCostCounter.SetupCost(Statue.ReclaimCrystal);
        ControlBuffsCapText();
    }

    /// <summary>
    /// Applies only when ConfigConstants.buffs_cap equals 1 and the statue's buff config exists. It
    /// then overwrites the inside-border description with MaxAllStatuesEffect, passing buff_cap and
    /// twice that value, switches to the statue alignment and shows the text. Example: buff_cap 15
    /// gives arguments 15 and 30.
    /// </summary>
    void ControlBuffsCapText()
    {
        if (ConfigConstants.buffs_cap == 1)
        {
            var statueBuff = LibProcessor.GetConfigItemByCode(Statue.BuffCode);
            if (statueBuff != null)
            {
                var buffCap = (int) DictionaryUtils.GetValueOrDefault(statueBuff, "buff_cap", int.MaxValue);
                InfoBorderDescriptionTextSprite.alignment = StatueBuffAlignmentInfoBorderDescriptionText;
                InfoBorderDescriptionTextSprite.text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.MaxAllStatuesEffect,
                    buffCap, buffCap*2);
                InfoBorderDescriptionTextSprite.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Adds the suffix "info" in info mode, so the info and upgrade views of one class can use
    /// different layouts. Example: class_id 12 in info mode gives "12info". Logs an error and
    /// returns null when the config or class_id is missing.
    /// </summary>
    private string GetClassName(bool info)
    {
        if (CurrentObjectData == null)
        {
            zalleZo.Error(this, "Error: CurrentObjectData == null");
            return null;
        }

        var classId = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", string.Empty).ToString();
        if (string.IsNullOrEmpty(classId))
        {
            zalleZo.Error(this, "Error: classId not found.");
            return null;
        }

        if (info)
            classId += "info";

        return classId;
    }

    #endregion

    #region Handlers

    public void ShowLoadingScrollMessage()
    {
        LoadingScrollTextSprite.gameObject.SetActive(true);
    }

    public void HideLoadingScrollMessage()
    {
        LoadingScrollTextSprite.gameObject.SetActive(false);
    }

    public void ReasonTextClicked()
    {
        InvokeUIAction(OnReasonTextEvent);
    }

    public void UpgradeButtonClicked()
    {
        InvokeUIAction(OnUpgradeEvent);
    }

    public void BackButtonClicked()
    {
        InvokeUIAction(BackButtonEvent);
    }

    public void UnderFieldsInfoButtonClicked()
    {
        InvokeUIAction(UnderFieldsInfoButtonEvent);
    }

    public void OnUnitUpgradeFnishNowButtonClicked()
    {
        InvokeUIAction(OnUnitUpgradeFinishNowEvent);
    }

    public void CloseDialog()
    {
        InvokeUIAction(OnCloseEvent);
    }

    /// <summary>
    /// Gray applies the gray tint and gray cost font. Clearing gray calls SetupUpgradeButton to
    /// restore the affordability font, which also shows the button group again. In info mode, or
    /// with DontShowUpgradeButton, that call returns early and the gray font stays.
    /// </summary>
    public void SetUpgradeButtonGray(bool gray)
    {
        UpgradeButton.SetGrayScale(gray);

        UpgradeButtonCostCounter.SetGrayScale(gray);

        if (gray)
        {
            UpgradeButtonCostCounter.SetFontStyle(UpgradeButtonCostGrayFontStyle);
        }
        else
        {
            SetupUpgradeButton();
        }
    }

    /// <summary>
    /// Experience above zero shows the experience group and exactly zero shows the labelled time
    /// group. Both stay hidden in info mode and for a negative value.
    /// </summary>
    private void SetExpLevelCounter()
    {
        TimeCounterExpLevelGroup.gameObject.SetActive(Experience > 0 && !_info);
        UpgradeTimeWithLabelGroup.gameObject.SetActive(Experience == 0 && !_info);
        var formatted = TextHelper.ToDigitNumber(Experience);
        // TrimStart with an empty char array removes leading white-space from the format string.
        ExpLevelCounterTextSprite.text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.ExperienceCounterFormat.TrimStart(new char[0]), formatted);
    }

    #endregion

    #region Resets

    /// <summary>
    /// Returns every part of the form to hidden and empty. Setup steps only enable what they need,
    /// so any new widget must also be cleared here or it keeps the previous object's state.
    /// </summary>
    private void Reset(bool backButton)
    {
        DisableAllLogicalGroups();
        DisableLogicalGroup(ScrollsUnlockActiveGroupId);

        TitleTextSprite.text = string.Empty;
        LevelTextSprite.text = string.Empty;
        InfoBorderDescriptionTextSprite.text = string.Empty;
        InfoBorderDescriptionTextSprite.alignment = DefaultAlignmentInfoBorderDescriptionText;
        DescriptionUnderBordersTextSprite.text = string.Empty;
        InfoBorderDescriptionTextSprite.gameObject.SetActive(false);
        DescriptionUnderBordersTextSprite.gameObject.SetActive(false);

        ReasonTextSprite.text = string.Empty;
        ReasonTextSprite.gameObject.SetActive(false);

        UpgradeButtonGroup.SetActive(false);
        UpgradeButtonCostCounter.ResetAll();

        CancelYesButtonsGroup.SetActive(false);
        YesButtonCostCounter.ResetAll();
        CancelButton.FxTextProp.text = string.Empty;

        DisableLogicalGroup(AvailableTechnologyGroupID);

        Model.gameObject.SetActive(false);
        ModelGroupIcon.gameObject.SetActive(false);

        SquadHQIsFullText.gameObject.SetActive(false);

        HideLoadingScrollMessage();

        BackButton.gameObject.SetActive(false);

        AvailableTechnologyScroll.gameObject.SetActive(false);
        LabUnitsAndPerksScroll.gameObject.SetActive(false);

        TimeCounterExpLevelGroup.SetActive(false);
        UpgradeTimeWithLabelGroup.SetActive(false);

        StatueInfoGroup.SetActive(false);
        StatueBonusCounterTextSprite.text = string.Empty;
        StatueReclaimCostCounter.ResetAll();

        UnderFieldsInfoButton.gameObject.SetActive(false);
        UnderFieldsInfoButton.FxTextProp.text = string.Empty;

        CrystalsPanel.Active = false;

        ResetFieldsWidgets();
        ResetLineScaleWidget();

        AvailableTechnologyScrollButtons.SetActive(false);
        LabUnitsAndPerksScrollButtons.SetActive(false);

        UnitUpgradingGroup.SetActive(false);
        UnitUpgradingTimeCounter.text = string.Empty;
        UnitUpgradingFinishNowButtonCost.ResetAll();

        // The cancel button starts grayed on every reset; this class never clears that tint.
        CancelButton.SetGrayScale(true);
    }

    /// <summary>
    /// Clears the text, hides and frees every pooled field widget, so
    /// GetFromPoolNotBusyFieldInfoWidget hands them out again from the start.
    /// </summary>
    private void ResetFieldsWidgets()
    {
        FieldInfoWidgetsGroup.gameObject.SetActive(false);

        for (var i = 0; i < FieldsWidgetsPool.Count; i++)
        {
            var item = FieldsWidgetsPool[i];

            item.Counter.text = string.Empty;
            item.gameObject.SetActive(false);
            item.busy = false;
        }
    }

    /// <summary>
    /// Same clearing for line scale widgets, also dropping the SavingSpace flag set for the
    /// previous layout.
    /// </summary>
    private void ResetLineScaleWidget()
    {
        LineScalesWidgetsGroup.gameObject.SetActive(false);

        for (var i = 0; i < LineScaleWidgetsPool.Count; i++)
        {
            var item = LineScaleWidgetsPool[i];

            item.RightLowerCounterTextSprite.text = string.Empty;
            item.RightUpperLabelTextSprite.text = string.Empty;
            item.gameObject.SetActive(false);
            item.busy = false;
            item.SavingSpace = false;
        }
    }

    #endregion

    #region Available Technology scroll

    /// <summary>
    /// Only a positive item code raises OnScrollItemEvent, with the code as the event argument.
    /// Clicks outside a known widget, or on widgets without data, are ignored.
    /// </summary>
    private void ItemInfoClicked(object sender)
    {
        var itemCode = GetItemInfoClickedCode(sender);
        if (itemCode.HasValue && itemCode > 0)
        {
            InvokeUIAction(OnScrollItemEvent, new UIEventArgsWithObj(this, itemCode.Value));
        }
    }

    /// <summary>
    /// Walks up from the clicked component to its widget. A unit order widget is checked first and
    /// ends the search even when its data is not UnitDetails, returning null; only otherwise is an
    /// available technology widget tried.
    /// </summary>
    private int? GetItemInfoClickedCode(object sender)
    {
        int? itemCode = null;

        UIUnitOrderItemWidgetNormal unitWidget = FormUtility.FindParentObject<UIUnitOrderItemWidgetNormal>(sender as Behaviour);
        if (unitWidget != null) {
            UnitDetails data = unitWidget.ScrollItemData as UnitDetails;
            if (data != null)
                itemCode = data.Code;
            return itemCode;
        }
        UIAvailableTechnologyWidget availableTechnologyWidget = FormUtility.FindParentObject<UIAvailableTechnologyWidget>(sender as Behaviour);
        if (availableTechnologyWidget != null) {
            AvailableTechnologyItem data = availableTechnologyWidget.ScrollItemData as AvailableTechnologyItem;
            if (data != null)
                itemCode = data.code;
        }
        return itemCode;
    }

    public void SwitchOnOffCancelYesButtonsGroup(bool active)
    {
        CancelYesButtonsGroup.SetActive(active);
    }

    public void CancelButtonClicked()
    {
        InvokeUIAction(CancelButtonEvent);
    }

    /// <summary>
    /// Resets the pending removal count of every technology item to zero, rebuilds the scroll with
    /// the current layout and hides the confirmation buttons. Without technology data nothing
    /// happens.
    /// </summary>
    public void ResetItemsToRemoveAndOffCancelYesButtonsGroup()
    {
        if (AvailableTechnologyData == null)
            return;

        foreach (var technology in AvailableTechnologyData)
        {
            technology.ItemsToRemoveCount = 0;
        }

        UpdateScroll(_setup);
        SwitchOnOffCancelYesButtonsGroup(false);
    }

    public void YesButtonClicked()
    {
        InvokeUIAction(YesButtonEvent);
    }

    #endregion Available Technology scroll

    #region Scrolls

    /// <summary>
    /// Skipped in unit upgrading mode. Both scrolls and the group are hidden first, so a layout
    /// with ScrollType None leaves the area hidden; otherwise the label is set and the matching
    /// list is built.
    /// </summary>
    public void UpdateScroll(Info data)
    {
        if (unitUpgradingMode)
            return;

        HideLoadingScrollMessage();

        DisableLogicalGroup(AvailableTechnologyGroupID);

        AvailableTechnologyScroll.gameObject.SetActive(false);
        LabUnitsAndPerksScroll.gameObject.SetActive(false);

        if (data.ScrollType == Info.InfoScroll.None)
            return;

        EnableLogicalGroup(AvailableTechnologyGroupID);

        AvailableTechnologyTextSprite.text = data.GetScrollLabelText();

        switch (data.ScrollType)
        {
            case Info.InfoScroll.None:
                break;
            case Info.InfoScroll.Perks:
                UpdateLabUnitsPerksScroll(CreatePerksUnitDetailsScrollData());
                break;
            case Info.InfoScroll.LabUnits:
                UpdateLabUnitsPerksScroll(CreateLabUnitsScrollData());
                break;
            case Info.InfoScroll.AuroraPerks:
                UpdateLabUnitsPerksScroll(CreateAuroraScrollData());
                break;
            case Info.InfoScroll.UnitsAndTechnologies:
                UpdateAvailableTechnologyScroll(data);
                break;
        }
    }

    /// <summary>
    /// Null AvailableTechnologyData leaves the scroll hidden while the group label stays visible.
    /// The loading message and the populated subscription are set up before Refresh so the handler
    /// catches this refresh's populate event. Remove mode is applied before the items are copied
    /// into the list.
    /// </summary>
    private void UpdateAvailableTechnologyScroll(Info setup)
    {
        if (AvailableTechnologyData == null)
            return;

        ShowLoadingScrollMessage();

        AvailableTechnologyScroll.gameObject.SetActive(true);
        SubscribeToAvailableTechnologyScrollPopulated();
        AvailableTechnologyScroll.Clear();

        ControlRemoveModeForAvailableTechnologyData(setup);
        AvailableTechnologyScroll.Refresh(new List<IScrollItemData>(AvailableTechnologyData.ToArray()));
    }

    /// <summary>
    /// Content that fits inside the scroll locks it. Overflowing content unlocks it and shows the
    /// unlock group and arrow buttons, which in this class only Reset hides again.
    /// </summary>
    private void ControlAvailableTechnologyScrollLockShadowAcivity()
    {
        if (!AvailableTechnologyScroll.ContentSizeLessThenScrollSize)
        {
            AvailableTechnologyScroll.Unlock();
            EnableLogicalGroup(ScrollsUnlockActiveGroupId);
            AvailableTechnologyScrollButtons.SetActive(true);
        }
        else
        {
            AvailableTechnologyScroll.Lock();
        }
    }

    /// <summary>
    /// Same rule for LabUnitsAndPerksScroll and its arrow buttons.
    /// </summary>
    private void ControlPerksScrollLockShadowAcivity()
    {
        if (!LabUnitsAndPerksScroll.ContentSizeLessThenScrollSize)
        {
            LabUnitsAndPerksScroll.Unlock();
            EnableLogicalGroup(ScrollsUnlockActiveGroupId);
            LabUnitsAndPerksScrollButtons.SetActive(true);
        }
        else
        {
            LabUnitsAndPerksScroll.Lock();
        }
    }

    /// <summary>
    /// Copies the layout's RemoveAvailableTechnologyItemsMode onto every item, but only in Builder
    /// app state; elsewhere the items keep their current mode.
    /// </summary>
    private void ControlRemoveModeForAvailableTechnologyData(Info setup)
    {
        if (AvailableTechnologyData==null||MonoSingleton<App>.get.AppState != AppState.Builder)
            return;

        foreach (var technology in AvailableTechnologyData)
        {
            technology.RemoveMode = setup.RemoveAvailableTechnologyItemsMode;
        }
    }

    /// <summary>
    /// A null or empty list leaves the scroll hidden and the loading message off; only the group
    /// label stays visible.
    /// </summary>
    private void UpdateLabUnitsPerksScroll(List<UnitDetails> data)
    {
        if (data != null && data.Count > 0)
        {
            ShowLoadingScrollMessage();
            SubscribeToPerksScrollPopulated();

            LabUnitsAndPerksScroll.gameObject.SetActive(true);

            LabUnitsAndPerksScroll.Clear();
            LabUnitsAndPerksScroll.Refresh(new List<IScrollItemData>(data.ToArray()));
        }
    }

    /// <summary>
    /// Availability comes from AvailablePerksOrLabUnits. CanBuildClasses is read from the config
    /// that CurrentObjectData's UpgradeTo points to, or from the current config when that lookup
    /// fails. A perk is new only in upgrade mode, when it is unavailable now but listed there. Info
    /// mode lists every perk; upgrade mode lists only new ones. Example: upgrade mode, perk class 5
    /// unavailable and "5" in CanBuildClasses gives a new entry.
    /// </summary>
    private List<UnitDetails> CreatePerksUnitDetailsScrollData()
    {
        var result = new List<UnitDetails>();

        var allPerks = AllUnits.GetAllUnitsByType("perks");
        var confData = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "UpgradeTo", 0));
        if (confData == null)
            confData = CurrentObjectData;
        var canBuildUnits = DictionaryUtils.GetValueOrDefault(confData, "CanBuildClasses", null) as string[];

        for (int i = 0; i < allPerks.Count; i++)
        {
            var perk = allPerks[i];
            bool available = IsPerkOrLabUnitAvailable(perk.ClassId.ToString());
            
            perk.IsNew = !available && !_info && canBuildUnits != null && Array.IndexOf(canBuildUnits, perk.ClassId.ToString()) != -1;

            if (!_info && !perk.IsNew)
                continue;

            perk.Available = available;
            result.Add(perk);
        }

        return result;
    }

    /// <summary>
    /// Same selection rules as the perk list, applied to unit details marked LabUnit.
    /// </summary>
    private List<UnitDetails> CreateLabUnitsScrollData()
    {
        var result = new List<UnitDetails>();

        var allPerks = AllUnits.GetAllUnitsByType("units");
        var confData = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "UpgradeTo", 0));
        if (confData == null)
            confData = CurrentObjectData;
        var canBuildUnits = DictionaryUtils.GetValueOrDefault(confData, "CanBuildClasses", null) as string[];

        for (int i = 0; i < allPerks.Count; i++)
        {
            var perk = allPerks[i];

            if (!perk.LabUnit)
                continue;

            bool available = IsPerkOrLabUnitAvailable(perk.ClassId.ToString());
            perk.IsNew = !available && !_info && canBuildUnits != null &&
                         Array.IndexOf(canBuildUnits, perk.ClassId.ToString()) != -1;

            if (!_info && !perk.IsNew)
                continue;

            perk.Available = available;
            result.Add(perk);
        }

        return result;
    }

    /// <summary>
    /// Same selection rules, applied to perks marked AuroraPerk.
    /// </summary>
    private List<UnitDetails> CreateAuroraScrollData()
    {
        var result = new List<UnitDetails>();

        var allPerks = AllUnits.GetAllUnitsByType("perks");
        var confData = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "UpgradeTo", 0));
        if (confData == null)
            confData = CurrentObjectData;

        var canBuildUnits = DictionaryUtils.GetValueOrDefault(confData, "CanBuildClasses", null) as string[];

        for (int i = 0; i < allPerks.Count; i++)
        {
            var perk = allPerks[i];

            if (!perk.AuroraPerk)
                continue;

            bool available = IsPerkOrLabUnitAvailable(perk.ClassId.ToString());
            perk.IsNew = !available && !_info && canBuildUnits != null &&
                         Array.IndexOf(canBuildUnits, perk.ClassId.ToString()) != -1;

            if (!_info && !perk.IsNew)
                continue;

            perk.Available = available;
            result.Add(perk);
        }

        return result;
    }

    /// <summary>
    /// Linear search for an exact match; returns false for a null or empty list.
    /// </summary>
    private bool IsPerkOrLabUnitAvailable(string perkId)
    {
        if (AvailablePerksOrLabUnits == null || AvailablePerksOrLabUnits.Length == 0)
            return false;

        for (int i = 0; i < AvailablePerksOrLabUnits.Length; i++)
        {
            if (AvailablePerksOrLabUnits[i] == perkId)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Adds the handler once; the flag blocks a second += while a populate is still pending.
    /// </summary>
    private void SubscribeToPerksScrollPopulated()
    {
        if (_perksScrollPopulatedSubscribed)
            return;

        LabUnitsAndPerksScroll.ScrollPopulated += PerksScrollPopulated;
        _perksScrollPopulatedSubscribed = true;
    }

    /// <summary>
    /// Called from OnDisable whatever the flag says, and clears it so the next refresh subscribes
    /// again.
    /// </summary>
    private void UnsubscribeFromPerksScrollPopulated()
    {
        LabUnitsAndPerksScroll.ScrollPopulated -= PerksScrollPopulated;
        _perksScrollPopulatedSubscribed = false;
    }

    /// <summary>
    /// One-shot: unsubscribes first, then hides the loading message and chooses lock or unlock from
    /// the content size, which is known only now.
    /// </summary>
    private void PerksScrollPopulated(UIScrollList obj)
    {
        UnsubscribeFromPerksScrollPopulated();
        HideLoadingScrollMessage();
        ControlPerksScrollLockShadowAcivity();
    }

    private void SubscribeToAvailableTechnologyScrollPopulated()
    {
        if (_unitsAvailableTechnologyScrollPopulatedSubscribed)
            return;

        AvailableTechnologyScroll.ScrollPopulated += AvailableTechnologyScrollPopulated;
        _unitsAvailableTechnologyScrollPopulatedSubscribed = true;
    }

    private void UnsubscribeFromAvailableTechnologyScrollPopulated()
    {
        AvailableTechnologyScroll.ScrollPopulated -= AvailableTechnologyScrollPopulated;
        _unitsAvailableTechnologyScrollPopulatedSubscribed = false;
    }

    private void AvailableTechnologyScrollPopulated(UIScrollList sender)
    {
        UnsubscribeFromAvailableTechnologyScrollPopulated();
        HideLoadingScrollMessage();
        ControlAvailableTechnologyScrollLockShadowAcivity();
    }

    /// <summary>
    /// Shows the Cancel/Yes confirmation group; the sender is not inspected.
    /// </summary>
    private void RemoveAvailableTechnologyItem(object sender)
    {
        SwitchOnOffCancelYesButtonsGroup(true);
    }

    #endregion

    #region FieldsAndScaleInfoWidegetsSetup

    /// <summary>
    /// Skipped in unit upgrading mode. Clears both pools, sets line widths and group spacing, fills
    /// field widgets and line scales from the layout lists, then sets up the button under the
    /// fields.
    /// </summary>
    private void SetupFieldsAndScaleInfoWidgets(Info info)
    {
        if (unitUpgradingMode)
            return;

        ResetFieldsWidgets();
        ResetLineScaleWidget();

        CheckLineScaleWidgetsWidthType(info);

        // An explicit layout offset wins. Otherwise fewer than six fields use the default spacing,
        // exactly six the 6Fields value, and seven or more the 7Fields value. Example: 8 fields
        // without an offset use SpacingBetweenFieldsInfoWidgets7Fields.
        FieldInfoWidgetsGroup.spacing = info.OffsetBetweenFieldInfoWidgets != null
            ? info.OffsetBetweenFieldInfoWidgets.Value 
            : info.FieldInfoDataList.Count < 6 
                ? DefaultSpacingBetweenFieldInfoWidgets 
                : info.FieldInfoDataList.Count <= 6 
                    ? SpacingBetweenFieldsInfoWidgets6Fields 
                    : SpacingBetweenFieldsInfoWidgets7Fields;

        // Four or more line scales use the 4Lines spacing, fewer use the regular one.
        LineScalesWidgetsGroup.spacing =
            info.LineScaleInfoDataList.Count >= 4
                ? SpacingBetweenLineScaleWidgets4Lines
                : SpacingBetweenLineScaleWidgets;

        GetFieldInfoWidgetsForData(info.FieldInfoDataList);
        GetLineScaleWidgetsForData(info.LineScaleInfoDataList);

        SetupUnderFieldsInfoButton(info);
    }

    /// <summary>
    /// Returns whether the button is shown. It stays hidden when the layout does not ask for it or
    /// ForceHideUnderFieldsInfoButton is set.
    /// </summary>
    private bool SetupUnderFieldsInfoButton(Info info)
    {
        if (!info.ShowUnderFieldsInfoButton || ForceHideUnderFieldsInfoButton)
            return false;

        UnderFieldsInfoButton.gameObject.SetActive(true);

        ControlUnderFieldsInfoButtonGrayScale();


        UnderFieldsInfoButton.FxTextProp.text = Info.GetCustomLabelText(info.UnderFieldsInfoButtonText);

        return true;
    }

    /// <summary>
    /// Label style and tint follow GrayScaleUnderFieldsInfoButton; a null style leaves the label
    /// font unchanged.
    /// </summary>
    void ControlUnderFieldsInfoButtonGrayScale()
    {
        var labelStyle = GrayScaleUnderFieldsInfoButton ? UpgradeButtonCostGrayFontStyle : UpgradeButtonCostAvailableFontStyle;

        if ( null != labelStyle )
            UnderFieldsInfoButton.FxTextProp.FxFontStyle = labelStyle;

        UnderFieldsInfoButton.SetGrayScale( GrayScaleUnderFieldsInfoButton );
    }

    /// <summary>
    /// Every line scale first gets Short or Normal from LineScalesIsShort. When any field entries
    /// exist, all line scales are then forced to Short, so the flag only matters for layouts
    /// without fields.
    /// </summary>
    private void CheckLineScaleWidgetsWidthType(Info info)
    {
        var fieldInfoDataList =info.FieldInfoDataList;
        var lineScaleInfoDataList= info.LineScaleInfoDataList;
        foreach (var lineScaleInfoData in lineScaleInfoDataList)
        {
            lineScaleInfoData.Width = info.LineScalesIsShort
                ? LineScaleInfoData.WidthType.Short
                : LineScaleInfoData.WidthType.Normal;
        }

        if (fieldInfoDataList != null && fieldInfoDataList.Count > 0 && lineScaleInfoDataList != null)
        {
            foreach (var lineScaleInfoData in lineScaleInfoDataList)
            {
                lineScaleInfoData.Width = LineScaleInfoData.WidthType.Short;
            }
        }
    }

    /// <summary>
    /// Fills pooled line widgets in list order and skips the remaining entries once the pool runs
    /// out. SavingSpace is set on each data item when more than three lines exist, so four lines
    /// set it on all four. Texts are computed before Refresh so the widget gets the new values.
    /// </summary>
    private List<UILineScaleWidget> GetLineScaleWidgetsForData(List<LineScaleInfoData> lineScaleInfoDataList)
    {
        var result = new List<UILineScaleWidget>();
        if (lineScaleInfoDataList == null || lineScaleInfoDataList.Count == 0)
            return result;

        LineScalesWidgetsGroup.gameObject.SetActive(true);

        foreach (var data in lineScaleInfoDataList)
        {
            var item = GetFromPoolNotBusyLineScaleWidget();
            if (item == null)
                return result;

            item.gameObject.SetActive(true);
            item.busy = true;
            data.SavingSpace = lineScaleInfoDataList.Count > 3;
            SetupScalesTexts(data);
            item.Refresh(data, _info);

            result.Add(item);
        }

        return result;
    }

    /// <summary>
    /// Dispatches on the line's UniqType; None uses the generic ConfigPropertyName path. Each
    /// builder sets the data item's counter values and CounterTextValue.
    /// </summary>
    private void SetupScalesTexts(LineScaleInfoData data)
    {
        switch (data.UniqType)
        {
            case LineScaleInfoData.LineScaleUniq.None:
                SetupTextByPropertyName(data);
                break;
            case LineScaleInfoData.LineScaleUniq.SquadUnitsCapacity:
                SetupSquadUnitsCapacity(data);
                break;
            case LineScaleInfoData.LineScaleUniq.SquadUnitsInside:
                SetupSquadUnitsInside(data);
                break;
            case LineScaleInfoData.LineScaleUniq.EnergyCapacityInfo:
                SetupEnergyCapacityInfo(data);
                break;
            case LineScaleInfoData.LineScaleUniq.UnitsReady:
                SetupUnitsReady(data);
                break;
            case LineScaleInfoData.LineScaleUniq.LoadingCost:
                SetupLoadingCost(data);
                break;
            case LineScaleInfoData.LineScaleUniq.DividedByCellSize:
                SetupPropertyDividedByRadius(data);
                break;
            case LineScaleInfoData.LineScaleUniq.TotalPerkDamage:
                SetupTotalPerkDamage(data);
                break;
            case LineScaleInfoData.LineScaleUniq.PerkDuration:
                SetupPerkDuration(data);
                break;
            case LineScaleInfoData.LineScaleUniq.PrismaticDamage:
                SetupPrismaticDamage(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroRegenTime:
                SetupHeroRegenTime(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroPerkDPSIncrease:
                SetupHeroPerkDPSIncrease(data);
                break;
            case LineScaleInfoData.LineScaleUniq.HeroPerkMoveSpeedIncrease:
                SetupHeroPerkMoveSpeedIncrease(data);
                break;
            case LineScaleInfoData.LineScaleUniq.DefencePerkDuration:
                SetupDefencePerkDuration(data);
                break;
            case LineScaleInfoData.LineScaleUniq.FieldValueInPercents:
                SetupFieldValueInPercents(data);
                break;
            case LineScaleInfoData.LineScaleUniq.BoostedResourcePerHour:
                SetupBoostedResourcePerHourX2(data);
                break;
            case LineScaleInfoData.LineScaleUniq.TotalAttacksTimePerks:
                SetupTotalAttacksTimePerks(data);
                break;
            case LineScaleInfoData.LineScaleUniq.PerkCooldown:
                SetupPerkCooldown(data);
                break;
            case LineScaleInfoData.LineScaleUniq.TargetsCount:
                SetupTargetsCount(data);
                break;
        }
    }

    /// <summary>
    /// Values come from GetCounterAndBuffedValues in milliseconds. The bar values are mirrored
    /// around the maximum as max - |max - v|, so with a max of 10000 both 12000 and 8000 become
    /// 8000. The text shows seconds with one optional decimal, e.g. 8500 gives 8.5. Upgrade mode
    /// uses the minus format with the absolute change, e.g. 8500 to 7000 gives 8.5 and 1.5 seconds.
    /// </summary>
    private void SetupPerkCooldown(LineScaleInfoData data)
    {
        float counterValue;
        float nextCounterValue;
        float buffedValue;
        GetCounterAndBuffedValues(data, out counterValue, out nextCounterValue, out buffedValue);

        var maxValue = data.MaxCounterValue;
        data.CounterValue = maxValue - Mathf.Abs((maxValue - counterValue));
        data.CounterNextValue = maxValue - Mathf.Abs((maxValue - nextCounterValue));

        if (_info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, string.Format("{0:0.#}{1}", counterValue / 1000, GlobalConstants.FormUtilityConstants.s));
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffMinusTextFormat,
                string.Format("{0:0.#}", counterValue / 1000, GlobalConstants.FormUtilityConstants.s),
                string.Format("{0:0.#}{1}", Mathf.Abs(nextCounterValue - counterValue) / 1000, GlobalConstants.FormUtilityConstants.s));
        }
    }

    /// <summary>
    /// Reads AttacksBeforeDie from the configs named by each level's BulletItemCode. Info mode
    /// passes a bonus of 0, so only a drone bay term could add to the plain value. Upgrade mode
    /// appends the green gain when the next level differs, e.g. 3 to 5 gives 3 and +2.
    /// </summary>
    private void SetupTargetsCount(LineScaleInfoData data)
    {
        var prismatic = LibProcessor.GetConfigAllUnitsByCode((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "BulletItemCode", 0));
        var nextPrismatic = LibProcessor.GetConfigAllUnitsByCode((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "BulletItemCode", 0));
        var maxNextPrismatic = LibProcessor.GetConfigAllUnitsByCode((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "BulletItemCode", 0));

        var value = (int)DictionaryUtils.GetValueOrDefault(prismatic, "AttacksBeforeDie", 0);
        var nextValue = (int)DictionaryUtils.GetValueOrDefault(nextPrismatic, "AttacksBeforeDie", 0);
        var maxValue = (int)DictionaryUtils.GetValueOrDefault(maxNextPrismatic, "AttacksBeforeDie", 0);

        data.CounterValue = value;
        data.CounterNextValue = nextValue;
        data.MaxCounterValue = maxValue;

        var greenBufValue = 0;

        if (_info)
        {
            SetupBuffedCounterTextValue(data, data.CounterValue, greenBufValue);
        }
        else
        {
            var bufValue = data.CounterNextValue - data.CounterValue;

            if (bufValue == 0)
            {
                SetCounterTextValueOneParameter(data, data.CounterValue);
            }
            else
            {
                data.CounterTextValue = string.Format("{0}#G+{1}##", TextHelper.ToDigitNumber(data.CounterValue),
                    TextHelper.ToDigitNumber(bufValue));
            }
        }
    }

    /// <summary>
    /// Total duration is buffed AttackSpeed times buffed AttacksBeforeDie for the current, next and
    /// max configs. Info mode, or an unchanged value, shows one time; otherwise the text shows the
    /// current time and the gain, each divided by 1000 and shown in seconds. Example: 500 × 6 =
    /// 3000 gives 3, and a gain of 1000 gives 1.
    /// </summary>
    private void SetupTotalAttacksTimePerks(LineScaleInfoData data)
    {
        data.CounterValue = GetPerkTotalDuration(CurrentObjectData);
        data.CounterNextValue = _info ? 0 : GetPerkTotalDuration(NextLevelItemConfig);
        data.MaxCounterValue = GetPerkTotalDuration(MaxLevelItemConfig);

        var buffValue = data.CounterNextValue - data.CounterValue;
        if (buffValue == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, string.Format("{0:0.#}{1}", data.CounterValue / 1000, GlobalConstants.FormUtilityConstants.s));
        }
        else
        {
            data.CounterTextValue =
                string.Format(data.infoUpgradeOneBuffTextFormat,
                    string.Format("{0:0.#}", data.CounterValue / 1000, GlobalConstants.FormUtilityConstants.s),
                    string.Format("{0:0.#}{1}", buffValue / 1000, GlobalConstants.FormUtilityConstants.s));
        }
    }

    /// <summary>
    /// Shows the config value with a percent sign. Upgrade mode adds the difference to the next
    /// level, e.g. 20 to 25 gives 20% and 5%.
    /// </summary>
    private void SetupFieldValueInPercents(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0);

        var buffValue = data.CounterNextValue - data.CounterValue;
        if (buffValue == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, string.Format("{0:0.#}{1}", data.CounterValue, "%"));
        }
        else
        {
            data.CounterTextValue =
                string.Format(data.infoUpgradeOneBuffTextFormat,
                    string.Format("{0:0.#}{1}", data.CounterValue, "%"),
                    string.Format("{0:0.#}{1}", buffValue, "%"));
        }
    }

    /// <summary>
    /// Same selection as SetupFieldValueInPercents, but the config values are milliseconds and the
    /// text shows seconds, e.g. 4000 gives 4.
    /// </summary>
    private void SetupDefencePerkDuration(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0);

        var buffValue = data.CounterNextValue - data.CounterValue;
        if (buffValue == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, string.Format("{0:0.#}{1}", data.CounterValue / 1000, GlobalConstants.FormUtilityConstants.s));

        }
        else
        {
            data.CounterTextValue =
                string.Format(data.infoUpgradeOneBuffTextFormat,
                    string.Format("{0:0.#}", data.CounterValue / 1000, GlobalConstants.FormUtilityConstants.s),
                    string.Format("{0:0.#}{1}", buffValue / 1000, GlobalConstants.FormUtilityConstants.s));
        }
    }

    /// <summary>
    /// Returns how far the perk's bonus raises hero damage per second, with the values floored
    /// before and after. The period is (AttackSpeed + AttackDelay) / 1000 seconds, or 1 when that
    /// is zero. Example: Damage 50, period 1.5 s, bonus 20: floor(33.3) = 33 and floor(46.7) = 46,
    /// so the result is 13.
    /// </summary>
    private int GetHeroIncreaseDPS(LineScaleInfoData data, Dictionary<string, object> heroConfig, Dictionary<string, object> perkConfig)
    {
        float time = (float.Parse(((int)DictionaryUtils.GetValueOrDefault(heroConfig, "AttackSpeed", 0) + (int)DictionaryUtils.GetValueOrDefault(heroConfig, "AttackDelay", 0)).ToString())) / 1000;

        if (time == 0)
        {
            time = 1;
        }

        float damage = float.Parse(DictionaryUtils.GetValueOrDefault(heroConfig, "Damage", 0).ToString());
        var dpsBeforePerk = Mathf.FloorToInt(damage / time);
        var dpsAfterPerk = Mathf.FloorToInt((damage + (int)DictionaryUtils.GetValueOrDefault(perkConfig, data.ConfigPropertyName, 0)) / time);
        return dpsAfterPerk - dpsBeforePerk;
    }

    /// <summary>
    /// Needs the selected object to be a HeroplaceBuilderMapObject with a linked Hero; otherwise
    /// the data item keeps its earlier values. Current, next and max increases pair each perk level
    /// with the hero's current config, its next config (through UpgradeTo, defaulting to the hero's
    /// code) and its chain-end config. When the current and next perk configs are the same object,
    /// the next increase equals the current one. A gain of zero or less shows only the current
    /// value.
    /// </summary>
    private void SetupHeroPerkDPSIncrease(LineScaleInfoData data)
    {
        if (SelectedObject == null)
            return;

        var placeBuilder = SelectedObject as HeroplaceBuilderMapObject;

        if (placeBuilder == null)
            return;

        var hero = placeBuilder.LinkedHero as Hero;

        if (hero == null)
            return;

        Dictionary<string, object> heroConfig = hero.Properties;
        Dictionary<string, object> heroNextLevelConfig = LibProcessor.GetConfigHeroByCode((int)DictionaryUtils.GetValueOrDefault(heroConfig, "UpgradeTo", hero.Code));
        Dictionary<string, object> heroMaxLevelConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", heroConfig);
        var DPSIncrease = GetHeroIncreaseDPS(data, heroConfig, CurrentObjectData);
        var nextDPSIncrease = CurrentObjectData != NextLevelItemConfig ? GetHeroIncreaseDPS(data, heroNextLevelConfig, NextLevelItemConfig) : DPSIncrease;
        var maxDPSIncrease = GetHeroIncreaseDPS(data, heroMaxLevelConfig, MaxLevelItemConfig);

        data.CounterValue = DPSIncrease;
        data.CounterNextValue = _info ? 0 : nextDPSIncrease;
        data.MaxCounterValue = maxDPSIncrease;

        var buffValue = nextDPSIncrease - DPSIncrease;
        if (buffValue <= 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, TextHelper.ToDigitNumber(DPSIncrease));
        }
        else
        {
            data.CounterTextValue =
                string.Format(data.infoUpgradeOneBuffTextFormat,
                    TextHelper.ToDigitNumber(DPSIncrease),
                    TextHelper.ToDigitNumber(buffValue));
        }
    }

    /// <summary>
    /// The speed gain is the perk level's ConfigPropertyName value minus the paired hero level's
    /// MoveSpeed. Example: a perk value of 300 with hero MoveSpeed 250 gives 50.
    /// </summary>
    private void SetupHeroPerkMoveSpeedIncrease(LineScaleInfoData data)
    {
        if (SelectedObject == null)
            return;

        var placeBuilder = SelectedObject as HeroplaceBuilderMapObject;

        if (placeBuilder == null)
            return;

        var hero = placeBuilder.LinkedHero as Hero;

        if (hero == null)
            return;

        Dictionary<string, object> heroConfig = hero.Properties;
        Dictionary<string, object> heroNextLevelConfig = LibProcessor.GetConfigHeroByCode((int)DictionaryUtils.GetValueOrDefault(heroConfig, "UpgradeTo", hero.Code));
        Dictionary<string, object> heroMaxLevelConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", heroConfig);

        var MoveSpeedIncrease = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(heroConfig, "MoveSpeed", 0);
        var nextMoveSpeedIncrease = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(heroNextLevelConfig, "MoveSpeed", 0);
        var maxMoveSpeedIncrease = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) - (int)DictionaryUtils.GetValueOrDefault(heroMaxLevelConfig, "MoveSpeed", 0);

        data.CounterValue = MoveSpeedIncrease;
        data.CounterNextValue = _info ? 0 : nextMoveSpeedIncrease;
        data.MaxCounterValue = maxMoveSpeedIncrease;


        var buffValue = nextMoveSpeedIncrease - MoveSpeedIncrease;
        if (buffValue == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, TextHelper.ToDigitNumber(MoveSpeedIncrease));
        }
        else
        {
            data.CounterTextValue =
                string.Format(data.infoUpgradeOneBuffTextFormat,
                    TextHelper.ToDigitNumber(MoveSpeedIncrease),
                    TextHelper.ToDigitNumber(buffValue));
        }
    }

    /// <summary>
    /// Values are seconds formatted by FormatSecondsTwoMaxNoZeros. Upgrade mode adds the formatted
    /// difference to the next level.
    /// </summary>
    private void SetupHeroRegenTime(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0);

        var bufValue = data.CounterNextValue - data.CounterValue;
        if (bufValue == 0 || _info)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, FormUtility.FormatSecondsTwoMaxNoZeros((int)data.CounterValue));
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat,
                    FormUtility.FormatSecondsTwoMaxNoZeros((int)data.CounterValue),
                    FormUtility.FormatSecondsTwoMaxNoZeros((int)bufValue));
        }
    }

    /// <summary>
    /// Resolves the perk code stored under ConfigPropertyName to its hero perk config and returns
    /// that config's level, or 0 when not found.
    /// </summary>
    private int GetHeroPerkLevel(LineScaleInfoData data, Dictionary<string, object> config)
    {
        var perkCode = (int)DictionaryUtils.GetValueOrDefault(config, data.ConfigPropertyName, 0);
        var perkState = LibProcessor.GetConfigHeroPerkByCode(perkCode);
        var res = perkState != null ? (int)DictionaryUtils.GetValueOrDefault(perkState, "level", 0) : 0;
        return res;
    }

    /// <summary>
    /// Builds a prismatic ray damage line as damage per second. With multitargeting enabled on the
    /// live ray, the values come from multitarget_dmg. Otherwise ConfigPropertyName gives the base
    /// damage and overheat_2_dmg a second value, and the text shows a "base - overheat" range.
    /// </summary>
    private void SetupPrismaticDamage(LineScaleInfoData data)
    {
        var prismaticRay = SelectedObject as PrismaticRay;
        var redBufValueCounter = 0;
        var nextRedBufValueCounter = 0;
        var counterValueRed = 0f;
        var isMultitargetingEnabled = prismaticRay != null && prismaticRay.IsMultitargetingEnabled();
        float counterValue;
        float nextCounterValue;
        float currentMaxValue;

        // Multitarget branch: counterValueRed is the buffed current damage and currentMaxValue the
        // buffed next-level damage. There is no second stage, so nextCounterValue is 0.
        if (isMultitargetingEnabled)
        {
            data.CounterValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "multitarget_dmg", 0));
            data.CounterNextValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "multitarget_dmg", 0));
            data.MaxCounterValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "multitarget_dmg", 0));

            counterValue = data.CounterValue;
            counterValueRed = System.Math.Abs(Config.GetBuffedValueOfVal((int)counterValue, (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "Damage", _ourWorld));
            nextCounterValue = 0;
            currentMaxValue = data.CounterNextValue;
            currentMaxValue = System.Math.Abs(Config.GetBuffedValueOfVal((int)currentMaxValue, (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "class_id", 0), "Damage", _ourWorld));
        }
        else
        {
            // Single-target branch: nextCounterValue carries the current overheat damage and
            // currentMaxValue the next level's, while counterValueRed is the buffed current
            // overheat damage.
            data.CounterValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0));
            data.CounterNextValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0));
            data.MaxCounterValue = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0));

            redBufValueCounter = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "overheat_2_dmg", 0));
            nextRedBufValueCounter = System.Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "overheat_2_dmg", 0));
            counterValueRed = System.Math.Abs(Config.GetBuffedValueOfVal(redBufValueCounter, (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "Damage", _ourWorld));
            counterValue = data.CounterValue;
            nextCounterValue = redBufValueCounter;
            currentMaxValue = nextRedBufValueCounter;
        }

        // The aura bonus raises only the buffed value, before the conversion to damage per second.
        if (AuraDmgIncreaseBuff>0)
        {
            counterValueRed += AuraDmgIncreaseBuff;
        }

        // Every value is divided by the attack period in seconds, taken from the current config
        // only (1 when zero), and then floored. Example: AttackSpeed 400 + AttackDelay 100 gives
        // 0.5 s, so damage 40 becomes 80.
        var time = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackSpeed", 0) + (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackDelay", 0);
        var timef = time / 1000f;

        if (time == 0)
        {
            timef = 1;
        }

        counterValue = counterValue / timef;
        nextCounterValue = nextCounterValue / timef;
        currentMaxValue = currentMaxValue / timef;
        var dpsAfter = (float)counterValueRed / timef;

        counterValue = Mathf.FloorToInt(counterValue);
        // The int locals are reused here: redBufValueCounter now holds the floored
        // nextCounterValue and nextRedBufValueCounter the floored currentMaxValue.
        redBufValueCounter = Mathf.FloorToInt(nextCounterValue);
        nextRedBufValueCounter = Mathf.FloorToInt(currentMaxValue);
        counterValueRed = Mathf.FloorToInt(dpsAfter);

        // Info mode shows the buffed extra over the current value. Upgrade mode shows the gain to
        // the next level, which in the multitarget branch is the buffed next damage per second
        // minus the current one.
        if (isMultitargetingEnabled)
        {
            if (_info)
            {
                SetupBuffedCounterTextValue(data, counterValue, counterValueRed);
            }
            else
            {
                SetCounterTextValueTwoParameters(data, counterValue, Mathf.FloorToInt(currentMaxValue - counterValue));
            }
        }
        else
        {
            if (_info)
            {
                SetupBuffedCounterTextValuePrismatic(data, counterValue, counterValueRed, redBufValueCounter);
            }
            else
            {
                // Upgrade text: the range from current base to overheat damage per second, plus
                // the overheat gain when it changes, e.g. 80 - 120 with a gain of 20.
                var counterValueAll = string.Format("{0} - {1}", TextHelper.ToDigitNumber(counterValue), TextHelper.ToDigitNumber(redBufValueCounter));

                var buffValue = nextRedBufValueCounter - redBufValueCounter;
                if (buffValue == 0)
                {
                    data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, counterValueAll);
                }
                else
                {
                    data.CounterTextValue=string.Format(data.infoUpgradeOneBuffTextFormat, counterValueAll, buffValue);
                }
            }
        }
    }

    /// <summary>
    /// Milliseconds become whole seconds by integer division, e.g. 7500 gives 7, shown with the
    /// green increase.
    /// </summary>
    private void SetupPerkDuration(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) / 1000;
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) / 1000;
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) / 1000;

        SetCounterTextValueGreenIncrease(data);
    }

    /// <summary>
    /// Total damage is |Damage| × AttacksBeforeDie per level, e.g. 30 × 4 = 120. Info mode compares
    /// it with the buffed value of ConfigPropertyName; upgrade mode appends the green gain to the
    /// next level.
    /// </summary>
    private void SetupTotalPerkDamage(LineScaleInfoData data)
    {
        var totalAttacks = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttacksBeforeDie", 0);
        var nextTotalAttacks = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "AttacksBeforeDie", 0);
        var maxTotalAttacks = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "AttacksBeforeDie", 0);

        data.CounterValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "Damage", 0)) * totalAttacks;
        data.CounterNextValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "Damage", 0)) * nextTotalAttacks;
        data.MaxCounterValue = Mathf.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "Damage", 0)) * maxTotalAttacks;

        var greenBufValue = System.Math.Abs(Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), data.ConfigPropertyName, CurrentObjectData, _ourWorld));

        if (_info)
        {
            SetupBuffedCounterTextValue(data, data.CounterValue, greenBufValue);
        }
        else
        {
            var bufValue = data.CounterNextValue - data.CounterValue;

            if (bufValue == 0)
            {
                SetCounterTextValueOneParameter(data, data.CounterValue);
            }
            else
            {
                data.CounterTextValue = string.Format("{0}#G+{1}##", TextHelper.ToDigitNumber(data.CounterValue),TextHelper.ToDigitNumber(bufValue));
            }
        }
    }

    /// <summary>
    /// Config values are divided by 40 with integer division, e.g. 170 gives 4, and shown with the
    /// green increase.
    /// </summary>
    private void SetupPropertyDividedByRadius(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) / 40;
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) / 40;
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) / 40;

        SetCounterTextValueGreenIncrease(data);
    }

    /// <summary>
    /// Blue variant of the increase text; only the marker inside the format differs.
    /// </summary>
    private void SetCounterTextValueBlueIncrease(LineScaleInfoData data)
    {
        SetCounterTextValueIncrease(data, "{0}#B+{1}##");
    }

    private void SetCounterTextValueGreenIncrease(LineScaleInfoData data)
    {
        SetCounterTextValueIncrease(data, "{0}#G+{1}##");
    }

    /// <summary>
    /// Info mode shows the bare number without the layout's format string. In upgrade mode an
    /// unchanged value uses the single-value format; otherwise colorFormat is filled with the value
    /// and the difference, e.g. 4 and 2 for 4 to 6.
    /// </summary>
    private void SetCounterTextValueIncrease(LineScaleInfoData data, string colorFormat)
    {
        if (_info)
        {
            data.CounterTextValue = TextHelper.ToDigitNumber(data.CounterValue);
        }
        else
        {
            var buffValue = data.CounterNextValue - data.CounterValue;

            if (buffValue == 0)
            {
                SetCounterTextValueOneParameter(data, data.CounterValue);
            }
            else
            {
                data.CounterTextValue = string.Format(colorFormat, TextHelper.ToDigitNumber(data.CounterValue),
                    TextHelper.ToDigitNumber(buffValue));
            }
        }
    }

    /// <summary>
    /// The value is ConfigPropertyName × max_attacks per level, e.g. 5 × 4 = 20.
    /// </summary>
    private void SetupLoadingCost(LineScaleInfoData data)
    {
        data.CounterValue = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0) * (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "max_attacks", 0);
        data.CounterNextValue = _info ? 0 : (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0) * (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "max_attacks", 0);
        data.MaxCounterValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0) * (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "max_attacks", 0);

        SetCounterTextValueGreenIncrease(data);
    }

    /// <summary>
    /// Shows the caller-supplied spaceport counts as current/limit; the next value is not set.
    /// </summary>
    private void SetupUnitsReady(LineScaleInfoData data)
    {
        data.CounterValue = SpaceportCurrentUnits;
        data.MaxCounterValue = SpaceportUnitsLimit;
        data.CounterTextValue = string.Format("{0}/{1}", TextHelper.ToDigitNumber(SpaceportCurrentUnits), TextHelper.ToDigitNumber(SpaceportUnitsLimit));
    }

    /// <summary>
    /// Shows the player's current energy from UserInfo over the current config's energy_limit.
    /// </summary>
    private void SetupEnergyCapacityInfo(LineScaleInfoData data)
    {
        var userInfoEnergy = MonoSingleton<UserInfo>.get.energy;
        var bufEnergyLimit = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "energy_limit", 0);

        data.CounterValue = userInfoEnergy;
        data.MaxCounterValue = bufEnergyLimit;

        data.CounterTextValue = string.Format("{0}/{1}", TextHelper.ToDigitNumber(userInfoEnergy), TextHelper.ToDigitNumber(bufEnergyLimit));
    }

    /// <summary>
    /// Compares max_donated_units of the current and next configs in both modes and appends a green
    /// gain when they differ.
    /// </summary>
    private void SetupSquadUnitsCapacity(LineScaleInfoData data)
    {
        var nextValue = (int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, "max_donated_units", 0);
        var value = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "max_donated_units", 0);
        var bufValue = nextValue - value;

        var maxValue = (int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, "max_donated_units", 0);

        data.CounterValue = value;
        data.CounterNextValue = nextValue;
        data.MaxCounterValue = maxValue;

        if (bufValue == 0)
        {
            SetCounterTextValueOneParameter(data, value);
        }
        else
        {
            data.CounterTextValue = string.Format("{0}#G+{1}##", TextHelper.ToDigitNumber(value), TextHelper.ToDigitNumber(bufValue));
        }
    }

    /// <summary>
    /// Current housing uses the squad war variant while LibModel's SquadWarVisit is set. The full
    /// notice appears when the value reaches or exceeds the limit.
    /// </summary>
    private void SetupSquadUnitsInside(LineScaleInfoData data)
    {
        var value = ClassSingleton<LibModel>.get.SquadWarVisit ? SquadBuilderMapObject.SquadCurrentArmyHousingSpaceSquadwar() : SquadBuilderMapObject.SquadCurrentArmyHousingSpace();
        var maxValue = SquadBuilderMapObject.SquadDonateLimit();

        data.CounterValue = value;
        data.MaxCounterValue = maxValue;

        SquadHQIsFullText.gameObject.SetActive(value >= maxValue);

        data.CounterTextValue = string.Format("{0}/{1}", TextHelper.ToDigitNumber(value), TextHelper.ToDigitNumber(maxValue));
    }

    /// <summary>
    /// Info mode shows bonuses over the base value; upgrade mode shows the difference to the next
    /// level. A non-empty CounterTextValuePrefNotUniqType is prepended after formatting.
    /// </summary>
    private void SetupTextByPropertyName(LineScaleInfoData data)
    {
        float counterValue;
        float nextCounterValue;
        float buffedValue;
        GetCounterAndBuffedValues(data, out counterValue, out nextCounterValue, out buffedValue);

        if (_info)
        {
            SetupBuffedCounterTextValue(data, counterValue, buffedValue);
        }
        else
        {
            SetCounterTextValueTwoParameters(data, counterValue, nextCounterValue - counterValue);
        }

        if (!string.IsNullOrEmpty(data.CounterTextValuePrefNotUniqType))
        {
            data.CounterTextValue = data.CounterTextValuePrefNotUniqType + data.CounterTextValue;
        }
    }

    /// <summary>
    /// Fills the data item's three absolute values from the current, next and max configs and
    /// returns the current, next and buffed current values for text building. The buffed value uses
    /// Config's item buff for the property, except for DmgOnDeath, which applies the Damage buff to
    /// the raw value.
    /// </summary>
    private void GetCounterAndBuffedValues(LineScaleInfoData data, out float counterValue, out float nextCounterValue, out float buffedValue)
    {
        data.CounterValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, data.ConfigPropertyName, 0));
        data.CounterNextValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(NextLevelItemConfig, data.ConfigPropertyName, 0));
        data.MaxCounterValue = Math.Abs((int)DictionaryUtils.GetValueOrDefault(MaxLevelItemConfig, data.ConfigPropertyName, 0));
        counterValue = data.CounterValue;
        nextCounterValue = data.CounterNextValue;
        buffedValue = 0;

        if (data.ConfigPropertyName == "DmgOnDeath")
        {
            buffedValue = Math.Abs(Config.GetBuffedValueOfVal((int)data.CounterValue, (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "Damage", _ourWorld));
        }
        else
        {
            buffedValue = Math.Abs(Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), data.ConfigPropertyName,
                CurrentObjectData, _ourWorld));
        }

        // For Damage lines not marked DamagePerShot, the three outputs become damage per second:
        // value × BurstCount (default 1), divided by AttackSpeed + AttackDelay + BurstSpeed ×
        // BurstCount in seconds (1 when zero), then floored. Example: 100 × 3 over 800 + 200 + 300
        // = 1.3 s gives 230. The bar values on data stay per shot.
        if (data.ConfigPropertyName == "Damage" && !data.DamagePerShot)
        {
            // Учет бонуса урона ауры
            if (AuraDmgIncreaseBuff > 0)
            {
                buffedValue += AuraDmgIncreaseBuff;
            }

            var burst = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "BurstCount", 1);
            var time = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackSpeed", 0) +
                       (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AttackDelay", 0) +
                       (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "BurstSpeed", 0) * burst;
            var timef = time / 1000f;

            if (time == 0)
            {
                timef = 1;
            }

            counterValue = counterValue * burst;
            nextCounterValue = nextCounterValue * burst;
            counterValue = counterValue / timef;
            nextCounterValue = nextCounterValue / timef;
            buffedValue = buffedValue * burst;
            float dpsAfter = (float)buffedValue / timef;
            counterValue = Mathf.FloorToInt(counterValue);
            nextCounterValue = Mathf.FloorToInt(nextCounterValue);
            buffedValue = Mathf.FloorToInt(dpsAfter);
        }
    }

    /// <summary>
    /// In info mode bufCounter starts at 1 and adds the number of bonuses shown. While the live
    /// object's BoostTill is positive, the XParamFormat text with 2 is appended inside the #G
    /// marker. The earlier text is put in parentheses when it already holds a bonus.
    /// </summary>
    private void SetupBoostedResourcePerHourX2(LineScaleInfoData data)
    {
        float counterValue;
        float nextCounterValue;
        float buffedValue;
        GetCounterAndBuffedValues(data, out counterValue, out nextCounterValue, out buffedValue);

        if (_info)
        {
            var bufCounter = 1;

            //green bonus counter 
            bufCounter += SetupBuffedCounterTextValue(data, counterValue, buffedValue);

            var isMining = (SelectedObject != null && SelectedObject.BoostTill > 0);
            if (isMining)
            {
                data.CounterTextValue = string.Format(
                    bufCounter <= 1
                        ? "{0}#G{1}##"
                        : "({0})#G{1}##",
                    data.CounterTextValue,
                    string.Format(GlobalConstants.FormBuildingUpgradeConstants.XParamFormat, 2));
            }
        }
        else
        {
            SetCounterTextValueTwoParameters(data, counterValue, nextCounterValue - counterValue);
        }
    }

    /// <summary>
    /// Info text for a single-target prismatic line: the "base - overheat" range and, when
    /// non-zero, the buffed overheat damage per second minus the plain one.
    /// </summary>
    private void SetupBuffedCounterTextValuePrismatic(LineScaleInfoData data, float counterValue, float buffedValue, float currentMaxValue)
    {
        var bufValue = buffedValue - currentMaxValue;
        var counterValueAll = string.Format("{0} - {1}", TextHelper.ToDigitNumber(counterValue), TextHelper.ToDigitNumber(currentMaxValue));
        if (bufValue == 0)
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, counterValueAll);
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeOneBuffTextFormat, counterValueAll, TextHelper.ToDigitNumber(bufValue));
        }
    }

    //Подсчет сколько бонусов надо отобразить
    private int SetupBuffedCounterTextValue(LineScaleInfoData data, float counterValue, float buffedValue)
    {
        // Counts one bonus for a buffed value above the base and one for an active drone bay term.
        // With none the plain value is shown, with one the value plus that bonus, with two the
        // value plus both. Example: Hitpoints 500, buffed 550, drone bay 40 gives two bonuses and
        // a text with 500, 50 and 40.
        var bufValue = buffedValue - counterValue;
        int bufCounter = 0;

        if (bufValue > 0)
        {
            bufCounter++;
        }

        if (SetDroneBayBuff(data))
        {
            bufCounter++;
        }

        if (bufCounter == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else if (bufCounter == 1) // один бонус
        {

            if (SetDroneBayBuff(data))
            {
                SetCounterTextValueTwoParameters(data, counterValue, _hpDronBay);
            }
            else
            {
                SetCounterTextValueTwoParameters(data, counterValue, bufValue);
            }
        }
        else if (bufCounter == 2) // два бонуса
        {
            SetCounterTextValueTreeParameters(data, counterValue, bufValue, _hpDronBay);
        }

        return bufCounter;
    }

    /// <summary>
    /// Same counting and text building as SetupBuffedCounterTextValue.
    /// </summary>
    private int SetupBuffedCounterTextValueWithSpecials(LineScaleInfoData data, float counterValue, float buffedValue)
    {
        var bufValue = buffedValue - counterValue;
        int bufCounter = 0;

        if (bufValue > 0)
        {
            bufCounter++;
        }

        if (SetDroneBayBuff(data))
        {
            bufCounter++;
        }

        if (bufCounter == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else if (bufCounter == 1) // один бонус
        {

            if (SetDroneBayBuff(data))
            {
                SetCounterTextValueTwoParameters(data, counterValue, _hpDronBay);
            }
            else
            {
                SetCounterTextValueTwoParameters(data, counterValue, bufValue);
            }
        }
        else if (bufCounter == 2) // два бонуса
        {
            SetCounterTextValueTreeParameters(data, counterValue, bufValue, _hpDronBay);
        }

        return bufCounter;
    }

    /// <summary>
    /// Fills infoUpgradeTextFormat with the value formatted by TextHelper.ToDigitNumber.
    /// </summary>
    private void SetCounterTextValueOneParameter(LineScaleInfoData data, float counterValue)
    {
        data.CounterTextValue = string.Format(data.infoUpgradeTextFormat, TextHelper.ToDigitNumber(counterValue));
    }

    /// <summary>
    /// A zero second value falls back to the single-value format. secondWithPlus picks the plus or
    /// the minus one-bonus format.
    /// </summary>
    private void SetCounterTextValueTwoParameters(LineScaleInfoData data, float counterValue, float counter2Value, bool secondWithPlus = true)
    {
        if (counter2Value == 0)
        {
            SetCounterTextValueOneParameter(data, counterValue);
        }
        else
        {
            data.CounterTextValue = string.Format(secondWithPlus ? data.infoUpgradeOneBuffTextFormat : data.infoUpgradeOneBuffMinusTextFormat,
                TextHelper.ToDigitNumber(counterValue),
                TextHelper.ToDigitNumber(counter2Value));
        }
    }

    /// <summary>
    /// The two-bonus format is used only when both bonuses are non-zero. Otherwise the remaining
    /// non-zero bonus gets the one-bonus format, or no bonus is shown.
    /// </summary>
    private void SetCounterTextValueTreeParameters(LineScaleInfoData data, float counterValue, float counter2Value, float counter3Value)
    {
        if (counter2Value == 0)
        {
            SetCounterTextValueTwoParameters(data, counterValue, counter3Value);
        }
        else if (counter3Value == 0)
        {
            SetCounterTextValueTwoParameters(data, counterValue, counter2Value);
        }
        else
        {
            data.CounterTextValue = string.Format(data.infoUpgradeTwoBuffTextFormat,
                TextHelper.ToDigitNumber(counterValue),
                TextHelper.ToDigitNumber(counter2Value),
                TextHelper.ToDigitNumber(counter3Value));
        }
    }

    /// <summary>
    /// The drone bay term applies only to the Hitpoints property, and only when both the flag and a
    /// positive bonus are set.
    /// </summary>
    private bool SetDroneBayBuff(LineScaleInfoData data)
    {
        return data.ConfigPropertyName == "Hitpoints" && UnderDroneBayBuff && _hpDronBay > 0;
    }

    /// <summary>
    /// Returns the first widget not marked busy, or null when all are in use.
    /// </summary>
    private UILineScaleWidget GetFromPoolNotBusyLineScaleWidget()
    {
        var res = LineScaleWidgetsPool.Find(el => !el.busy);

        return res;
    }

    /// <summary>
    /// Same pooling as for line scales: fills field widgets in order and stops without error when
    /// the pool runs out.
    /// </summary>
    private List<UIFieldInfoWidget> GetFieldInfoWidgetsForData(List<FieldInfoData> fieldsInfoDataList)
    {
        var result = new List<UIFieldInfoWidget>();
        if (fieldsInfoDataList == null || fieldsInfoDataList.Count == 0)
            return result;

        FieldInfoWidgetsGroup.gameObject.SetActive(true);

        foreach (var data in fieldsInfoDataList)
        {
            var item = GetFromPoolNotBusyFieldInfoWidget();
            if (item == null)
                return result;

            item.gameObject.SetActive(true);
            item.busy = true;
            SetupFieldInfoDataText(data);
            item.Refresh(data);

            result.Add(item);
        }

        return result;
    }

    /// <summary>
    /// Public so a caller can recompute a single field text. CounterValue is cleared first, so a
    /// None type or a type not listed shows an empty value. Most cases read buffed values from
    /// CurrentObjectData; a few use the live SelectedObject or fixed label texts.
    /// </summary>
    public void SetupFieldInfoDataText(FieldInfoData data)
    {
        data.CounterValue = string.Empty;
        switch (data.type)
        {
            case InfoUpgradeSetup.FieldsInfoValueType.None:
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.Range:
            case InfoUpgradeSetup.FieldsInfoValueType.TriggerRadius:
                SetupRange(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AuraRadius:
                SetupRangeRadius(data, "AuraRadius");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.Transformation:
                SetupRangeRadius(data, "RageDamageAmp");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.IonCannonRange:
                SetupIonCannonRange(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DamageRadiusBombs:
                SetupDamageRadiusBombs(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DroneBayRange:
                SetupIntCounterValueForField(data, "BuffRange");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.IncreaseHP:
                SetupIntCounterValueForField(data, "HPBuff");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DamageType:
                SetupDamageType(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.DamageTypePrismatic:
                SetupDamageTypePrismatic(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.Targets:
                SetupTargets(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TargetsIonCannon:
                SetupTargetsIonCannon(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TargetsTrapWithUnits:
                SetupTargetsTrapWithUnits(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.FavoriteTarget:
                SetupFavoriteTarget(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.FavoriteTargetTurrelsDefence:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.TurrelsDefenceText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.HousingSpace:
                SetupIntCounterValueForField(data, "HousingSpace");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.MovementSpeed:
                SetupIntCounterValueForField(data, "MoveSpeed");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TrainingTime:
                SetupTime(data, "BuildTime");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsGround:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsWallsAndBuildings:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.WallsAndBuildingsText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsWalls:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.WallsText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsExplosives:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.PerkAffectsExplosivesText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.AffectTargetsAll:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EffectTypeSingle:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.SingleText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EffectTypeSplash:
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.SplashText;
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.EnergyCost:
                SetupIntCounterValueForField(data, "base_energy");
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.RagePerkDuration:
                SetupTime(data, "AttackSpeed", true);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.HeroPerkUnitType:
                SetupRagePerkUnitType(data);
                break;
            case InfoUpgradeSetup.FieldsInfoValueType.TotalAttacksTimePerks:
                SetupTotalAttacksTimePerks(data);
                break;
        }
    }

    /// <summary>
    /// The total perk time in milliseconds is integer-divided by 1000 before formatting, e.g. 3500
    /// gives 3 seconds.
    /// </summary>
    private void SetupTotalAttacksTimePerks(FieldInfoData data)
    {
        var numPerkActions = GetPerkTotalDuration(CurrentObjectData);

        numPerkActions = numPerkActions / 1000;

        data.CounterValue = FormUtility.FormatSecondsWithoutZeros(numPerkActions, true);
    }

    /// <summary>
    /// Returns buffed AttackSpeed × buffed AttacksBeforeDie for the given config, keyed by its
    /// class_id (0 when missing).
    /// </summary>
    private int GetPerkTotalDuration(Dictionary<string, object> data)
    {
        var attackSpeed = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(data, "class_id", 0), "AttackSpeed", data, _ourWorld);
        var numPerkActions = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(data, "class_id", 0), "AttacksBeforeDie", data, _ourWorld);
        return attackSpeed * numPerkActions;
    }

    /// <summary>
    /// Parses summoned_units_class_id as a MapObjectType; a value that does not parse shows the
    /// generic "any" text.
    /// </summary>
    private void SetupRagePerkUnitType(FieldInfoData data)
    {
        MapObjectType unit;
        var unitClassId = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "summoned_units_class_id", MapObjectType.Unknown);
        if (EnumUtils.TryParse(unitClassId, out unit))
        {
            data.CounterValue = L10N.GetLocalizedEnumTypeValueMapObjectType(unit);
        }
        else
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.AnyText;
        }
    }

    /// <summary>
    /// Formats a buffed config property as a duration. With milliseconds set, the value is first
    /// integer-divided by 1000, e.g. 2500 gives 2.
    /// </summary>
    private void SetupTime(FieldInfoData data, string propertyName, bool milliseconds = false)
    {
        var upgradeTimeInSec = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), propertyName, CurrentObjectData, _ourWorld);

        if (milliseconds)
        {
            upgradeTimeInSec = upgradeTimeInSec / 1000;
        }

        data.CounterValue = FormUtility.FormatSecondsWithoutZeros(upgradeTimeInSec, true);
    }

    /// <summary>
    /// Only the first entry of PreferedTargetBuilding is used. The multiplier text is added only
    /// when PreferedTargetDamageMod exceeds 1, e.g. 2 gives XParamFormat with 2. A missing list or
    /// an entry that does not parse shows the "any" text.
    /// </summary>
    private void SetupFavoriteTarget(FieldInfoData data)
    {
        MapObjectType favoriteTargetBuiding;
        var targetParams = DictionaryUtils.GetValueOrDefault(CurrentObjectData, "PreferedTargetBuilding", null) as string[];

        if (targetParams != null && targetParams.Length > 0 && EnumUtils.TryParse(targetParams[0], out favoriteTargetBuiding))
        {
            var times = (int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "PreferedTargetDamageMod", 0);
            var xText = times <= 1 ? string.Empty : string.Format(GlobalConstants.FormBuildingUpgradeConstants.XParamFormat, times);
            data.CounterValue = string.Format(GlobalConstants.FormBuildingUpgradeConstants.TwoParamsFormat, L10N.GetLocalizedEnumTypeValueMapObjectType(favoriteTargetBuiding), xText);
        }
        else
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.AnyText;
        }
    }

    /// <summary>
    /// For a live IonCannon its runtime air and ground flags choose the text; otherwise
    /// SetupTargets reads AirTargets and GroundTargets from config.
    /// </summary>
    private void SetupTargetsIonCannon(FieldInfoData data)
    {
        var ionCannon = SelectedObject as IonCannon;
        if (ionCannon == null)
        {
            SetupTargets(data);
        }
        else
        {
            var attackAirTarget = ionCannon.CanAttackAirTargets;
            var attackGroundTarget = ionCannon.CanAttackGroundTargets;
            var both = attackAirTarget && attackGroundTarget;

            if (both)
            {
                data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
            }
            else
            {
                data.CounterValue = !attackAirTarget ? GlobalConstants.FormBuildingUpgradeConstants.GroundText : GlobalConstants.FormBuildingUpgradeConstants.AirText;
            }
        }
    }

    /// <summary>
    /// For a live trap only the air flag counts: air shows the air text, anything else the ground
    /// text.
    /// </summary>
    private void SetupTargetsTrapWithUnits(FieldInfoData data)
    {
        var trap = SelectedObject as TrapWithUnitsBattleMapObject;
        if (trap == null)
        {
            SetupTargets(data);
        }
        else
        {
            var attackAirTarget = trap.CanAttackAirTargets;
            data.CounterValue = !attackAirTarget ? GlobalConstants.FormBuildingUpgradeConstants.GroundText : GlobalConstants.FormBuildingUpgradeConstants.AirText;
        }
    }

    /// <summary>
    /// Both flags give ground-and-air. Otherwise AirTargets alone gives air, and every other case,
    /// including neither flag, gives ground.
    /// </summary>
    private void SetupTargets(FieldInfoData data)
    {
        var attackAirTarget = (bool)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "AirTargets", false);
        var attackGroundTarget = (bool)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "GroundTargets", false);
        var both = attackAirTarget && attackGroundTarget;

        if (both)
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.GroundAndAirText;
        }
        else
        {
            data.CounterValue = !attackAirTarget ? GlobalConstants.FormBuildingUpgradeConstants.GroundText : GlobalConstants.FormBuildingUpgradeConstants.AirText;
        }
    }

    /// <summary>
    /// A buffed SplashRadius below 40 becomes 0 after integer division and counts as single target;
    /// 40 and above count as splash.
    /// </summary>
    private void SetupDamageType(FieldInfoData data)
    {
        var damageRadius = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "SplashRadius", CurrentObjectData, _ourWorld);
        damageRadius = damageRadius / 40;
        data.CounterValue = damageRadius == 0 ? GlobalConstants.FormBuildingUpgradeConstants.SingleText : GlobalConstants.FormBuildingUpgradeConstants.SplashText;
    }

    private void SetupDamageTypePrismatic(FieldInfoData data)
    {
        var prismaticRay = SelectedObject as PrismaticRay;
        if (prismaticRay!=null)
        {
            data.CounterValue = !prismaticRay.IsMultitargetingEnabled() ? GlobalConstants.FormBuildingUpgradeConstants.SingleText : GlobalConstants.FormBuildingUpgradeConstants.MultipleText;
        }
        else
        {
            data.CounterValue = GlobalConstants.FormBuildingUpgradeConstants.SingleText;
        }
    }

    /// <summary>
    /// Shows the buffed SplashRadius divided by 40 with integer division, e.g. 130 gives 3.
    /// </summary>
    private void SetupDamageRadiusBombs(FieldInfoData data)
    {
        var element = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "SplashRadius", CurrentObjectData, _ourWorld);

        element = element / 40;
        data.CounterValue = TextHelper.ToDigitNumber(element);
    }

    /// <summary>
    /// Uses AttackRangeGround when a live IonCannon cannot attack all target kinds, and AttackRange
    /// otherwise.
    /// </summary>
    private void SetupIonCannonRange(FieldInfoData data)
    {
        var ionCannon = SelectedObject as IonCannon;
        var attackRangeFieldName = "AttackRange";
        if (ionCannon != null && !ionCannon.CanAttackAll())
        {
            attackRangeFieldName = "AttackRangeGround";
        }

        SetupRangeForField(data, attackRangeFieldName);
    }

    private void SetupRange(FieldInfoData data)
    {
        SetupRangeForField(data, "AttackRange");
    }

    /// <summary>
    /// Both callers here pass no third argument, so the buffed value is shown unscaled. A non-empty
    /// CustomFormatStringCode wraps the value through L10N.Format.
    /// </summary>
    private void SetupRangeRadius(FieldInfoData data, string fieldName, bool devideByCellSizeUnit = false)
    {
        var element = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), fieldName, CurrentObjectData, _ourWorld);

        if (devideByCellSizeUnit)
        {
            element = element / 40;
        }

        data.CounterValue = string.IsNullOrEmpty(data.CustomFormatStringCode)
            ? TextHelper.ToDigitNumber(element)
            : L10N.Format(data.CustomFormatStringCode, TextHelper.ToDigitNumber(element));
    }

    /// <summary>
    /// Range and minimum range are both buffed and divided by 40 with integer division. A zero
    /// minimum shows only the range; otherwise the text is "min - max", e.g. MinAttackRange 120 and
    /// AttackRange 400 give 3 - 10.
    /// </summary>
    private void SetupRangeForField(FieldInfoData data, string attackRangeFieldName)
    {
        var element = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), attackRangeFieldName, CurrentObjectData, _ourWorld);
        var minElement = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), "MinAttackRange", CurrentObjectData, _ourWorld);

        element = element / 40;
        minElement = minElement / 40;

        if (minElement == 0)
        {
            data.CounterValue = TextHelper.ToDigitNumber(element);
        }
        else
        {
            data.CounterValue = string.Format("{0} - {1}", TextHelper.ToDigitNumber(minElement), TextHelper.ToDigitNumber(element));
        }
    }
    /// <summary>
    /// Shows the buffed integer property for the current class_id, formatted by
    /// TextHelper.ToDigitNumber.
    /// </summary>
    private void SetupIntCounterValueForField(FieldInfoData data, string propertyName)
    {
        var element = Config.GetBuffedValueForItem((int)DictionaryUtils.GetValueOrDefault(CurrentObjectData, "class_id", 0), propertyName, CurrentObjectData, _ourWorld);

        data.CounterValue = TextHelper.ToDigitNumber(element);
    }

    private UIFieldInfoWidget GetFromPoolNotBusyFieldInfoWidget()
    {
        var res = FieldsWidgetsPool.Find(el => !el.busy);

        return res;
    }

    #endregion
    #endregion
  #endregion

}
