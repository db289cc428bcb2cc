/*
 * Shows one laboratory order card, switching its groups between active, locked and max-level
 * states and showing up to six stars. Awake collects the stars in order into _starsList and turns
 * Star1 on, and the other methods toggle the groups or stars.
 */
using UnityEngine;
using System.Collections.Generic;

using PureGUI;

public class LaboratoryOrderItem : PureWidget
{
    public PureSprite                     Icon;
    public PureLORLEBEXLabelWidget             CostCounter;
    public PureLORLEBEXLabelWidget             LockedReasonText;
    public PureLORLEBEXLabelWidget             MaxLevelLabelText;
    public PureWidget                     OrderButton;
    public PureSprite                     Star1;
    public PureSprite                     Star2;
    public PureSprite                     Star3;
    public PureSprite                     Star4;
    public PureSprite                     Star5;
    public PureSprite                     Star6;

    public PureWidget ActiveGroup;
    public PureWidget LockedGroup;
    public PureWidget MaxLevelGroup;

    public int Class;

    private List<PureSprite> _starsList = new List<PureSprite>();

    protected override void OnEnable() {
        base.OnEnable();
        // The max-level text is assigned again each time the item is enabled.
        MaxLevelLabelText.Text = GlobalConstants.FormLaboratoryResearchConstants.MaxLevelText;
    }

    protected override void Awake()
    {
        Star1.Active = true;
        _starsList.Add(Star1);
        _starsList.Add(Star2);
        _starsList.Add(Star3);
        _starsList.Add(Star4);
        _starsList.Add(Star5);
        _starsList.Add(Star6);
    }

    /// <summary>
    /// Toggles only the active and locked groups; MaxLevelGroup is left as it is.
    /// </summary>
    public void SetLockedStatus(bool locked)
    {
        if (locked)
        {
            ActiveGroup.Active = false;
            LockedGroup.Active = true;
        }
        else
        {
            ActiveGroup.Active = true;
            LockedGroup.Active = false;
        }
    }

    public void SetMaxLevelStatus()
    {
        ActiveGroup.Active = false;
        MaxLevelGroup.Active = true;
    }

    public void SetStars(int number)
    {
        // Star1 is already active from Awake, so starting at index 1 makes the number of shown
        // stars equal number: SetStars(3) turns on Star2 and Star3.
        for (int i = 1; i < number; i++)
        {
            _starsList[i].Active = true;
        }
    }
}
