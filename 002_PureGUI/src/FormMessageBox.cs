/*
 * Fills a single-button message dialog. SetupForm or SetupFormForCrystalCost record the texts, the
 * callback parameter and the icon choice. Setup then switches the apply button between plain text
 * and a cost counter, and calls UpdateWidgets to push the texts into the labels. When a minerals
 * or uranium icon is wanted, the message is measured twice, once empty for the height of one line
 * and once filled, and the matching icon is placed left of the text block at its first line. OK
 * and close are forwarded to OnOk and OnClose with CallbackParam.
 */
using UnityEngine;
using PureGUI;


public class FormMessageBox : PureForm
{
    [HideInInspector]
    public string Title = string.Empty;
    [HideInInspector]
    public string Message = string.Empty;
    [HideInInspector]
    public string ButtonText = string.Empty;

    [HideInInspector]
    public bool Error = false;

    /// <summary>
    /// Passed unchanged to OnOk and OnClose.
    /// </summary>
    [HideInInspector]
    public object CallbackParam = null;

    public PureLORLEBEXLabelWidget TitleSprite;
    public PureLORLEBEXLabelWidget MessageSprite;
    public PureLORLEBEXLabelWidget ButtonTextSprite;

    public PureWidget applyButton;
    public PureWidget closeButton;

    public PureSprite IconUranium;
    public PureSprite IconMinerals;

    public IconValueCostCounter ApplyButtonCostCounter;

    public CallbackObject OnOk = null;
    public CallbackObject OnClose = null;

    /// <summary>
    /// Divides the icon width that serves as the gap between text and icon; a value of 0 is
    /// replaced by 1 when the icon is placed.
    /// </summary>
    public float IconFarDistanceFromTextCoefficient = 0;
    private bool _showResourceTypeIcon = false;
    private ResourceType _resourceIconType = ResourceType.none;
    /// <summary>
    /// Y of IconUranium, captured on the first icon placement and used as the base for both icons
    /// afterwards, so repeated placements do not add up offsets.
    /// </summary>
    private float? _initMessageIconsY = null;

    public exSpriteFontStyle TextCostCounterDefaultStyle;
    public exSpriteFontStyle TextCostCounterUnavailableStyle;

    /// <summary>
    /// Both icons are hidden first; the message step turns one back on only when an icon is wanted
    /// and its type is minerals or uranium.
    /// </summary>
    public override void UpdateWidgets()
    {
        TitleSprite.Text = Title;
        ButtonTextSprite.Text = ButtonText;
        IconUranium.Active = false;
        IconMinerals.Active = false;

        this.SetMessageTextAndControlIconVisibilityAndPosition();
    }

    private void SetMessageTextAndControlIconVisibilityAndPosition()
    {
        if (!_showResourceTypeIcon || !this.IconForResourceTypeIsAvailable())
        {
            this.MessageSprite.TextWithColor = Message;
        }
        else
        {
            if (!_initMessageIconsY.HasValue)
            {
                _initMessageIconsY = IconUranium.Transform.Y;
            }
            LORLEBEX_Text mainText = this.MessageSprite.GetLORLEBEXText();
            // Setting empty text and measuring it gives the height of one line; the real message
            // is then set and measured for the full block size.
            this.MessageSprite.TextWithColor = string.Empty;
            Vector2 textDimension = mainText.GetTextDimension();
            float oneStrHeight = textDimension.y;
            this.MessageSprite.TextWithColor = Message;
            textDimension = mainText.GetTextDimension();

            this.SetupResourceIconToTextLeftUpEdge(textDimension, oneStrHeight);
        }
    }

    private void SetupResourceIconToTextLeftUpEdge(Vector2 textDimension, float oneStrHeight)
    {
        if (!_showResourceTypeIcon || !this.IconForResourceTypeIsAvailable())
            return;

        // Guards the division below.
        if (IconFarDistanceFromTextCoefficient == 0)
            IconFarDistanceFromTextCoefficient = 1;

        // Example: text 300 wide, icon 40 wide and coefficient 2 give 150 + 20 = 170, so both
        // icons get X -170.
        float iconPositionX = textDimension.x / 2 +
                              (((_resourceIconType == ResourceType.minerals) ? IconMinerals.Transform.Width :
                                                                               IconUranium.Transform.Width) / IconFarDistanceFromTextCoefficient);
        float iconPositionY = textDimension.y;

        IconUranium.Active = _resourceIconType == ResourceType.uranium;
        IconMinerals.Active = _resourceIconType == ResourceType.minerals;

        IconMinerals.Transform.X = -iconPositionX;
        IconUranium.Transform.X = -iconPositionX;

        IconMinerals.Transform.Y = -iconPositionY / 2 + oneStrHeight / 2 + _initMessageIconsY.Value;
        IconUranium.Transform.Y = -iconPositionY / 2 + oneStrHeight / 2 + _initMessageIconsY.Value;

        IconMinerals.Transform.UpdateTransform();
        IconUranium.Transform.UpdateTransform();
    }

    /// <summary>
    /// Only minerals and uranium have icons here; none and any other type go without an icon.
    /// </summary>
    private bool IconForResourceTypeIsAvailable()
    {
        if (_resourceIconType == ResourceType.minerals)
            return true;

        if (_resourceIconType == ResourceType.uranium)
            return true;

        return false;
    }

    public void SetupForm(string title, string message, string button, bool error, object callbackObjParam = null, CostValueType applyCostValue = null,
                          bool showResourceIconInMessage = false, ResourceType resourceIconTypeInMessage = ResourceType.none, bool costCounterTextAvailableFontStyle = true)
    {
        _showResourceTypeIcon = showResourceIconInMessage;
        // An explicit icon type wins; otherwise the cost's Type is used. Example: none with a
        // uranium cost yields uranium, and none with no cost yields none.
        _resourceIconType = resourceIconTypeInMessage != ResourceType.none ? resourceIconTypeInMessage : (applyCostValue != null ? applyCostValue.Type : ResourceType.none);

        this.Setup(title, message, button, error, callbackObjParam, applyCostValue, costCounterTextAvailableFontStyle);
    }

    public void SetupFormForCrystalCost(string title, string message, string button, bool error, object callbackObjParam = null, CrystalCost applyCostValue = null,
                                        bool costCounterTextAvailableFontStyle = true)
    {
        _showResourceTypeIcon = false;
        _resourceIconType = ResourceType.none;

        this.Setup(title, message, button, error, callbackObjParam, applyCostValue, costCounterTextAvailableFontStyle);
    }

    /// <summary>
    /// Stores the texts and the parameter, sets up the button, then refreshes the labels; T lets
    /// both cost types share this path.
    /// </summary>
    private void Setup<T>(string title, string message, string button, bool error, object callbackObjParam, T applyCostValue, bool costCounterTextAvailableFontStyle)
    {
        Title               = title;
        Message             = message;
        ButtonText          = button;
        Error               = error;
        CallbackParam       = callbackObjParam;

        this.ControlApllyButtonCostCounter(applyCostValue, costCounterTextAvailableFontStyle);

        this.UpdateWidgets();
    }

    /// <summary>
    /// A non-null cost hides the button text and shows the counter, set up from a CostValueType or
    /// a CrystalCost in the chosen style. A null cost shows the text and clears and hides the
    /// counter.
    /// </summary>
    private void ControlApllyButtonCostCounter<T>(T costTypeValue, bool costCounterTextAvailableFontStyle)
    {
        if (costTypeValue != null)
        {
            ButtonTextSprite.Active = false;

            exSpriteFontStyle fontStyle = costCounterTextAvailableFontStyle ? TextCostCounterDefaultStyle : TextCostCounterUnavailableStyle;

            CostValueType costType = costTypeValue as CostValueType;
            if (costType != null)
            {
                ApplyButtonCostCounter.Setup(costType, fontStyle);
            }
            else
            {
                CrystalCost costCrystal = costTypeValue as CrystalCost;
                if (costCrystal != null)
                {
                    ApplyButtonCostCounter.Setup(costCrystal, fontStyle);
                }
            }

            ApplyButtonCostCounter.Show();
        }
        else
        {
            ButtonTextSprite.Active = true;

            ApplyButtonCostCounter.Clear();
            ApplyButtonCostCounter.Hide();
        }
    }

    /// <summary>
    /// Calls OnClose with CallbackParam when a handler is assigned; the sender is not used.
    /// </summary>
    void Close_PureMessage(object sender)
    {
        if (OnClose != null)
        {
            OnClose(this.CallbackParam);
        }
    }

    /// <summary>
    /// Same as above, for OnOk.
    /// </summary>
    void Ok_PureMessage(object sender)
    {
        if (OnOk != null)
        {
            OnOk(this.CallbackParam);
        }
    }

    /// <summary>
    /// Hides both buttons together; ShowButtons below shows both again.
    /// </summary>
    public void HideButtons()
    {
        applyButton.Active  = false;
        closeButton.Active  = false;
    }

    public void ShowButtons()
    {
        applyButton.Active  = true;
        closeButton.Active  = true;
    }
}
