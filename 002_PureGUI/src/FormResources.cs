/*
 * Shows the player's minerals, uranium, gold ore and gems, with each limit and fill scale, all
 * read from the UserInfo singleton. Awake turns on digit formatting and wires the icon clicks.
 * Start runs UpdateWidgets once with smoothing off, then turns smoothing on for later updates.
 * UpdateWidgets shows or hides the gold ore row, moves the group beneath it, and starts or stops
 * the gems pulse. Icon clicks build a hint dictionary and pass it to any subscribed OnIcon…Clicked
 * delegate.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class FormResources : PureForm
{
    
    
    #region Callback
    
    /// <summary>
    /// Invoked by BuySpice_PureMessage; when it is null the message does nothing.
    /// </summary>
    public Callback OnBuySpiceCallback;
    
    #endregion

    
    
	#region Screen resources labels
	
	/// <summary>
	/// These labels are reset to GlobalConstants.GuiButtons.MaxText on every OnEnable.
	/// </summary>
	public PureLORLEBEXLabelWidget MineralsLabelMax;
	
	public PureLORLEBEXLabelWidget UraniumLabelMax;

    public PureLORLEBEXLabelWidget GoldOreLabelMax;
	
	/// <summary>
	/// Awake sets ToDigitNumber on these counters. UpdateWidgets writes values clamped to 0..limit,
	/// except for gems, which get the raw spice value.
	/// </summary>
	public SmoothTextCounter MineralsCounter;
	
	public SmoothTextCounter UraniumCounter;

    public SmoothTextCounter GoldOreCounter;
	
	public SmoothTextCounter GemsCounter;
	
	/// <summary>
	/// Filled with each resource limit, formatted by PureTextHelper.ToDigitNumber.
	/// </summary>
	public PureLORLEBEXLabelWidget CounterMineralsMax;
	
	public PureLORLEBEXLabelWidget CounterUraniumMax;

    public PureLORLEBEXLabelWidget CounterGoldOreMax;
	
	/// <summary>
	/// Each scale gets the raw amount together with the range 0..limit.
	/// </summary>
	public SmoothScale MineralsScale;
	
	public SmoothScale UraniumScale;

    public SmoothScale GoldOreScale;
	
	#endregion
	
	
	#region Screen sprites
	
	/// <summary>
	/// Active only while the app is in AppState.Builder.
	/// </summary>
	public PureWidget SpicePanel;
	
	public PureSprite IconMineralsSprite;
	
	public PureSprite IconUraniumSprite;

    public PureSprite IconGoldOreSprite;
	
	public PureSprite IconGemsSprite;

    /// <summary>
    /// Shown only when DeviceFeatures.SaleType is "fb". The Halloween sprite needs "halloween", so
    /// at most one of the two is visible.
    /// </summary>
    public PureSprite RedminsSaleSprite;

    public PureSprite RedminsSaleHalloweenSprite;

    /// <summary>
    /// Toggled by Feature.GoldOreGUI() on each UpdateWidgets.
    /// </summary>
    public PureWidget GoldOreGroup;
	
	#endregion
	
	
	#region Screen Popup Events

    /// <summary>
    /// Each receives a new dictionary with the keys "title", "message_code" and "buttonText". While
    /// a delegate is null, clicks on its icon are ignored.
    /// </summary>
    public OnClickedForPopup OnIconMineralsClicked;
    public OnClickedForPopup OnIconUraniumClicked;
    public OnClickedForPopup OnIconGoldOreClicked;
    public OnClickedForPopup OnIconGemsClicked;
	
	#endregion


    /// <summary>
    /// Moved between its first-seen Y and UnderGoldOreElementsGroupYWithoutGoldOre, depending on
    /// whether the gold ore row is shown.
    /// </summary>
    public PureWidget UnderGoldOreElementsGroup;
    /// <summary>
    /// Captured on the first ControlElementsYUnderGoldOre call and never reset, so it keeps
    /// whatever Y the group had at that moment.
    /// </summary>
    private float? _initialUnderGoldOreElementsGroupY = null;
    public float UnderGoldOreElementsGroupYWithoutGoldOre;
    
    
    #region Effects
    
    /// <summary>
    /// Started at most once per form instance, by ControlGemsIconSalePulseAndCounterValue.
    /// </summary>
    public SpritePulse GemsPulse;
    
    #endregion
    
    
    #region Events
    
    #region Engine
	
	/// <summary>
	/// Subscribes the four icon handlers and turns on digit formatting before Start performs the
	/// first UpdateWidgets.
	/// </summary>
	private void Awake()
	{
		this.MineralsCounter.ToDigitNumber		= true;
		this.UraniumCounter.ToDigitNumber		= true;
        this.GoldOreCounter.ToDigitNumber       = true;
		this.GemsCounter.ToDigitNumber			= true;

        this.IconMineralsSprite.Clicked += this.OnIconMineralsSpriteClicked;
		this.IconUraniumSprite.Clicked += this.OnIconUraniumSpriteClicked;
        this.IconGoldOreSprite.Clicked += this.IconGoldOreClicked;
        this.IconGemsSprite.Clicked += this.OnIconGemsSpriteClicked;
	}
	
	/// <summary>
	/// Smoothing is off while the first values are applied, so they show as set; smoothing is then
	/// turned back on for later updates.
	/// </summary>
	private void Start()
	{
		this.MineralsScale.EnableSmooth			= false;
		this.UraniumScale.enabled				= false;
		this.MineralsCounter.EnableSmooth		= false;
		this.UraniumCounter.EnableSmooth		= false;
        this.GoldOreCounter.EnableSmooth        = false;
		this.GemsCounter.EnableSmooth			= false;
		
		this.UpdateWidgets();
		
		this.MineralsScale.EnableSmooth			= true;
		this.UraniumScale.enabled				= true;
		this.MineralsCounter.EnableSmooth		= true;
		this.UraniumCounter.EnableSmooth		= true;
        this.GoldOreCounter.EnableSmooth        = true;
		this.GemsCounter.EnableSmooth			= true;	
	}
    
    /// <summary>
    /// The base call runs first, then the Max labels are refilled each time the form is enabled.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        
        this.MineralsLabelMax.Text = GlobalConstants.GuiButtons.MaxText;
        this.UraniumLabelMax.Text = GlobalConstants.GuiButtons.MaxText;
        this.GoldOreLabelMax.Text = GlobalConstants.GuiButtons.MaxText;
    }

    /// <summary>
    /// _firstGemsCountValue stays set after this stop, so a later
    /// ControlGemsIconSalePulseAndCounterValue call cannot start the pulse again.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        this.StopGemsIconPulse();        
    }

    /// <summary>
    /// Example: the group starts at Y 120 and UnderGoldOreElementsGroupYWithoutGoldOre is 80. With
    /// gold ore off, Y becomes 80; turning gold ore on later restores 120. UpdateTransform is
    /// called only when Y actually changes.
    /// </summary>
    private void ControlElementsYUnderGoldOre(bool goldOreAvailable)
    {
        if (_initialUnderGoldOreElementsGroupY == null)
        {
            _initialUnderGoldOreElementsGroupY = this.UnderGoldOreElementsGroup.Transform.Y;
        }
        var needY = goldOreAvailable ? _initialUnderGoldOreElementsGroupY.Value : this.UnderGoldOreElementsGroupYWithoutGoldOre;
        if (needY != this.UnderGoldOreElementsGroup.Transform.Y)
        {
            this.UnderGoldOreElementsGroup.Transform.Y = needY;
            this.UnderGoldOreElementsGroup.Transform.UpdateTransform();
        }
    }

    #endregion
	
	#region Dialog Overriden
    
    /// <summary>
    /// Must run after GoldOreGroup.Active is set so the group below moves in the same pass.
    /// Counters are clamped, so minerals 1200 with a limit of 1000 shows 1000, while the scale
    /// receives 1200 along with the range 0..1000.
    /// </summary>
    public override void UpdateWidgets()
    {
		SpicePanel.Active = (MonoSingleton<App>.get.AppState == AppState.Builder);
        var goldOreAvailable = Feature.GoldOreGUI();
        GoldOreGroup.Active = goldOreAvailable;

        if (DeviceFeatures.SaleType == "fb")
            RedminsSaleSprite.Active = true;
        else
            RedminsSaleSprite.Active = false;

        if (DeviceFeatures.SaleType == "halloween")
            RedminsSaleHalloweenSprite.Active = true;
        else
            RedminsSaleHalloweenSprite.Active = false;

        this.ControlElementsYUnderGoldOre(goldOreAvailable);
        
		MineralsCounter.CounterValue = Mathf.Clamp(MonoSingleton<UserInfo>.get.minerals, 0, MonoSingleton<UserInfo>.get.mineralsLimit);
		UraniumCounter.CounterValue = Mathf.Clamp(MonoSingleton<UserInfo>.get.uranium, 0, MonoSingleton<UserInfo>.get.uraniumLimit);
        GoldOreCounter.CounterValue = Mathf.Clamp(MonoSingleton<UserInfo>.get.gold_ore, 0, MonoSingleton<UserInfo>.get.goldOreLimit);
		
        ControlGemsIconSalePulseAndCounterValue();

		CounterMineralsMax.Text = PureTextHelper.ToDigitNumber(MonoSingleton<UserInfo>.get.mineralsLimit);
		CounterUraniumMax.Text = PureTextHelper.ToDigitNumber(MonoSingleton<UserInfo>.get.uraniumLimit);
        CounterGoldOreMax.Text = PureTextHelper.ToDigitNumber(MonoSingleton<UserInfo>.get.goldOreLimit);
		
		MineralsScale.SetValue(MonoSingleton<UserInfo>.get.minerals, 0, MonoSingleton<UserInfo>.get.mineralsLimit);
		UraniumScale.SetValue(MonoSingleton<UserInfo>.get.uranium, 0, MonoSingleton<UserInfo>.get.uraniumLimit);	
        GoldOreScale.SetValue(MonoSingleton<UserInfo>.get.gold_ore, 0, MonoSingleton<UserInfo>.get.goldOreLimit); 
    }

    #region Gems related
    
    /// <summary>
    /// The spice amount recorded when the pulse was started; null means the pulse has not been
    /// started yet.
    /// </summary>
    private int? _firstGemsCountValue = null;
    
    /// <summary>
    /// The pulse applies only once the tutorial is completed and SaleType is non-empty. The first
    /// qualifying call starts it and records spice, for example 50. A later call stops it once
    /// spice differs from 50, whether it rose or fell.
    /// </summary>
    public void ControlGemsIconSalePulseAndCounterValue()
    {
        this.GemsCounter.CounterValue = MonoSingleton<UserInfo>.get.spice;
        if (ClassSingleton<LibModel>.get.TutorialCompleted()
            && !string.IsNullOrEmpty(DeviceFeatures.SaleType))
        {
            if (_firstGemsCountValue == null)
            {
                this.GemsPulse.StartPulse();
                _firstGemsCountValue = MonoSingleton<UserInfo>.get.spice;
            }
            else if (this.GemsPulse.Pulsing && _firstGemsCountValue != MonoSingleton<UserInfo>.get.spice)
            { 
                this.StopGemsIconPulse();
            }
        }
    }
    
    public void StopGemsIconPulse()
    {
        this.GemsPulse.StopPulse();
    }
    #endregion
    
    /// <summary>
    /// Forwards to OnBuySpiceCallback if one is set.
    /// </summary>
    private void BuySpice_PureMessage(object sender)
    {
        if (this.OnBuySpiceCallback != null)
        {
            this.OnBuySpiceCallback();
        }
    }
	
    #region Screen popup events
    
    /// <summary>
    /// Each click handler builds a new dictionary only when a subscriber exists. They differ only
    /// in the title and hint code.
    /// </summary>
    private void OnIconMineralsSpriteClicked(object obj)
    {
        if (this.OnIconMineralsClicked != null)
        {
            var dataDictionary = new Dictionary<string, object> 
            {
                { "title", GlobalConstants.GuiButtons.MineralsText },
                { "message_code", GlobalConstants.GuiHintsButtons.HintMinerals },
                { "buttonText", GlobalConstants.DialogStrings.Ok }
            };
            this.OnIconMineralsClicked(dataDictionary);
        }
    }
    
    private void OnIconUraniumSpriteClicked(object obj)
    {
        if (this.OnIconUraniumClicked != null)
        {
            var dataDictionary = new Dictionary<string, object> 
            {
                { "title", GlobalConstants.GuiButtons.UraniumText },
                { "message_code", GlobalConstants.GuiHintsButtons.HintUranium },
                { "buttonText", GlobalConstants.DialogStrings.Ok }
            };
            this.OnIconUraniumClicked(dataDictionary);
        }
    }

    private void OnIconGemsSpriteClicked(object obj)
    {
        if (this.OnIconGemsClicked != null)
        {
            var dataDictionary = new Dictionary<string, object> 
            {
                { "title", GlobalConstants.GuiButtons.RedminsText },
                { "message_code", GlobalConstants.GuiHintsButtons.HintRedmin },
                { "buttonText", GlobalConstants.DialogStrings.Ok }
            };
            this.OnIconGemsClicked(dataDictionary);
        }
    }
    
    /// <summary>
    /// Subscribed in Awake to IconGoldOreSprite.Clicked.
    /// </summary>
    private void IconGoldOreClicked(object obj)
    {
        if (this.OnIconGoldOreClicked != null)
        {
            var dataDictionary = new Dictionary<string, object>
            {
                { "title", GlobalConstants.GuiButtons.GoldOreText },
                { "message_code", GlobalConstants.GuiHintsButtons.HintGoldOre },
                { "buttonText", GlobalConstants.DialogStrings.Ok }
            };
            this.OnIconGoldOreClicked(dataDictionary);
        }
    }
    
    #endregion
    
    #endregion
    #endregion
}
