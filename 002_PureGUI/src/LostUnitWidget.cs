/*
 * Scroll-list item that shows one DeployedUnits entry: the unit icon, the unit count, an optional
 * lost-units count, and either level stars or, for heroes, a level label. Refresh sets the hero
 * and perk flags and ShowLostUnits first, because the UnitCount and UnitsLost setters rebuild the
 * count text at once and read those values. Items are reused, so the stars are cleared and the
 * icon size is reset on every Refresh. The icon's authored size is recorded on first use, so a
 * non-hero can get it back after a hero item has enlarged the icon.
 */
using System;
using System.Linq;
using PureGUI;
using UnityEngine;

[Serializable]
[AddComponentMenu("PureGUI/Widgets/LostUnitWidget")]
public class LostUnitWidget : PureScrollItem
{
    public PureLORLEBEXLabelWidget                           CountTextLostUnitsGroup;
    public PureLORLEBEXLabelWidget                           CountText;
    public PureSprite                                   Icon;
    public PureSprite                                   SkullIcon;
    public PureLORLEBEXLabelWidget                           LevelText;
            
    /// <summary>
    /// Font sizes passed to the text helper each time it fits the count text on one line.
    /// </summary>
    public int                                          DefaultCountTextFontSizeLostUnitsGroup = 0;
    public int                                          DefaultCountTextFontSize = 0;

    public PureWidget                                   StarsGroup;
    public PureWidget                                   LostUnitsInfoGroup;

    /// <summary>
    /// Stays null until ControlIconSize first runs; then it holds the authored icon size, which
    /// non-hero items restore.
    /// </summary>
    private Vector2?                                    _iconDefaultSize = null;

    public Vector2                                      HeroIconSize = Vector2.zero;

    public PureSprite                                   Star1;
    public PureSprite                                   Star2;
    public PureSprite                                   Star3;
    public PureSprite                                   Star4;
    public PureSprite                                   Star5;
    public PureSprite                                   Star6;
    
    public bool                                         ShowLostUnits;
    /// <summary>
    /// X position of the lost counter: perks hide the skull icon, so they use the position without
    /// it.
    /// </summary>
    public float                                        LostUnitCounterXWithSkullIcon = 0;
    public float                                        LostUnitCounterXWithoutSkullIcon = 0;

    public string                                       LayerName = "PureGUI";
    public int                                          UnitClass;

    /// <summary>
    /// Only the count is serialized; unitsLost starts at 0 each time the object is loaded.
    /// </summary>
    [SerializeField]
    private int                                         unitCount = 0;
    private int                                         unitsLost = 0;

    /// <summary>
    /// Filled from Star1–Star6 on the first SetStars call so the stars can be handled in a loop.
    /// </summary>
    private PureSprite[]                                _starsArray = new PureSprite[6];
    private bool                                        _starsArrayInited = false;
    private bool                                        _isPerk = false;
    private bool										_isHero = false;

    public static string                                WidgetName = string.Empty;

    private void SetupIcon(int unitClass)
    {
        FormUtility.SetIcon(ref Icon, unitClass, LayerName, true);

        // Size is applied after the icon is set and depends on _isHero, which Refresh sets before
        // calling here.
        ControlIconSize();
    }

    private void ControlIconSize()
    {
        if(_iconDefaultSize == null)
        {
            _iconDefaultSize = new Vector2(Icon.Transform.Width, Icon.Transform.Height);
        }

		if(_isHero)
		{
			Icon.Transform.Width = HeroIconSize.x;
			Icon.Transform.Height = HeroIconSize.y;
		}
		else
		{
	        Icon.Transform.Width = _iconDefaultSize.Value.x;
	        Icon.Transform.Height = _iconDefaultSize.Value.y;
		}
        
        Icon.Transform.UpdateTransform();
    }

    /// <summary>
    /// Every assignment rebuilds the count text at once.
    /// </summary>
    public int UnitCount
    {
        get
        {
            return unitCount;
        }
        set
        {
            unitCount = value;
            RefreshUnitsText();
        }
    }

    /// <summary>
    /// Also rebuilds the text on every assignment; -1 is shown as "?".
    /// </summary>
    public int UnitsLost
    {
        get
        {
            return unitsLost;
        }
        set
        {
            unitsLost = value;
            RefreshUnitsText();
        }
    }

    private void RefreshUnitsText()
    {
        // When CountTextLostUnitsGroup is unassigned, no text is updated at all, including the
        // plain CountText branch.
        if(CountTextLostUnitsGroup != null)
        {
            if(ShowLostUnits)
            {
                // With 3 lost out of 10 and not a perk, the text becomes "#O3##/10": the lost
                // count in the label's markup, then the total.
                string strVal = unitsLost == -1 ? "?" : unitsLost.ToString();

                if(!_isPerk)
                {
                    CountTextLostUnitsGroup.TextWithColor = string.Format("#O{0}##/{1}", strVal, unitCount);
                    PureGUI.PureTextHelper.DecreaseFontSizeValueToFillOneLineTextInLorlebexWidgetWidth(CountTextLostUnitsGroup, DefaultCountTextFontSizeLostUnitsGroup);
                }
                else
                {
                    // Perks show only the lost count and skip the shrink-to-fit step.
                    CountTextLostUnitsGroup.TextWithColor = string.Format("#O{0}##", strVal);
                }
            }
            else
            {
                // Without lost units only the plain count is shown, and it is shrunk to fit only
                // for non-perks.
                CountText.Text = unitCount.ToString();

                if(!_isPerk)
                {
                    PureGUI.PureTextHelper.DecreaseFontSizeValueToFillOneLineTextInLorlebexWidgetWidth(CountText, DefaultCountTextFontSize); 
                }                
            }
        }
    }

    private void SetStars(DeployedUnits unit)
    {
        if(!_starsArrayInited)
        {
            _starsArray[0] = Star1;
            _starsArray[1] = Star2;
            _starsArray[2] = Star3;
            _starsArray[3] = Star4;
            _starsArray[4] = Star5;
            _starsArray[5] = Star6;

            _starsArrayInited = true;
        }

        // The widget is reused, so all six stars are turned off before the current level is shown.
        for (int i = 0; i < _starsArray.Length; ++i)
        {
            _starsArray[i].Active = false;
        }

        if(!unit.IsHero)
        {
            // One star per level, capped at six: level 8 shows 6, level 0 shows none. Heroes show
            // no stars, because their level is in LevelText.
            for(int i = 0, maxI = Math.Min(_starsArray.Length, unit.UnitLevel); i < maxI; ++i)
            {
                _starsArray[i].Active = true;
            }
        }
    }   

    public override void Refresh (IScrollItemData data)
    {
        // The cast yields null for any other data type, and the next line then throws.
        var unit = data as DeployedUnits;

        // Set before UnitCount and UnitsLost below, because RefreshUnitsText reads _isPerk when
        // those setters run.
        _isHero = unit.IsHero;
        _isPerk = GlobalConstants.PerksClassIds.IdsList.Contains(unit.UnitClass);

        SkullIcon.Active = !_isPerk;
        ShowLostUnits = unit.ShowLostUnits;
        // Temporary value; it is set again further down so that heroes also hide the group.
        LostUnitsInfoGroup.Active = ShowLostUnits;

        LayerName = unit.LayerName;

        UnitClass = unit.UnitClass;
        // Each setter rebuilds the text, so the text is final only after UnitsLost is set as well.
        UnitCount = unit.UnitsCount;
        UnitsLost = unit.UnitsLost;

        SetStars(unit);

        SetupIcon(UnitClass);

        LevelText.Active = unit.IsHero;
        LevelText.Text = unit.UnitLevel.ToString();

        LostUnitsInfoGroup.Active = ShowLostUnits && !unit.IsHero;

        // Moves the lost counter left when the skull icon is hidden for perks.
        CountTextLostUnitsGroup.Transform.X = _isPerk ? LostUnitCounterXWithoutSkullIcon : LostUnitCounterXWithSkullIcon;
        CountTextLostUnitsGroup.Transform.UpdateTransform();
    }
}
