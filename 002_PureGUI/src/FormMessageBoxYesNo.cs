/*
 * Runs a yes/no dialog in one of three modes held in _windowType: a plain message, a message with
 * minerals, uranium and gold ore counters, or a message with a single cost widget. Each SetMessage
 * method stores the title, text and yes parameter, then calls SetToDefault to clear the previous
 * mode and restore the default size and text layout. It then applies its own settings and calls
 * UpdateWidgets. The two data modes then resize the window to fit their content and move the
 * message under the title. Width and Height pass straight through to SizeManager. The yes handler
 * receives YesCallbackParam; the no handler receives no argument.
 */
using UnityEngine;
using PureGUI;

public class FormMessageBoxYesNo : PureForm 
{
    public PureLORLEBEXLabelWidget MessageTextSprite;
    public PureLORLEBEXLabelWidget TitleTextSprite;
    public BorderedWindowSizeManager SizeManager;

    [HideInInspector]
    public string MessageText = string.Empty;
    [HideInInspector]
    public string MessageTitle = string.Empty;
    [HideInInspector]
    public object YesCallbackParam;
    
    public PureLORLEBEXLabelWidget yesButton;
    public PureLORLEBEXLabelWidget noButton;

    public PureWidget MineralsGroup;
    public PureWidget UraniumGroup;
    public PureWidget GoldOreGroup;
	/// <summary>
	/// X positions for the minerals and uranium groups when gold ore is hidden.
	/// </summary>
	public Vector2 TwoResourcesGroupsX;
	/// <summary>
	/// X positions for minerals, uranium and gold ore, in components 0, 1 and 2, when gold ore is
	/// shown.
	/// </summary>
	public Vector3 ThreeResourcesGroupsX;

    public PureSprite IconUranium;
    public PureSprite IconMinerals;
    public PureSprite IconGoldOre;

    public PureLORLEBEXLabelWidget ResourcesDataLabel;

    public SmoothTextCounter MineralsCounterText;
    public SmoothTextCounter UraniumCounterText;
    public SmoothTextCounter GoldOreCounterText;

    public CallbackObject YesCallback = null;
    public Callback       NoCallback  = null;


    /// <summary>
    /// Divides the icon width that serves as the gap between text and icon; a value of 0 is treated
    /// as 1.
    /// </summary>
    public float IconFarDistanceFromTextCoefficient = 0;
    private bool _showResourceIcon = false;
    private ResourceType _resourceIconType = ResourceType.none;
    public  Vector2 DefaultWindowSize;
    /// <summary>
    /// Y that SetToDefault restores after the data modes have moved the message.
    /// </summary>
    public  float MessageTextSpriteDefaultY;
    /// <summary>
    /// Gap counted three times in the data-mode window height and once below the title.
    /// </summary>
    public  int   ResizeModeMessageTopBottomOffset = 0;
    public  PureWidget ResourcesDataGroup;
    public  PureSprite TitleSprite;
    public  PureButton YesButton;
    public  IconValueCostCounter IconCostWidget;

    /// <summary>
    /// Base Y taken from IconUranium on the first icon placement and reused for all three icons.
    /// </summary>
    private float? _initMessageIconsY = null;

    public enum DataType
    {
        Message,
        MessageWithResourcesData,
        MessageWithIconCostValue
    }

    /// <summary>
    /// Changed only by SetToDefault and the two data-mode setters; UpdateWidgets reads it.
    /// </summary>
    private DataType _windowType = DataType.Message;
    public DataType WindowType
    {
        get
        {
            return this._windowType;
        }
    }

    public float Width
    {
        get
        {
            return this.SizeManager.Width;
        }
        set
        {
            this.SizeManager.Width = value;
        }
    }

    public float Height
    {
        get
        {
            return this.SizeManager.Height;
        }
        set
        {
            this.SizeManager.Height = value;
        }
    }

    /// <summary>
    /// Lays out the resource groups and sets the title. It pushes counter values only in the
    /// resources mode, hides all icons, then sets the message, which may show one icon again.
    /// </summary>
    public override void UpdateWidgets()
    {
        this.ControlResourcesGroupsXByGoldOreVisibility();

        this.TitleTextSprite.Text = this.MessageTitle;

        if (this.WindowType == DataType.MessageWithResourcesData)
        {
            this.MineralsCounterText.CounterValue   = Minerals;
            this.UraniumCounterText.CounterValue    = Uraniums;
            this.GoldOreCounterText.CounterValue    = GoldOre;
        }

        IconUranium.Active = false;
        IconMinerals.Active = false;
        IconGoldOre.Active = false;

        this.SetMessageTextAndControlIconVisibilityAndPosition();
    }
	/// <summary>
	/// Shows the gold ore group only when Feature.GoldOreGUI passes and _showGoldOreCounter is set,
	/// and switches the group X positions between the two-group and three-group layouts. Each group
	/// is moved and updated only when its X differs, so repeated refreshes do not redo transforms.
	/// </summary>
	private void ControlResourcesGroupsXByGoldOreVisibility()
	{
		bool goldOreGroupActive = Feature.GoldOreGUI() && _showGoldOreCounter;
		this.GoldOreGroup.Active = goldOreGroupActive;

		if(goldOreGroupActive)
		{

			if(MineralsGroup.Transform.X != ThreeResourcesGroupsX[0])
			{
				MineralsGroup.Transform.X = ThreeResourcesGroupsX[0];
				MineralsGroup.Transform.UpdateTransform();
			}
			if(UraniumGroup.Transform.X != ThreeResourcesGroupsX[1])
			{
				UraniumGroup.Transform.X = ThreeResourcesGroupsX[1];
				UraniumGroup.Transform.UpdateTransform();
			}
			if(GoldOreGroup.Transform.X != ThreeResourcesGroupsX[2])
			{
				GoldOreGroup.Transform.X = ThreeResourcesGroupsX[2];
				GoldOreGroup.Transform.UpdateTransform();
			}

		} else 
		{
			
			if(MineralsGroup.Transform.X != TwoResourcesGroupsX[0])
			{
				MineralsGroup.Transform.X = TwoResourcesGroupsX[0];
				MineralsGroup.Transform.UpdateTransform();
			}
			if(UraniumGroup.Transform.X != TwoResourcesGroupsX[1])
			{
				UraniumGroup.Transform.X = TwoResourcesGroupsX[1];
				UraniumGroup.Transform.UpdateTransform();
			}

		}
	}

    private void SetMessageTextAndControlIconVisibilityAndPosition()
    {
        if (!_showResourceIcon || !this.IconForResourceIsAvailable())
        {
            this.MessageTextSprite.TextWithColor = this.MessageText;
        }
        else
        {
            if (!_initMessageIconsY.HasValue)
            {
                _initMessageIconsY = IconUranium.Transform.Y;
            }
            LORLEBEX_Text mainText = this.MessageTextSprite.GetLORLEBEXText();
            // Empty text measures the height of one line; the full message is then set and
            // measured.
            this.MessageTextSprite.TextWithColor = string.Empty;
            Vector2 textDimension = mainText.GetTextDimension();
            float oneStrHeight = textDimension.y;
            this.MessageTextSprite.TextWithColor = MessageText;
            textDimension = mainText.GetTextDimension();

            this.SetupResourceIconToTextLeftUpEdge(textDimension, oneStrHeight);
        }
    }

    private void SetupResourceIconToTextLeftUpEdge(Vector2 textDimension, float oneStrHeight)
    {
        if (!_showResourceIcon || !this.IconForResourceIsAvailable())
            return;

        // Guards the division below.
        if (this.IconFarDistanceFromTextCoefficient == 0)
            IconFarDistanceFromTextCoefficient = 1;

        // The width of the icon for the current type sets the gap. Example: text 300 wide and an
        // icon 40 wide with coefficient 1 give X -(150 + 40) = -190.
        float iconPositionX = textDimension.x / 2 + 
                              (((_resourceIconType == ResourceType.minerals) ? IconMinerals.Transform.Width :
                                                                               ((_resourceIconType == ResourceType.gold_ore) ? IconGoldOre.Transform.Width : IconUranium.Transform.Width)) / IconFarDistanceFromTextCoefficient);
        float iconPositionY = textDimension.y;
        
        IconUranium.Active      = _resourceIconType == ResourceType.uranium;
        IconMinerals.Active     = _resourceIconType == ResourceType.minerals;
        IconGoldOre.Active      = _resourceIconType == ResourceType.gold_ore;
        
        IconMinerals.Transform.X = -iconPositionX;
        IconUranium.Transform.X = -iconPositionX;
        IconGoldOre.Transform.X = -iconPositionX;
        
        // All three icons share this position, and only the one matching the type is active. Y
        // moves from the middle of the text block to its first line.
        IconMinerals.Transform.Y = -iconPositionY / 2 + oneStrHeight / 2 + _initMessageIconsY.Value;
        IconUranium.Transform.Y = -iconPositionY / 2 + oneStrHeight / 2 + _initMessageIconsY.Value;
        IconGoldOre.Transform.Y = -iconPositionY / 2 + oneStrHeight / 2 + _initMessageIconsY.Value;
        
        IconMinerals.Transform.UpdateTransform();
        IconUranium.Transform.UpdateTransform();
        IconGoldOre.Transform.UpdateTransform();
    }

    /// <summary>
    /// Only minerals and uranium enable the icon; for any other type the message is shown without
    /// one.
    /// </summary>
    private bool IconForResourceIsAvailable()
    {
        if (_resourceIconType == ResourceType.minerals)
            return true;

        if (_resourceIconType == ResourceType.uranium)
            return true;

        return false;
    }

    /// <summary>
    /// SetToDefault runs before the icon settings are stored because it clears them.
    /// </summary>
    public void SetMessage(string title, string message, object yesCallbackParam, bool showResourceIcon = false, ResourceType resourceIconType = ResourceType.none)
    {
        this.MessageTitle = title;
        this.MessageText = message;
        this.YesCallbackParam = yesCallbackParam;

        this.SetToDefault();

        _showResourceIcon = showResourceIcon;
        _resourceIconType = resourceIconType;
        
        this.UpdateWidgets();
    }

	/// <summary>
	/// Fills the three counters and uses the data mode with top-centred text. _showGoldOreCounter
	/// must be set before UpdateWidgets, which reads it for the group layout. SetToDefault does not
	/// reset it, so it keeps the last value passed here.
	/// </summary>
	public void SetMessageWithMineralsUraniumResourcesData(string title, string message, object yesCallbackParam, string resourcesLabelText, int uraniums, int minerals, int goldOre, bool showGoldOreCounter = true, bool countersBuffFontStyles = false)
    {
        this.MessageTitle = title;
        this.MessageText = message;
        this.YesCallbackParam = yesCallbackParam;

        this.SetToDefault();

        _showResourceIcon   = false;
        _resourceIconType   = ResourceType.none;

        ResourcesDataGroup.Active   = true;
        ResourcesDataLabel.Text     = resourcesLabelText;

        this.Uraniums       = uraniums;
        this.Minerals       = minerals;
        this.GoldOre        = goldOre;
		this._showGoldOreCounter = showGoldOreCounter;

        this._windowType    = DataType.MessageWithResourcesData;
        this.MessageTextSprite.SetTextAlignment(TextAnchor.UpperCenter);

        this.ControlCountersBuffFontStyles(countersBuffFontStyles);

        // The message must be filled before GetTextHeight is read for the window height.
        this.UpdateWidgets();

        this.Width      = DefaultWindowSize.x;
        // Height stacks half the title, the message text, the resources group, three gaps, half
        // the yes button and the top-left border. Example: title 40, text 60, group 50, gap 10,
        // button 30 and border 12 give 20 + 60 + 50 + 30 + 15 + 12 = 187.
        this.Height     = TitleSprite.Transform.Height / 2 +
                          this.MessageTextSprite.GetTextHeight() +
                          this.ResourcesDataGroup.Transform.Height +
                          3 * ResizeModeMessageTopBottomOffset +
                          this.YesButton.Transform.Height / 2 +
                          this.SizeManager.WidnowBorderTopLeft.Transform.Height;

        // Places the message under the title: the negated world Y of the title, plus half the
        // title's height, plus one gap.
        this.MessageTextSprite.Transform.Y = -this.TitleSprite.transform.position.y + TitleSprite.Transform.Height / 2 + ResizeModeMessageTopBottomOffset;
        this.MessageTextSprite.Transform.UpdateTransform();
    }

    /// <summary>
    /// Applies one style, buff or normal, to all three counters.
    /// </summary>
    private void ControlCountersBuffFontStyles(bool countersBuffFontStyles)
    {
        exSpriteFontStyle style = countersBuffFontStyles ? this.BuffCounterStyle : this.NormalCounterStyle;
        this.UraniumCounterText.SetFontStyle(style);
        this.MineralsCounterText.SetFontStyle(style);
        this.GoldOreCounterText.SetFontStyle(style);
    }

	/// <summary>
	/// Works like the resources mode but with one cost widget, whose GetHeight takes the place of
	/// the group height in the window height.
	/// </summary>
	public void SetMessageWithIconCostValue<T>(string title, string message, object yesCallbackParam, T iconCostValue,
												exSpriteFontStyle iconCostValueFontStyle = null, bool iconCostValueInGrayScales = false)
    {
        this.MessageTitle = title;
        this.MessageText = message;
        this.YesCallbackParam = yesCallbackParam;

        this.SetToDefault();

        _showResourceIcon = false;
        _resourceIconType = ResourceType.none;

		this.SetupIconCostValueWidget(iconCostValue, iconCostValueFontStyle, iconCostValueInGrayScales);

        this._windowType = DataType.MessageWithIconCostValue;
        this.MessageTextSprite.SetTextAlignment(TextAnchor.UpperCenter);

        this.UpdateWidgets();

        this.Width = DefaultWindowSize.x;
        this.Height = TitleSprite.Transform.Height / 2 +
                      this.MessageTextSprite.GetTextHeight() +
                      this.IconCostWidget.GetHeight() +
                      3 * ResizeModeMessageTopBottomOffset +
                      this.YesButton.Transform.Height / 2 +
                      this.SizeManager.WidnowBorderTopLeft.Transform.Height;

        this.MessageTextSprite.Transform.Y = -this.TitleSprite.transform.position.y + TitleSprite.Transform.Height / 2 + ResizeModeMessageTopBottomOffset;
        this.MessageTextSprite.Transform.UpdateTransform();
    }

	/// <summary>
	/// Matches the exact runtime type, CostValueType or CrystalCost. iconCostValue must not be
	/// null, because GetType is called on it.
	/// </summary>
	private void SetupIconCostValueWidget<T>(T iconCostValue, exSpriteFontStyle iconCostValueFontStyle, bool iconCostValueInGrayScales)
    {
        if (iconCostValue.GetType() == typeof(CostValueType))
        {
			this.IconCostWidget.Setup(iconCostValue as CostValueType, iconCostValueFontStyle);
        }
        else if (iconCostValue.GetType() == typeof(CrystalCost))
        {
			this.IconCostWidget.Setup(iconCostValue as CrystalCost, iconCostValueFontStyle);
        }

		this.IconCostWidget.SetGrayscalesValueForStates(iconCostValueInGrayScales);
        this.IconCostWidget.Active = true;
    }

    /// <summary>
    /// Returns the dialog to plain-message mode: default button texts, no icon, cost widget cleared
    /// and hidden, resources group hidden, counters zeroed, default size, and a middle-centred
    /// message at its default Y. Every SetMessage method calls it first.
    /// </summary>
    public void SetToDefault()
    {
        this._windowType = DataType.Message;

        this.ControlCountersBuffFontStyles(this.NormalCounterStyle != null);

        this.yesButton.Text     = GlobalConstants.DialogStrings.Yes;
        this.noButton.Text      = GlobalConstants.DialogStrings.No;

        _showResourceIcon       = false;
        _resourceIconType       = ResourceType.none;

        ResourcesDataLabel.Text = string.Empty;
        this.IconCostWidget.Clear();
        this.IconCostWidget.Active      = false;
        ResourcesDataGroup.Active       = false;

        Uraniums                = 0;
        Minerals                = 0;
        GoldOre                 = 0;

        this.Width              = DefaultWindowSize.x;
        this.Height             = DefaultWindowSize.y;

        this.MessageTextSprite.SetTextAlignment(TextAnchor.MiddleCenter);
        this.MessageTextSprite.Transform.Y = this.MessageTextSpriteDefaultY;
        this.MessageTextSprite.Transform.UpdateTransform();
    }

    public exSpriteFontStyle NormalCounterStyle = null;
    public exSpriteFontStyle BuffCounterStyle = null;
	[HideInInspector]
	public bool _showGoldOreCounter = true;

    /// <summary>
    /// Overrides the default yes/no texts. Call it after a SetMessage method, since SetToDefault
    /// resets them.
    /// </summary>
    public void SetButtons(string yesButtonText, string noButtonText)
    {
        this.yesButton.Text = yesButtonText;
        this.noButton.Text  = noButtonText;
    }

    /// <summary>
    /// Values copied into the counters by UpdateWidgets in the resources mode; zeroed by
    /// SetToDefault.
    /// </summary>
    [HideInInspector]
    public int Uraniums = 0;
    [HideInInspector]
    public int Minerals = 0;
    [HideInInspector]
    public int GoldOre = 0;

    /// <summary>
    /// Calls YesCallback with YesCallbackParam when it is assigned.
    /// </summary>
    void ButtonYesClicked_PureMessage(object sender)
    {
        if (YesCallback != null)
        {
            YesCallback(YesCallbackParam);
        }
    }

    /// <summary>
    /// Calls NoCallback, which takes no argument, when it is assigned.
    /// </summary>
    void ButtonNoClicked_PureMessage(object sender)
    {
        if (NoCallback != null)
        {
            NoCallback();
        }
    }
}
