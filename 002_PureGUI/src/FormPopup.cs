/*
 * Provides a generic popup with a title, a message, an optional single bottom button and a close
 * button, sized to its message. InitializePopup fills it from PopupParameters, recomputes the
 * window height, and attaches an optional handler to the bottom and close callbacks. ClosePopup
 * removes that handler, clears the button data, hides the widget and raises OnClosed. When either
 * callback has a subscriber, a click goes only to that subscriber and the popup stays open until
 * someone calls ClosePopup; with no subscriber, the click closes it directly.
 */
using UnityEngine;

using PureGUI;

public class FormPopup : PureForm, PopupInterface
{
    /// <summary>
    /// Width and Height store nothing here; they read and write the bordered window's size manager.
    /// </summary>
    public float Width
    {
        get { return SizeManager.Width; }
        set { SizeManager.Width = value; }
    }

    public float Height
    {
        get { return SizeManager.Height; }
        set { SizeManager.Height = value; }
    }

    public event OnPopupClosed OnClosed;

    public OnPopupActionQuery OnCloseClickedCallback;
    public OnPopupActionQuery OnBottomButtonClickedCallback;

    /// <summary>
    /// The handler given to InitializePopup is kept so ClosePopup can remove that same delegate
    /// from both callbacks.
    /// </summary>
    private OnPopupActionQuery onButtonsClickedHandler;

    public PureButton ButtonCloseSprite;
    public PureButton ButtonBottomSprite;
    public PureSprite TitleSprite;
    public PureLORLEBEXLabelWidget TitleTextSprite;
    public PureLORLEBEXLabelWidget MessageTextSprite;
    public PureLORLEBEXLabelWidget ButtonBottomTextSprite;
    
    public BorderedWindowSizeManager SizeManager;

    [HideInInspector]
    public string BottomButtonAction = string.Empty;
    [HideInInspector]
    public string BottomButtonUrl = string.Empty;
    [HideInInspector]
    public bool BottomButtonDisableBlurscreen = false;

    private string bottomButtonText    = string.Empty;
    private string titleText = string.Empty;
    private string messageText   = string.Empty;

    [HideInInspector]
    public string BottomButtonText
    {
        get { return bottomButtonText; }
        set
        {
            bottomButtonText = value;
            ButtonBottomTextSprite.Text = bottomButtonText;
        }
    }
    [HideInInspector]
    public string TitleText
    {
        get { return titleText; }
        set
        {
            titleText = value;
            TitleTextSprite.Text = titleText;
        }
    }
    [HideInInspector]
    public string MessageText
    {
        get { return messageText; }
        set
        {
            messageText = value;
            // Uses TextWithColor rather than Text for the message.
            MessageTextSprite.TextWithColor = messageText;
        }
    }

    private bool bottomButtonVisibility = true;
    private bool closeButtonVisibility = true;
    private bool titleVisibility = true;

    public bool BottomButtonVisibility
    {
        get { return bottomButtonVisibility; }
        set
        {
            bottomButtonVisibility = value;
            ButtonBottomSprite.Active = value;
            ButtonBottomTextSprite.Active = value;
        }
    }
    public bool CloseButtonVisibility
    {
        get { return closeButtonVisibility; }
        set
        {
            closeButtonVisibility = value;
            ButtonCloseSprite.Active = value;
        }
    }
    public bool TitleVisibility
    {
        get { return titleVisibility; }
        set
        {
            this.titleVisibility = value;
            TitleSprite.Active = value;
            TitleTextSprite.Active = value;
        }
    }

    /// <summary>
    /// The localized flag picks raw strings over the Get methods. Only the first button is used;
    /// extra buttons are ignored. The handler is added to the close callback only when the close
    /// button is visible. Because subscriptions use +=, each call should be paired with ClosePopup.
    /// </summary>
    public void InitializePopup(PopupParameters param,OnPopupActionQuery onActionQuery = null)
    {
        this.onButtonsClickedHandler = onActionQuery;
        
        TitleVisibility = true;
        this.TitleText = param.localized ? param.title : param.GetTitle();
        this.MessageText = param.localized ? param.description : param.GetDescription();
        // Must run after MessageText is set, since the height is measured from the message text.
        ControlWindowHeight();
        if (param.buttons != null && param.buttons.Length > 0)
        {
            PopupButton btn = param.buttons[0];

            this.BottomButtonAction = btn.action;
            this.BottomButtonText = param.localized ? btn.text : btn.GetButtonText();
            this.BottomButtonUrl = btn.url;
            this.BottomButtonDisableBlurscreen = btn.disable_blurscreen;

            if (onButtonsClickedHandler != null)
            {
                OnBottomButtonClickedCallback += onButtonsClickedHandler;
            }

            BottomButtonVisibility = true;
        }else
        {
            BottomButtonVisibility = false;
        }

        CloseButtonVisibility = !param.no_close;

        if (CloseButtonVisibility && onButtonsClickedHandler != null)
        {
            OnCloseClickedCallback += onButtonsClickedHandler;
        }
    }

    public Vector2 DefaultWindowSize;

    /// <summary>
    /// The message label's Y is captured on the first resize and restored on every later one, so
    /// the label always starts from that first position.
    /// </summary>
    public float? DefaultMessageTextSpriteY = null;
    public float MessageTextSpriteDefaultY;
    public int ResizeModeMessageTopBottomOffset;
    
    private void ControlWindowHeight()
    {
        if (!DefaultMessageTextSpriteY.HasValue)
        {
            DefaultMessageTextSpriteY = MessageTextSprite.Transform.Y;
        }
        MessageTextSprite.Transform.Y = DefaultMessageTextSpriteY.Value;
        MessageTextSprite.Transform.UpdateTransform();

        Width = DefaultWindowSize.x;

        // Height is built from half the title, the text, two offsets, half the button and the
        // border. For example, title 60, text 100, offset 20, button 80 and border 24 give 30 +
        // 100 + 40 + 40 + 24 = 234.
        Height = TitleSprite.Transform.Height / 2
                    + MessageTextSprite.GetTextHeight()
                    + 2 * ResizeModeMessageTopBottomOffset
                    + ButtonBottomSprite.Transform.Height / 2
                    + SizeManager.WidnowBorderTopLeft.Transform.Height;
    }

    int MaxMessageSymbolsCount = 200;
    float MessageOneStrMaxWidth = 450f;

    /// <summary>
    /// Clears the handler and the bottom button data before hiding, so a later InitializePopup
    /// starts clean. OnClosed is raised last, after the widget is inactive.
    /// </summary>
    public void ClosePopup()
    {
        if (this.onButtonsClickedHandler != null)
        {
            if (OnBottomButtonClickedCallback != null)
            {
                OnBottomButtonClickedCallback -= onButtonsClickedHandler;
            }

            if (OnCloseClickedCallback != null)
            {
                OnCloseClickedCallback -= onButtonsClickedHandler;
            }

            this.onButtonsClickedHandler = null;
        }

        BottomButtonAction = string.Empty;
        BottomButtonUrl = string.Empty;
        BottomButtonDisableBlurscreen = false;

        Widget.Active = false;
        if (OnClosed != null)
        {
            OnClosed(this);
        }
    }

    public void ShowPopup()
    {
        Widget.Active = true;
    }

    public bool IsActive()
    {
        return Widget.Active;
    }

    private void Awake()
    {
    }

    /// <summary>
    /// A close click passes an empty action, an empty url and false to the callback. Closing is
    /// then left to the subscriber.
    /// </summary>
    private void CloseClicked_PureMessage(object sender)
    {
        if (OnCloseClickedCallback != null)
        {
            OnCloseClickedCallback(string.Empty, string.Empty, false);
        }else{
            ClosePopup();
        }
    }

    /// <summary>
    /// Forwards the stored action, url and blur flag from the first button, or closes the popup
    /// directly when no one is subscribed.
    /// </summary>
    private void BottomButtonClicked_PureMessage(object sender)
    {
        if (OnBottomButtonClickedCallback != null)
        {
            OnBottomButtonClickedCallback(BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen);
        }else{
            ClosePopup();
        }
    }

    public override void UpdateWidgets()
    {
        base.UpdateWidgets();
    }
}
