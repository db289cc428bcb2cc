/*
 * Scroll-list item for one orderable unit: it shows the icon, level stars, the locked state with
 * its requirement text, and the new-unit marker. Refresh reads a UnitDetails and switches between
 * the new, available and locked layouts. The info button's visibility is first set from tutorial
 * completion in OnEnable, and Refresh then sets it again from the unit's new flag.
 */
using System;
using PureGUI;
using UnityEngine;
[AddComponentMenu("PureGUI/Widgets/UnitOrderItemWidget_Normal")]
public class UnitOrderItemWidget_Normal : PureScrollItem
{
    [SerializeField] private PureSprite[] stars;
    public PureSprite[] Stars
    {
        get
        {
            // Without serialized stars, this creates an array of six empty slots.
            if (stars == null)
            {
                stars = new PureSprite[6];
            }
            return stars;
        }
    }

    public PureSprite Icon;
    public IconValueCostCounter Cost;
    public PureWidget LockedGroup;
    public PureWidget ActiveGroup;
    public PureWidget UnitsCountGroup;
    public PureWidget LockedLimitGroup;
    public PureLORLEBEXLabelWidget LockedText;
    public PureLORLEBEXLabelWidget LockedLimitGroupText;
    public PureLORLEBEXLabelWidget NewItemText;
    public PureLORLEBEXLabelWidget UnitsInQueue;
    public PureAutoButton OrderButton;
    public PureButton InfoButton;
    public PureWidget Background;

    private bool _initialized = false;

    static public string WidgetName = string.Empty;

    protected override void OnEnable()
    {
        InfoButton.Active = ClassSingleton<LibModel>.get.TutorialCompleted();
        base.OnEnable();
    }

    /// <summary>
    /// Hides every slot, then shows the first N, capped at the array length: asking for 8 with 6
    /// slots shows 6.
    /// </summary>
    public void EnableStars(int starsToEnable)
    {
        for (int i = 0; i < Stars.Length; i++)
            Stars[i].Active = false;

        starsToEnable = Mathf.Min(starsToEnable, Stars.Length);
        for (int i = 0; i < starsToEnable; i++)
            Stars[i].Active = true;
    }

    public override void Refresh(IScrollItemData isData)
    {
        if (!_initialized)
        {
            // Puts the item's GameObject on the PureGUI_Clipping layer, the same layer passed to
            // SetIcon below.
            FormUtility.SetLayer(LayerMask.NameToLayer("PureGUI_Clipping"), gameObject);
        }

        UnitDetails data = isData as UnitDetails;

        NewItemText.Text = GlobalConstants.DialogStrings.NewUnit;
        NewItemText.Active = data.IsNew;
        InfoButton.Active = !data.IsNew;

        // New units show the marker instead of the info button, with no lock and no stars.
        if (data.IsNew)
        {
            LockedGroup.Active = false;
            Background.Active = true;
            LockedText.Active = false;
            EnableStars(0);
        }
        else
        {
            // Available units show one star per level; locked units show none, with the lock group
            // and text instead.
            var starsToEnable = data.Available ? data.Level : 0;
            EnableStars(starsToEnable);

            LockedGroup.Active = !data.Available;
            LockedText.Active = !data.Available;
            Background.Active = data.Available;
        }

        FormUtility.SetIcon(ref Icon, data.ClassId, "PureGUI_Clipping", true);

        bool isPerkUnit = false;
        // A unit counts as a perk when its class list contains "perks"; a null list means it is
        // not a perk.
        if (data.Classes != null)
            isPerkUnit = (Array.IndexOf(data.Classes, "perks") != -1);

        // The locked text uses the perk upgrade wording for perks and the factory requirement
        // otherwise, both formatted with RequiredFactoryLevel.
        if (!data.Available)
            LockedText.Text = isPerkUnit
                ? string.Format(GlobalConstants.FormBuildingUpgradeConstants.PerkUpgradeToTitleText, data.RequiredFactoryLevel)
                : string.Format(GlobalConstants.FactoryStrings.FactoryRequired, data.RequiredFactoryLevel);
    }

}
