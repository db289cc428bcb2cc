/*
 * Shows a text-input dialog with a title, prompt, apply and cancel buttons, and passes the entered
 * message to OnApplyCallback or signals OnCancelCallback. SetupForm stores the texts and option
 * flags and seeds the message, optionally from the last saved message. OnEnable then reads those
 * flags, so SetupForm has to run before the form is enabled. While the form is enabled it
 * subscribes to the Keyboard's events. Each text change goes through
 * ControlMessageMaxSymbolsCount, which caps the text by rendered width and updates the apply
 * button. Enter, the keyboard's Enter key or the apply handler all end in Apply_PureMessage, which
 * fires the callback, optionally saves the message to prefs, and clears the input.
 */
#region


using PureGUI;
using UnityEngine;

#endregion

public class FormMessageInputYesNo : PureForm {
    public CallbackS OnApplyCallback;
    public Callback OnCancelCallback;

    public PureLORLEBEXLabelWidget TitleTextSprite;
    
    [Filter("filter_chat_message")]
    public PureLORLEBEXLabelWidget MessageTextSprite;
    public PureLORLEBEXLabelWidget ApplyButtonEnableTextSprite;
    public PureButton ApplyButtonEnable;
    public PureLORLEBEXLabelWidget CancelButtonTextSprite;
    public PureLORLEBEXLabelWidget PromptTextSprite;
    public PureSprite InputBoxSprite;
    public Keyboard InputKeyboard;
    public PureButton ApplyButton;
    public PureButton CancelButton;
    public IconValueCostCounter ButtonIconValueCostCounter;

    public float StandaloneOrWebFormDefaultPositionY; 

    public exSpriteFontStyle GreenButtonFontStyle;
    public exSpriteFontStyle LightGrayButtonFontStyle;

    public float MaxMessageTextWidth;

    /// <summary>
    /// Flags and the minimum length below are set only by SetupForm and keep their values until it
    /// is called again.
    /// </summary>
    private bool _selected;
    private bool _applyButtonEnabled;
    private bool _setupPromptTextAsMessageIfMessageIsEmpty;
    private bool _startInputOnEnabled;
    private bool _controlApplyButtonEnableByMinSymbolsCount;
    private int _minMessageSymbolsCountToSetApplyButtonToEnabled;
    private bool _generateApplyCallbackEvenIfMessageIsEmpty;
    private bool _rememberOutMessageAndShowOnStartNextTime;
    private bool _formPositionByInputTypeWasSet;

    /// <summary>
    /// Length of the longest text that last fitted within MaxMessageTextWidth; used to truncate
    /// text that grows too wide.
    /// </summary>
    private int _lastValidSymbolsCount;

    public bool Selected {
        get { return _selected; }
        private set { _selected = value; }
    }

    /// <summary>
    /// Besides storing the flag, the setter toggles the apply button and switches the cost counter
    /// between the green and light-gray font styles, so the counter's colour always matches the
    /// button state.
    /// </summary>
    public bool ApplyButtonEnabled {
        get { return _applyButtonEnabled; }
        private set { 
            _applyButtonEnabled = value;
            ApplyButtonEnable.Enabled = value;

            if (value == false) {
                ButtonIconValueCostCounter.SetFontStyle(LightGrayButtonFontStyle);
            } else {
                ButtonIconValueCostCounter.SetFontStyle(GreenButtonFontStyle);
            }
        }
    }
    
    #region Events

    /// <summary>
    /// Does nothing, not even base.OnEnable, until the GUIBehaviour singleton exists and is
    /// initialized; otherwise the keyboard and widgets may not be ready.
    /// </summary>
    protected override void OnEnable() {
        if (MonoSingleton<GUIBehaviour>.isInstantinated == false) {
            return;
        }

        if (MonoSingleton<GUIBehaviour>.get.Initialized == false) {
            return;
        }

        base.OnEnable();
        
        ControlInitialVisualElementsStates(InputKeyboard.GetInputType());
        // Without auto-start, any running input is stopped and the prompt is shown only if the
        // keyboard is idle and the label is empty.
        if (_startInputOnEnabled == false) {
            HideSelectionAndControlPromptTextVisibility(true);
        }
        SubscribeToKeyboardCallbacks();
        InputBoxSprite.Clicked += OnInputBoxClicked;

        // Auto-start behaves exactly like a click on the input box, after the click handler is
        // subscribed.
        if (_startInputOnEnabled) {
            OnInputBoxClicked(null);
        }

        Filter.InitializeFilter(typeof(FormMessageInputYesNo), this);
    }

    protected override void OnDisable() {
        base.OnDisable();
        
        HideSelectionAndControlPromptTextVisibility(true);
        UnsubscribeFromKeyboardCallbacks();
        InputBoxSprite.Clicked -= OnInputBoxClicked;
    }

    /// <summary>
    /// On pause, input is stopped and the prompt is shown whenever the label is empty, whatever the
    /// keyboard state. On resume, input restarts only for forms set to start input on enable.
    /// </summary>
    private void OnApplicationPause(bool pause) {
        if (pause) {
            HideSelectionAndControlPromptTextVisibility(true, true);
            SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction() || _setupPromptTextAsMessageIfMessageIsEmpty);
        }
        else if (_startInputOnEnabled) {
            OnInputBoxClicked(null);
        }
    }

    #endregion

    #region Keyboard

    /// <summary>
    /// Runs in a fixed order: stop input, substitute the prompt for an empty message, fire the
    /// callback, save to prefs, then clear. Clearing before saving would store an empty message.
    /// </summary>
    private void Apply_PureMessage(object sender) {
        HideSelectionAndControlPromptTextVisibility(true, true);
        ControlEmptyMessageTextByPromptText();

        if (OnApplyCallback != null) {
            // An empty message reaches the callback only when
            // generateApplyCallbackEvenIfMessageIsEmpty was set; a prompt substituted above counts
            // as non-empty.
            if (string.IsNullOrEmpty(InputKeyboard.Message) == false || _generateApplyCallbackEvenIfMessageIsEmpty) {
                OnApplyCallback(InputKeyboard.Message);            
            }
        }
        
        RememberOrRemoveEnteredMessageFromPrefs();
        
        // The input is cleared unless remembering is on. It is also cleared when the message is
        // just the substituted prompt, so the prompt never comes back as typed text.
        if (_rememberOutMessageAndShowOnStartNextTime == false || //
            string.IsNullOrEmpty(PromptTextSprite.Text) == false && InputKeyboard.Message == PromptTextSprite.Text) {
            InputKeyboard.Message = string.Empty;
        }
    }

    private void RememberOrRemoveEnteredMessageFromPrefs() {
        if (_rememberOutMessageAndShowOnStartNextTime) {
            // A message equal to the prompt is stored as empty, so the next SetupForm does not
            // restore the prompt as if the user had typed it.
            if (InputKeyboard.Message != PromptTextSprite.Text) {
                SaveEnteredMessage(InputKeyboard.Message);
            }
            else {
                SaveEnteredMessage(string.Empty);
            }
        }
   
    }

    public void SaveEnteredMessage(string message) {
        PlayerPrefsManager.SetString("message_input_box_last_message", message);
    }

    /// <summary>
    /// Returns an empty string when nothing has been saved yet.
    /// </summary>
    public string GetLastEnteredMessage() {
        return PlayerPrefsManager.HasKey("message_input_box_last_message") ? PlayerPrefsManager.GetString("message_input_box_last_message") : string.Empty;
    }
    
    private void Cancel_PureMessage(object sender) {
        HideSelectionAndControlPromptTextVisibility(true, true);
        ControlEmptyMessageTextByPromptText();

        if (OnCancelCallback != null) {
            OnCancelCallback();
        }
        
        // Uses the same clearing rule as Apply_PureMessage, but it does not save to prefs.
        if (_rememberOutMessageAndShowOnStartNextTime == false || string.IsNullOrEmpty(PromptTextSprite.Text) == false && InputKeyboard.Message == PromptTextSprite.Text) {
            InputKeyboard.Message = string.Empty;
        }
    }

    void OnInputBoxClicked(object obj) {
        SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction());
        HidePrompt();
        Selected = true;
        InputKeyboard.Cursor.StartCursor(true);
        InputKeyboard.BeginInput();
        
    }
    
    #endregion

    /// <summary>
    /// Optional arguments default to a plain dialog: no cost, nothing remembered, no auto-start, no
    /// length limit, no callback for an empty message.
    /// </summary>
    public void SetupForm(
        string titleText,
        string applyButtonText,
        string cancelButtonText,
        string promptText
    ,   CostValueType applyCostValue = null
    ,   bool setupPromptTextAsMessageIfMessageIsEmpty = false
    ,   bool rememberOutMessageAndShowOnStartNextTime = false
    ,   bool startInputOnEnabled = false
    ,   bool controlApplyButtonEnableByMinSymbolsCount = false
    ,   int minMessageSymbolsCountToSetApplyButtonToEnabled = 0
    ,   bool generateApplyCallbackEvenIfMessageIsEmpty = false
   
        ) {
        
        TitleTextSprite.Text = titleText;
        ApplyButtonEnableTextSprite.Text = applyButtonText;
        CancelButtonTextSprite.Text = cancelButtonText;

        // With a cost, the cost counter takes the place of the plain apply-button label.
        if (applyCostValue != null) {
            ApplyButtonEnableTextSprite.Active = false;
            ButtonIconValueCostCounter.Setup(applyCostValue);
            ButtonIconValueCostCounter.Show();
        }
        else {
            ApplyButtonEnableTextSprite.Active = true;
            ButtonIconValueCostCounter.Clear();
            ButtonIconValueCostCounter.Hide();
        }

        // The remember flag must be assigned before ControlMessageTextByRememberedAtUserPrefs
        // reads it.
        _rememberOutMessageAndShowOnStartNextTime = rememberOutMessageAndShowOnStartNextTime;
        _setupPromptTextAsMessageIfMessageIsEmpty = setupPromptTextAsMessageIfMessageIsEmpty;
        ControlMessageTextByRememberedAtUserPrefs();
        _startInputOnEnabled = startInputOnEnabled;
        // The keyboard message and the width-truncation baseline both start from the possibly
        // restored text.
        InputKeyboard.Message = MessageTextSprite.Text;
        _lastValidSymbolsCount = MessageTextSprite.Text.Length;
        
        PromptTextSprite.Text = promptText;
         // The prompt is visible only while there is no starting message.
         PromptTextSprite.Active =  string.IsNullOrEmpty(MessageTextSprite.Text);
        
        _controlApplyButtonEnableByMinSymbolsCount = controlApplyButtonEnableByMinSymbolsCount;
        _minMessageSymbolsCountToSetApplyButtonToEnabled = minMessageSymbolsCountToSetApplyButtonToEnabled;
        _generateApplyCallbackEvenIfMessageIsEmpty = generateApplyCallbackEvenIfMessageIsEmpty;
    }

    /// <summary>
    /// When remembering, a saved non-empty message replaces the text. If the saved message is
    /// empty, the previous text stays. When not remembering, the text is always cleared.
    /// </summary>
    private void ControlMessageTextByRememberedAtUserPrefs() {
        if (_rememberOutMessageAndShowOnStartNextTime) {
            var prefsMessage = GetLastEnteredMessage();             
            if (string.IsNullOrEmpty(prefsMessage) == false) {
                MessageTextSprite.Text = prefsMessage;
            }
        }
        else {
            MessageTextSprite.Text = string.Empty;            
        }
    }

    /// <summary>
    /// When ignoreKeyboardState is true, the prompt shows whenever the label is empty. Otherwise it
    /// also requires the keyboard to be in the dontwork state, so an active but empty input hides
    /// it.
    /// </summary>
    private void ControlPromptText(bool ignoreKeyboardState = false) {
        PromptTextSprite.Active = ignoreKeyboardState ?  //
            string.IsNullOrEmpty(InputKeyboard.MessageLbl.Text) : //
            string.IsNullOrEmpty(InputKeyboard.MessageLbl.Text) && InputKeyboard.GetInputState() == Keyboard.State.dontwork;
    }

    public void HidePrompt() {
        PromptTextSprite.Active = false;
    }
    
    private void HideSelectionAndControlPromptTextVisibility(bool stopKeyboard = false, bool ignoreKeyboardState = false) {
        Selected = false;
        ControlPromptText(ignoreKeyboardState);
        if (stopKeyboard) {
            InputKeyboard.BreakInput();
        }
    }
    
    /// <summary>
    /// Unlike HideSelectionAndControlPromptTextVisibility, this always stops input, and updating
    /// the prompt is optional.
    /// </summary>
    private void HideSelectionAndStopKeyboard(bool controlPromptTextVisibility = false) {
        Selected = false;
        if (controlPromptTextVisibility) {
            ControlPromptText();
        }
        InputKeyboard.BreakInput();
    }

    /// <summary>
    /// The apply-button state is recomputed on every call, but the position is applied only the
    /// first time. After that, the early return keeps any position change made later.
    /// </summary>
    public void ControlInitialVisualElementsStates(InputString.InputType inputType) {
        SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction() || _setupPromptTextAsMessageIfMessageIsEmpty);

        if (_formPositionByInputTypeWasSet) {
            return;
        }

        switch (inputType) {
            case InputString.InputType.Mobile:
                // Mobile input moves the form up to StandaloneOrWebFormDefaultPositionY and keeps
                // its X. Input types not listed here leave the position unchanged but still set
                // the flag.
                SetWidgetToUpCenterOfScreen();
                break;
            case InputString.InputType.StandaloneOrEditorOrWeb:
                SetWidgetToCenterOfScreen();
                break;
        }

        _formPositionByInputTypeWasSet = true;
    }

    public void SetWidgetToUpCenterOfScreen() {
        Transform.Y = StandaloneOrWebFormDefaultPositionY;
        Transform.UpdateTransform();
    }

    public void SetWidgetToCenterOfScreen() {
        Transform.X = 0;
        Transform.Y = 0;
        Transform.UpdateTransform();
    }

    public void SetEnabledToApplyButton(bool enabled) {
        ApplyButtonEnabled = enabled;
    }

    void ControlEmptyMessageTextByPromptText() {
        // Substitution happens only when setupPromptTextAsMessageIfMessageIsEmpty was set;
        // otherwise an empty message stays empty.
        if (string.IsNullOrEmpty(InputKeyboard.Message) && _setupPromptTextAsMessageIfMessageIsEmpty) {
            InputKeyboard.Message = PromptTextSprite.Text;
        }
    }

    /// <summary>
    /// With the limit off, every message passes, empty ones included. With it on, the message must
    /// be non-empty and at least the minimum long. For example, with a minimum of 3, "ab" fails and
    /// "abc" passes. A minimum of 0 still rejects an empty message.
    /// </summary>
    bool MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction() {
        if (_controlApplyButtonEnableByMinSymbolsCount == false) {
            return true;
        }

        if (_controlApplyButtonEnableByMinSymbolsCount && //
            string.IsNullOrEmpty(InputKeyboard.Message) == false && //
            InputKeyboard.Message.Length >= _minMessageSymbolsCountToSetApplyButtonToEnabled) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same rule, applied to text that has not yet been stored in the keyboard.
    /// </summary>
    bool MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction(string message) {
        if (_controlApplyButtonEnableByMinSymbolsCount == false) {
            return true;
        }
        
        if (_controlApplyButtonEnableByMinSymbolsCount && //
            string.IsNullOrEmpty(message) == false && //
            message.Length >= _minMessageSymbolsCountToSetApplyButtonToEnabled) {
            return true;
        }
        
        return false;
    }

    #region Keyboard

    /// <summary>
    /// Every handler added here is removed in UnsubscribeFromKeyboardCallbacks; the two lists must
    /// stay in step, or a disabled form keeps receiving keyboard events.
    /// </summary>
    private void SubscribeToKeyboardCallbacks() {
        InputKeyboard.OnInputStart += OnInputStart;
        InputKeyboard.InputCompletedByEnterKey += OnMessageCompleteByEnter;
        InputKeyboard.InputCompleted += OnMessageComplete;
        InputKeyboard.InputCompletedByBreakOrWasCanceled += OnMessageCompleteByBreakOrWasCanceled;
        InputKeyboard.KeyboardOwnerTextControl += ControlMessageMaxSymbolsCount;
        InputKeyboard.EnterKeyPressed += OnKeyboardEnterKeyPressed;
    }

    private void UnsubscribeFromKeyboardCallbacks() {
        InputKeyboard.OnInputStart -= OnInputStart;
        InputKeyboard.InputCompletedByEnterKey -= OnMessageCompleteByEnter;
        InputKeyboard.InputCompleted -= OnMessageComplete;
        InputKeyboard.InputCompletedByBreakOrWasCanceled -= OnMessageCompleteByBreakOrWasCanceled;
        InputKeyboard.KeyboardOwnerTextControl -= ControlMessageMaxSymbolsCount;
        InputKeyboard.EnterKeyPressed -= OnKeyboardEnterKeyPressed;
    }

    private void OnInputStart() {
        Selected = true;
        InputKeyboard.Cursor.StartCursor(true);
        HidePrompt();
    }

    /// <summary>
    /// Works as a text filter for the keyboard: it returns the text the keyboard should keep. The
    /// apply-button state is computed from the incoming text before any truncation.
    /// </summary>
    private string ControlMessageMaxSymbolsCount(string val, PureLORLEBEXLabelWidget textTarget) {
        SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction(val));
   
        // The message label is used to measure the candidate text and then restored, so the
        // displayed text does not change here.
        var temp = MessageTextSprite.Text;            
        MessageTextSprite.Text = val;
        if (MessageTextSprite.GetTextWidth() > MaxMessageTextWidth) {
            // Text that is too wide is cut back to the last length that fitted. For example, if 12
            // characters fitted and a 13th overflows, the first 12 are returned.
            val = val.Substring(0, _lastValidSymbolsCount);
        } else {
            _lastValidSymbolsCount = val.Length;
        }  
        
        MessageTextSprite.Text = temp;

        return val;
    }

    private void OnMessageComplete(string value) {
        HideSelectionAndControlPromptTextVisibility();
    }

    private void OnMessageCompleteByBreakOrWasCanceled(string value) {
        InputKeyboard.StopCursor(true);
        HideSelectionAndControlPromptTextVisibility();
    }

    /// <summary>
    /// After Enter, the message is applied only while the apply button is enabled; otherwise input
    /// just ends.
    /// </summary>
    private void OnMessageCompleteByEnter(string result, bool enterKeyPressedEmulation) {
        HideSelectionAndControlPromptTextVisibility();
        ControlEmptyMessageTextByPromptText();

        if (ApplyButtonEnabled) {
            Apply_PureMessage(null);
        }
    }

    /// <summary>
    /// Applies the message on Enter only for standalone, editor or web input, only while the
    /// keyboard is working, and only when applying is allowed.
    /// </summary>
    private void OnKeyboardEnterKeyPressed(string value) {
        if (InputKeyboard.GetInputType() != InputString.InputType.StandaloneOrEditorOrWeb) {return;}
        if (InputKeyboard.GetInputState() == Keyboard.State.dontwork) {return;}
        if (ApplyButtonEnabled == false) {return;}
        Apply_PureMessage(null);
    }

    #endregion



}
