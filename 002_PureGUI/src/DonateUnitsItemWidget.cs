/*
 * Shows one unit type in a donation list. Refresh reads a UnitDetails and uses SpaceLeft and
 * CanDonate, which are set from outside, to decide whether to offer the order button or show the
 * locked group. A per-widget count of donated units is bumped and cleared by callers and appears
 * on the next Refresh.
 */
using UnityEngine;
using PureGUI;

public class DonateUnitsItemWidget : PureScrollItem
{
    public PureGUI.PureSprite[]             Stars;

    public PureGUI.PureSprite               Icon;

    public PureGUI.PureLORLEBEXLabelWidget       UnitsLeftSprite;

    public PureGUI.PureWidget               LockedGroup;
    public PureGUI.PureWidget               ActiveGroup;

    public PureWidget                       UnitsCountGroup;
    public PureLORLEBEXLabelWidget               UnitsCountSprite;

    public PureGUI.PureAutoButton           OrderButton;
    public PureGUI.PureButton               InfoButton;

    public int                              ClassId;

    public int                              SpaceLeft;
    public bool                             CanDonate;

    public bool                             Locked
    {
        get { return _locked; } 
        set 
        { 
            _locked                 = value; 
            LockedGroup.Active      = _locked;
            OrderButton.Active      = !_locked;
        }
    }

    /// <summary>
    /// Only switches stars on, never off, and does nothing for counts below 1 or above the array
    /// length.
    /// </summary>
    public void                             EnableStars( int starsToEnable )
    {
        if( 0 < starsToEnable && starsToEnable <= Stars.Length )
        {
            for( int i = 0; i < starsToEnable; i++ )
                Stars[ i ].Active = true;
        }
    }

    public override void Refresh( PureGUI.IScrollItemData data )
    {
        ScrollItemData = data;

        UnitDetails item = data as UnitDetails;

        // Data of other types is ignored, although ScrollItemData has already been stored.
        if( item == null ) return;

        int leftCount = item.CurrentCountWithDonateQueue();

        // Example: with 3 units left but a housing space of 5 against SpaceLeft 4, the item is
        // locked. It is also locked when no units are left or CanDonate is false.
        Locked = leftCount == 0 || item.HousingSpace > SpaceLeft || !CanDonate;
        
        UnitsLeftSprite.Text    = string.Format( "{0} " + GlobalConstants.FormDonateUnitsConstants.LeftText, leftCount );

        EnableStars( item.Level );
        
        UnitsCountGroup.Active  = ( _donatedUnitsCount > 0 );
        UnitsCountSprite.Text   = ( _donatedUnitsCount.ToString() );
    }

    /// <summary>
    /// Overwrites the remaining-count text until the next Refresh writes it again.
    /// </summary>
    public void                             ShowSendingMessage()
    {
        UnitsLeftSprite.Text = GlobalConstants.FormDonateUnitsConstants.SendingText;
    }

    public void                             IncrementDonatedUnitsCount()
    {
        _donatedUnitsCount++;
    }

    public void                             ClearDonatedUnitsCounter()
    {
        _donatedUnitsCount = 0;
    }

    private bool _locked                        = false;
    private int  _donatedUnitsCount             = 0;
}
