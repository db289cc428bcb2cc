/*
 * Shows the battle loot panel: the amounts still available, the amounts earned, damage, fame,
 * stars and crystal chance. A caller sets the hidden public fields, then calls UpdateWidgets,
 * which copies them into counters. It also hides gold ore, fame and defeat elements outside PVP or
 * when gold ore is off, and picks buff or normal font styles. OnEnable must come first, because it
 * fetches the ResourcesLootAnimation on the same GameObject that UpdateWidgets later flags. A
 * separate routine widens LootReasonLabelText until its text fits between two marker widgets.
 */
using PureGUI;
using UnityEngine;

public class FormResourcesInBattle : PureForm
{
    /// <summary>
    /// The amounts still available to loot; UpdateWidgets shows them in MineralsText, UraniumText
    /// and GoldOreText.
    /// </summary>
    [HideInInspector]
    public int    MineralsLeft;
    [HideInInspector]
    public int    UraniumLeft;
    [HideInInspector]
    public int    GoldOreLeft;
    /// <summary>
    /// The amounts earned, shown in the Earned counters.
    /// </summary>
    [HideInInspector]
    public int    MineralsEarned;
    [HideInInspector]
    public int    UraniumEarned;
    [HideInInspector]
    public int    GoldOreEarned;
    /// <summary>
    /// Passed to StarsAnimator. A value of 0 grays the earned icons and shows the loot reason
    /// label.
    /// </summary>
    [HideInInspector]
    public int    Stars;
    [HideInInspector]
    public int    DamageDone;
    [HideInInspector]
    public int    Fame;
    [HideInInspector]
    public int    FameLoss;
    /// <summary>
    /// Defaults to true. When false, the fame groups, defeat text and gold ore groups are hidden
    /// and the crystal buff style is not used.
    /// </summary>
    [HideInInspector]
    public bool   PVP = true;
    [HideInInspector]
	public CrystalType Crystal = CrystalType.none;
    
    public PureWidget GoldOreAvailableGroup;
    public PureWidget GoldOreGainedLootGroup;
    
    public SmoothTextCounter  MineralsText;
    public SmoothTextCounter  UraniumText;
    public SmoothTextCounter  GoldOreText;
    public SmoothTextCounter  DamageText;
    public SmoothTextCounter  FameText;
    public SmoothTextCounter  FameLossText;
   
    public SmoothTextCounter MineralsEarnedText;
    public SmoothTextCounter UraniumEarnedText;
    public SmoothTextCounter GoldOreEarnedText;
    
    public PureSprite MineralsEarnedIcon;
    public PureSprite UraniumEarnedIcon;
    public PureSprite GoldOreEarnedIcon;
    
    public PureWidget FameLossGroup;
    public PureWidget FameMaxGroup;
    public PureWidget DamageGroup;
    
    /// <summary>
    /// Works like the single group in FormResources, but the left and right sides each cache their
    /// own first-seen Y.
    /// </summary>
    public PureWidget UnderGoldOreLeftElementsGroup;
    private float? _initialUnderGoldOreLeftElementsGroupY = null;
    public float UnderGoldOreLeftElementsGroupYWithoutGoldOre;
    public PureWidget UnderGoldOreRightElementsGroup;
    private float? _initialUnderGoldOreRightElementsGroupY = null;
    public float UnderGoldOreRightElementsGroupYWithoutGoldOre;
    
    public PureWidget DefeatFameGroup;
    public PureWidget ChanceToGetGroup;
    public PureLORLEBEXLabelWidget ChanceToGetLabelText;
    public float DefeatFameGroupYIfCrystalsExist;
    public PureWidget DamageAndLootGroup;
    
    public PureSprite FameBack;

    public PureLORLEBEXLabelWidget AvailableLootText;
    public PureLORLEBEXLabelWidget LootText;
    public PureLORLEBEXLabelWidget DefeatText;
    public PureLORLEBEXLabelWidget LootReasonLabelText;
    
    public StarsAnimator    StarsAnimator;
    
    /// <summary>
    /// When true, the minerals, uranium and gold ore counters use BuffCounterStyle.
    /// </summary>
    [HideInInspector]
    public bool HasLootBuff;
    /// <summary>
    /// Affects the chance label's style only when PVP is true.
    /// </summary>
    [HideInInspector]
    public bool HasCrystalBuff;
    /// <summary>
    /// Clamped to 0..100 for display, so 150 shows as 100. A value above 0 shows the chance group
    /// even outside PVP.
    /// </summary>
    [HideInInspector]
    public int CrystalChance;
    
    
    public exSpriteFontStyle NormalCounterStyle;
    public exSpriteFontStyle BuffCounterStyle;
    
    #region Events
    
    #region Engine
    
    /// <summary>
    /// GetComponent returns null if ResourcesLootAnimation is missing from this GameObject, and the
    /// next line would then throw. The flag is reset to false on each enable.
    /// </summary>
    protected override void OnEnable ()
    {
        base.OnEnable();	
        this.m_resourcesLootAnimation = this.gameObject.GetComponent<ResourcesLootAnimation>();
        this.m_resourcesLootAnimation.LootAnimationIsStarts = false;
		// The counter value fills {0}, so a DamageDone of 75 reads "75% " followed by the damage
		// text.
		DamageText.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;

        AvailableLootText.Text = GlobalConstants.FormResourcesInBattleConstants.AvailableLootText;
        DefeatText.Text = GlobalConstants.FormResourcesInBattleConstants.DefeatText;
        LootReasonLabelText.Text = GlobalConstants.FormResourcesInBattleConstants.LootReasonLabelText;
        this.LootText.Text = GlobalConstants.FormPlayingReplayConstants.LootGainedText;
    }

    /// <summary>
    /// Clears the animation flag so a hidden form does not keep it set.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        this.m_resourcesLootAnimation.LootAnimationIsStarts = false;
    }

    #endregion
    
    #region Dialog Overriden
    
    /// <summary>
    /// Example: PVP false with CrystalChance 30 shows the chance group in the normal style; PVP
    /// false with CrystalChance 0 hides it.
    /// </summary>
    public override void UpdateWidgets()
    {
        var goldOreAvailable = Feature.GoldOreGUI() && this.PVP;
        this.GoldOreGainedLootGroup.Active = goldOreAvailable;
        this.GoldOreAvailableGroup.Active = goldOreAvailable;
        this.ControlElementsYUnderGoldOre(goldOreAvailable);
        
        ChanceToGetGroup.Active = PVP || CrystalChance > 0;
        
        exSpriteFontStyle exSpriteFontStyle = PVP ? (HasCrystalBuff ? BuffCounterStyle : NormalCounterStyle) : NormalCounterStyle;
        ChanceToGetLabelText.FontStyle = exSpriteFontStyle;
        
        exSpriteFontStyle = HasLootBuff ? BuffCounterStyle : NormalCounterStyle;
        MineralsText.SetFontStyle( exSpriteFontStyle );
        UraniumText.SetFontStyle( exSpriteFontStyle );
        GoldOreText.SetFontStyle( exSpriteFontStyle );
        MineralsText.CounterValue  = MineralsLeft;
        UraniumText.CounterValue   = UraniumLeft;
        GoldOreText.CounterValue   = GoldOreLeft;
        DamageText.CounterValue    = DamageDone;		
        MineralsEarnedText.CounterValue	= MineralsEarned;
        UraniumEarnedText.CounterValue	= UraniumEarned;
        GoldOreEarnedText.CounterValue	= GoldOreEarned;
        
		// Uses the formatted text when ChanceToGetText is non-empty; otherwise it falls back to
		// ChanceToGetTextOld, which gets no chance number.
		if (!string.IsNullOrEmpty(GlobalConstants.FormResourcesInBattleConstants.ChanceToGetText))
			ChanceToGetLabelText.Text = string.Format(GlobalConstants.FormResourcesInBattleConstants.ChanceToGetText, Mathf.Clamp(CrystalChance, 0, 100).ToString());
		else
			ChanceToGetLabelText.Text = GlobalConstants.FormResourcesInBattleConstants.ChanceToGetTextOld;
        
        StarsAnimator.UpdateStars(Stars);   

        FameLossGroup.Active = PVP;
        FameMaxGroup.Active = PVP;
        DefeatText.Active = PVP;
        FameText.CounterValue = Fame;
        FameLossText.CounterValue = FameLoss;
        
        // Zero stars is treated as a loss of the loot: the earned icons turn gray and the reason
        // label appears.
        bool hideLooseElements = (Stars == 0);

        // The flag is only ever set here, once there is at least one star, and only OnEnable or
        // OnDisable clear it.
        if (!this.m_resourcesLootAnimation.LootAnimationIsStarts && !hideLooseElements)
        {
            this.m_resourcesLootAnimation.LootAnimationIsStarts = true;
        }
        
        MineralsEarnedIcon.SetGrayscalesValueForStates(hideLooseElements);
        UraniumEarnedIcon.SetGrayscalesValueForStates(hideLooseElements);
        GoldOreEarnedIcon.SetGrayscalesValueForStates(hideLooseElements);
        this.LootReasonLabelText.Active = hideLooseElements;
    }

    /// <summary>
    /// Lets a caller switch smoothing on or off for all nine counters together, for example to show
    /// final values at once.
    /// </summary>
    public void SetEnableSmoothForCounters(bool value)
    {
        this.MineralsText.EnableSmooth  = value;
        this.UraniumText.EnableSmooth   = value;
        this.GoldOreText.EnableSmooth   = value;
        this.DamageText.EnableSmooth    = value;
        this.MineralsEarnedText.EnableSmooth    = value;
        this.UraniumEarnedText.EnableSmooth     = value;
        this.GoldOreEarnedText.EnableSmooth     = value;
        this.FameText.EnableSmooth      = value;
        this.FameLossText.EnableSmooth  = value;
    }

    /// <summary>
    /// Each side caches its starting Y on the first call, then moves between that Y and its
    /// WithoutGoldOre Y. UpdateTransform runs only for a side whose Y changed.
    /// </summary>
    private void ControlElementsYUnderGoldOre(bool goldOreAvailable)
    {
        if (_initialUnderGoldOreLeftElementsGroupY == null)
        {
            _initialUnderGoldOreLeftElementsGroupY = this.UnderGoldOreLeftElementsGroup.Transform.Y;
        }
        if (_initialUnderGoldOreRightElementsGroupY == null)
        {
            _initialUnderGoldOreRightElementsGroupY = this.UnderGoldOreRightElementsGroup.Transform.Y;
        }
        
        var needLeftY = goldOreAvailable ? _initialUnderGoldOreLeftElementsGroupY.Value : this.UnderGoldOreLeftElementsGroupYWithoutGoldOre;
        var needRightY = goldOreAvailable ? _initialUnderGoldOreRightElementsGroupY.Value : this.UnderGoldOreRightElementsGroupYWithoutGoldOre;

        if (this.UnderGoldOreLeftElementsGroup.Transform.Y != needLeftY)
        {
            this.UnderGoldOreLeftElementsGroup.Transform.Y = needLeftY;
            this.UnderGoldOreLeftElementsGroup.Transform.UpdateTransform();
        }
        if (this.UnderGoldOreRightElementsGroup.Transform.Y != needRightY)
        {
            this.UnderGoldOreRightElementsGroup.Transform.Y = needRightY;
            this.UnderGoldOreRightElementsGroup.Transform.UpdateTransform();
        }
    }
    
    #endregion
    
    #region ReasonText height
    
    private void LateUpdate()
    {
    }
    
    /// <summary>
    /// Skips the work unless this is the first call or the screen size or either marker's Y has
    /// changed since the values were last stored.
    /// </summary>
    private void DynamicControlLootReasonLabelTextHeight()
    {
        if (this._initedLootReasonTextHeight 
            && this._lastScreenWidth == UnityEngine.Screen.width && this._lastScreenHeight == UnityEngine.Screen.height
            && this._lastTopMarkerPosition == this.TopBoundRightReasonTextMarker.transform.position.y
            && this._lastBottomMarkerPosition == this.BottomBoundRightReasonTextMarker.transform.position.y)
        {
            return;
        }
        this._initedLootReasonTextHeight = true;
        this._lastScreenWidth = UnityEngine.Screen.width;
        this._lastScreenHeight = UnityEngine.Screen.height;
        this._lastTopMarkerPosition      = this.TopBoundRightReasonTextMarker.transform.position.y;
        this._lastBottomMarkerPosition   = this.BottomBoundRightReasonTextMarker.transform.position.y;
        
        //подстраивает текст под квадрат
        this.SetupLootReasonLabelTextHeightAndPosition();
    }

    /// <summary>
    /// The label is first restored to its default rect. needHeight is the marker gap, so top 5 and
    /// bottom 2 give 3. The label then widens by ReasonLabelWidthIncreaseStep per loop and moves
    /// left by half a step, keeping its center; a step of 40 moves X by 20. The loop needs a
    /// positive step and text that loses height as the label widens.
    /// </summary>
    private void SetupLootReasonLabelTextHeightAndPosition()
    {
        this.SetupInitialPositionAndSizeToLootReasonLabelTextSprite();
        
        var needHeight = this._lastTopMarkerPosition - this._lastBottomMarkerPosition;
        float currentHeight = this.LootReasonLabelText.GetTextHeight();
        if (currentHeight <= needHeight)
        {
            this.LootReasonLabelText.Transform.UpdateTransform();
            return;
        }
        do
        {
            this.LootReasonLabelText.Transform.Width += this.ReasonLabelWidthIncreaseStep;
            this.LootReasonLabelText.Transform.X -= this.ReasonLabelWidthIncreaseStep/2f;
            currentHeight = this.LootReasonLabelText.GetTextHeight();
        }while (currentHeight > needHeight);
        this.LootReasonLabelText.Transform.UpdateTransform();
    }
    
    /// <summary>
    /// Stores the first-seen X, Y, Width and Height in a Vector4 so each fitting pass starts from
    /// the original rect instead of an already widened one.
    /// </summary>
    private void SetupInitialPositionAndSizeToLootReasonLabelTextSprite()
    {
        if (this._defaultReasonLabelTextSpritePositionAndSize == null)
        {
            this._defaultReasonLabelTextSpritePositionAndSize = new Vector4(this.LootReasonLabelText.Transform.X, this.LootReasonLabelText.Transform.Y, this.LootReasonLabelText.Transform.Width, this.LootReasonLabelText.Transform.Height);
        }
        this.LootReasonLabelText.Transform.X        = this._defaultReasonLabelTextSpritePositionAndSize.Value.x;
        this.LootReasonLabelText.Transform.Y        = this._defaultReasonLabelTextSpritePositionAndSize.Value.y;
        this.LootReasonLabelText.Transform.Width    = this._defaultReasonLabelTextSpritePositionAndSize.Value.z;
        this.LootReasonLabelText.Transform.Height   = this._defaultReasonLabelTextSpritePositionAndSize.Value.w;
    }
    #endregion
    
    #region Test Animation
    /// <summary>
    /// Taken from this GameObject in OnEnable; its LootAnimationIsStarts flag is driven by
    /// OnEnable, OnDisable and UpdateWidgets.
    /// </summary>
    private ResourcesLootAnimation m_resourcesLootAnimation;
    #endregion
    #region ReasonText height
    
    /// <summary>
    /// Бесполезная пометка, которая используется только для определения верхней границы текста LootReasonText
    /// </summary>
    public PureWidget TopBoundRightReasonTextMarker;
    
    /// <summary>
    /// Бесполезная пометка, которая используется только для определения нижней границы текста LootReasonText
    /// </summary>
    public PureWidget BottomBoundRightReasonTextMarker;
    
    /// <summary>
    /// Values from the last fitting pass, compared by DynamicControlLootReasonLabelTextHeight to
    /// decide whether to fit again.
    /// </summary>
    private bool _initedLootReasonTextHeight;
    private int _lastScreenWidth;
    private int _lastScreenHeight;
    private float _lastTopMarkerPosition;
    private float _lastBottomMarkerPosition;
    private Vector4? _defaultReasonLabelTextSpritePositionAndSize = null;
    /// <summary>
    /// Width added per loop step in SetupLootReasonLabelTextHeightAndPosition.
    /// </summary>
    public int ReasonLabelWidthIncreaseStep;
    #endregion
    #endregion
}
