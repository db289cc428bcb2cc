/*
 * Shows one unit tile in a list of deployed or lost units, with an icon, level stars and a count.
 * The count is plain, a lost count, or "lost/total" beside a skull. Refresh sets the hero, perk
 * and show-lost flags first, because the UnitCount and UnitsLost setters and the icon sizing read
 * them. Heroes get a level number instead of stars or counts, and a fixed icon size. GrayScale
 * tints every child image and text except the skull icon.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UILostUnitWidget : UIScrollItem {
	public GameObject IconContainer;
	public Image Icon;
	public Image SkullIcon;
    public FxText LevelText;
	public FxText CountTextSkull;
	public FxText CountText;
	public GameObject StarsGroup;
    public GameObject SkullCounterGroup;
    public GameObject[] Stars;
	private Vector2? _iconDefaultSize;
	public Vector2 HeroIconSize;

	public FxFontStyle NormalCounterStyle;
	public FxFontStyle SmallCounterStyle;
    /// <summary>
    /// Combined digit count of lost and total at which the smaller counter style is used.
    /// </summary>
    public int SmallFontStyleSymbolsCount;

    [HideInInspector]
	public int UnitClass;

	private bool _showLostUnits;
    private bool _isPerk;
    private bool _isHero;

	private int _unitCount;
    private int _unitsLost;
    private bool _grayScale;

    private void SetupIcon(int unitClass)
    {
        if (FormUtility.SetImageFromAtlas(Icon, unitClass.ToString()))
        {
            IconContainer.SetActive(true);
			ControlIconSize();
        }
        else
        {
            IconContainer.SetActive(false);
        }
    }


    public int UnitCount
    {
        get
        {
            return _unitCount;
        }
        set
        {
            _unitCount = value;
            RefreshUnitsText();
        }
    }

    public int UnitsLost
    {
        get
        {
            return _unitsLost;
        }
        set
        {
            _unitsLost = value;
            RefreshUnitsText();
        }
    }

    private void RefreshUnitsText()
    {
		// The skull form is used only when lost units are shown and the unit is not a perk; heroes
		// hide both texts.
		bool showSkullGroup = _showLostUnits && !_isPerk;
		CountTextSkull.gameObject.SetActive(showSkullGroup && !_isHero);
		CountText.gameObject.SetActive(!showSkullGroup && !_isHero);
		if ( _isHero )
		{
			return;
		}
        // -1 means the lost count is unknown and is shown as "?".
        string lostText = _unitsLost != -1 ? _unitsLost.ToString() : "?";
        if (showSkullGroup)
	    {
		    ControlFontStyle(_unitsLost, _unitCount);
			// For 3 lost of 10 this gives "#O3##/10".
			CountTextSkull.text = string.Format("#O{0}##/{1}", lostText, _unitCount);
		}
		else
		{
			// Outside the skull form, shows the lost count alone when lost units are shown,
			// otherwise the plain count.
			CountText.text = _showLostUnits ? string.Format("#O{0}##", lostText) : _unitCount.ToString();
		}
    }

	private void ControlFontStyle(int unitsLost, int unitCount)
	{
		CountText.FxFontStyle = NormalCounterStyle;
		// Counts the characters of both numbers: 12 and 100 give 5, so the small style applies
		// when SmallFontStyleSymbolsCount is 5 or less.
		if ( unitsLost.ToString().Length + unitCount.ToString().Length >= SmallFontStyleSymbolsCount )
		{
			CountText.FxFontStyle = SmallCounterStyle;
		}
		CountText.alignment = TextAnchor.MiddleLeft;
	}

	private void SetStars(DeployedUnits unit)
    {
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].SetActive(false);
        }

	    if ( !unit.IsHero )
	    {
			// Stars shown equal the level, capped at the array length; heroes show none.
			for (int i = 0, n = Math.Min(Stars.Length, unit.UnitLevel); i < n; i++)
			{
				Stars[i].SetActive(true);
			}
		}
    }

	protected override void Refresh(IScrollItemData data)
	{
	    base.Refresh(data);
        var unit = data as DeployedUnits;

		_isHero = unit.IsHero;
		_isPerk = GlobalConstants.PerksClassIds.IdsList.Contains(unit.UnitClass);
		_showLostUnits = unit.ShowLostUnits;

        SkullCounterGroup.gameObject.SetActive(_showLostUnits && !_isPerk && !unit.IsHero);
        UnitClass = unit.UnitClass;
        // Each setter rebuilds the text, so it is built twice per refresh and the second pass has
        // both values.
        UnitCount = unit.UnitsCount;
        UnitsLost = unit.UnitsLost;
        SetStars(unit);
		SetupIcon(UnitClass);
		LevelText.gameObject.SetActive(unit.IsHero);
		LevelText.text = unit.UnitLevel.ToString();
    }

    public bool GrayScale
    {
        get
        {
            return _grayScale;
        }
        set
        {
            _grayScale = value;
            SetGray(value);
        }
    }

    private void SetGray(bool value)
    {
        // Collected on every change, so children added later are covered by the next toggle.
        var images = gameObject.GetComponentsInChildren<Image>();
        foreach (var image in images)
        {
	        if ( image == SkullIcon )
	        {
		        continue;
	        }
            image.SetGrayScale(value);
        }

        var texts = gameObject.GetComponentsInChildren<FxText>();
        foreach (var text in texts)
        {
            text.SetGrayScale(value);
        }
    }

	private void ControlIconSize()
	{
		var iconTransform = IconContainer.GetComponent<RectTransform>();
		// Measured once before any hero size overwrites it, so later non-hero rows restore the
		// original size.
		if ( _iconDefaultSize == null )
		{
			_iconDefaultSize = new Vector2( iconTransform.rect.width, iconTransform.rect.height );
		}
		// Hero icons stretch to HeroIconSize; other icons keep their aspect ratio.
		Icon.preserveAspect = !_isHero;
		IconContainer.GetComponent<RectTransform>().sizeDelta = !_isHero ? _iconDefaultSize.Value : HeroIconSize;
	}

	public void EnableBack()
	{
	}
}
