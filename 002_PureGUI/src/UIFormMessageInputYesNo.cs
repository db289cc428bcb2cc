/*
 * A text-entry dialog with Apply, Cancel and an optional third button. SetupForm configures
 * labels, limits and flags and can restore the last saved message from player prefs.
 * AfterFormOpened hooks the input field's events and may start typing at once. Each keystroke goes
 * through ControlMessageMaxSymbolsCount, which cleans and cuts the text and re-evaluates whether
 * Apply is enabled. Apply, Cancel and the Enter-key handlers stop input, may substitute the prompt
 * for an empty message, fire the callbacks, and then save or clear the text.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System;

public class UIFormMessageInputYesNo : UIForm
{
    public FxText TitleTextSprite;
    [InputFieldFilter("filter_chat_message")]
    public FxTextInput MessageTextInput;

    public UnityEngine.UI.FX_Btn ApplyButton;
    public UnityEngine.UI.FX_Btn CancelButton;
    public UnityEngine.UI.FX_Btn OptionalButton;

    public UIIconValueCostCounter ButtonIconValueCostCounter;

    [Tooltip("Position of form when mobile version of in-game UI is enabled")]
    public float MobileUpAlignmentFormDefaultPositionY;

    public int MaxMessageSymbolsCount; // -1 is unlimited

    public UIForm.UIAction OnApplyCallback = new UIForm.UIAction();
    public UIForm.UIAction OnCancelCallback = new UIForm.UIAction();
    public UIForm.UIAction OnOptionalCallback = new UIForm.UIAction();

    /// <summary>
    /// Backing flag for ApplyButtonEnabled; change it only through the property so the button's
    /// grey look, style and interactable state stay in sync.
    /// </summary>
    private bool _applyButtonEnabled = false;
    public bool ApplyButtonEnabled
    {
        get { return _applyButtonEnabled; }
        private set
        {
            _applyButtonEnabled = value;
            ApplyButton.SetGrayScale(!value);
            ApplyButton.ValidateByStyle();
            ApplyButton.interactable = value;
        }
    }

    private bool _setupPromptTextAsMessageIfMessageIsEmpty = false;
    private bool _startInputOnEnabled = false;

    private bool _controlApplyButtonEnableByMinSymbolsCount = false;
    private int _minMessageSymbolsCountToSetApplyButtonToEnabled = 0;

    private bool _generateApplyCallbackEvenIfMessageIsEmpty = false;

    private bool _rememberOutMessageAndShowOnStartNextTime = false;
    private string _playersPrefKeyToSaveLastInputedMessage;

    /// <summary>
    /// Set after the first ControlInitialVisualElementsStates call, so the screen position is
    /// chosen once per instance, not on every enable.
    /// </summary>
    private bool _formPositionByInputTypeWasSet = false;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Apply here also counts as enabled when the prompt-as-message flag is set, because an
        // empty message will be replaced by the prompt when Apply is pressed.
        ControlInitialVisualElementsStates(MessageTextInput.GetInputType());

        InputFieldFilter.InitializeFilter(typeof(UIFormMessageInputYesNo), this);
    }


    protected override void OnDisable()
    {
        base.OnDisable();

        // Stops the keyboard before the event handlers are removed, so no completion event arrives
        // at a disabled form.
        HideSelectionAndControlPromptTextVisibility(stopKeyboard: true);

        UnsubscribeFromInputEvents();
    }

    void OnApplicationPause(bool pause)
    {
        zalleZo.Debug(this, string.Format("OnApplicationPause: {0}", pause));

        if (pause)
        {
            // On pause the keyboard is stopped whatever its current state, and the Apply state is
            // re-evaluated with the same rule used on enable. On resume, input restarts only if
            // the form was set up to start input on open.
            HideSelectionAndControlPromptTextVisibility(stopKeyboard: true, ignoreKeyboardState: true);
            SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction() || _setupPromptTextAsMessageIfMessageIsEmpty);
        }
        else if (_startInputOnEnabled)
        {
            OnInputBoxClicked(null);
        }
    }


    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();

        SubscribeToInputAndStartIfNeeded();
    }

    private void SubscribeToInputAndStartIfNeeded()
    {
        // When input will not start automatically, the keyboard is closed and the prompt or text
        // area is shown as appropriate.
        if (!_startInputOnEnabled)
        {
            HideSelectionAndControlPromptTextVisibility(stopKeyboard: true);
        }

        // SubscribeToInputEvents is guarded by a flag, so reopening the form does not attach the
        // handlers twice.
        SubscribeToInputEvents();

        if (_startInputOnEnabled)
        {
            OnInputBoxClicked(null);
        }
    }


    public void ShowOptionalButton(string text)
    {
        OptionalButton.gameObject.SetActive(true);
        OptionalButton.FxTextProp.text = text;
    }



    public void OptionalButtonClicked()
    {
        InvokeUIAction(OnOptionalCallback);
    }

    public void ApplyClicked()
    {
        // Order matters: stop input, then put the prompt in place of an empty message, fire the
        // callback, save to prefs, and only then clear. Clearing earlier would send or save an
        // empty string. Example: prompt "Hi", empty message, prompt-as-message on: the callback
        // receives "Hi", the saved key is deleted because the text equals the prompt, and the
        // field is cleared.
        HideSelectionAndControlPromptTextVisibility(true, true);

        ControlEmptyMessageTextByPromptText();

        if ((!string.IsNullOrEmpty(MessageTextInput.Message) || _generateApplyCallbackEvenIfMessageIsEmpty))
            InvokeUIAction(OnApplyCallback, new UIEventArgsWithObj(this, MessageTextInput.Message));

        RememberOrRemoveEnteredMessageFromPrefs();

        SetMessageToEmptyIfEqualsToPrompt();
    }

    private void SetMessageToEmptyIfEqualsToPrompt()
    {
        // The text is cleared when remembering is off, or when it equals a non-empty prompt. A
        // message the user typed themselves stays in the field only when remembering is on.
        if (!_rememberOutMessageAndShowOnStartNextTime || //удаление подсказки после применения НЕ связано с настройкой запоминания последнего сообщения
            (!string.IsNullOrEmpty(MessageTextInput.PromptText.text) && MessageTextInput.Message == MessageTextInput.PromptText.text))
            MessageTextInput.Message = string.Empty;
    }

    private void RememberOrRemoveEnteredMessageFromPrefs()
    {
        if (_rememberOutMessageAndShowOnStartNextTime)//Если текст был сформирован из PromptText (при realtimeCreating) вместо запоминания просто удаляем запомненное ранее сообщение
        {
            // Text that equals the prompt was not typed by the user, so the earlier saved message
            // is removed instead of storing the prompt.
            if (MessageTextInput.Message != MessageTextInput.PromptText.text)
                SaveEnteredMessage(MessageTextInput.Message);
            else
                SaveEnteredMessage(string.Empty);
        }
    }

    public void SaveEnteredMessage(string message)
    {
        if (string.IsNullOrEmpty(_playersPrefKeyToSaveLastInputedMessage))
            return;
        
        // Whitespace-only input trims to empty, and an empty message deletes the key rather than
        // storing "".
        message = message.Trim(); //очистка от пробелов
        if (string.IsNullOrEmpty(message))
        {
            PlayerPrefsManager.DeleteKey(_playersPrefKeyToSaveLastInputedMessage);
            return;
        }

        PlayerPrefsManager.SetString(_playersPrefKeyToSaveLastInputedMessage, message);
    }

    public string GetLastEnteredMessage()
    {
        // Returns empty when no key is set or nothing has been saved, so callers need only test
        // for empty.
        if (string.IsNullOrEmpty(_playersPrefKeyToSaveLastInputedMessage))
            return string.Empty;

        if (!PlayerPrefsManager.HasKey(_playersPrefKeyToSaveLastInputedMessage))
            return string.Empty;

        return PlayerPrefsManager.GetString(_playersPrefKeyToSaveLastInputedMessage);
    }


    public void CancelClicked()
    {
        // Same sequence as ApplyClicked without saving to prefs, and the cancel callback fires
        // whether or not the message is empty.
        HideSelectionAndControlPromptTextVisibility(true, true);
        ControlEmptyMessageTextByPromptText();

        InvokeUIAction(OnCancelCallback);

        SetMessageToEmptyIfEqualsToPrompt();
    }


    private void OnInputBoxClicked(object obj)
    {
        MessageTextInput.Target.gameObject.SetActive(true);
        // Here Apply depends only on the minimum-length rule. The prompt-as-message flag is not
        // considered while the user is typing.
        SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction());

        MessageTextInput.BeginInput();

        MapView.PlaySound2D("gui", "text_output");
    }


    public void SetupForm(string titleText, 
        string applyButtonText, 
        string cancelButtonText, 
        string promptText,
        CostValueType applyCostValue = null,
        bool setupPromptTextAsMessageIfMessageIsEmpty = false,
        bool rememberOutMessageAndShowOnStartNextTime = false,
        int maxMessageSymbolsCount = -1,
        bool startInputOnEnabled = false,
        string playersPrefKeyToSaveLastInputedMessage = null,
        bool controlApplyButtonEnableByMinSymbolsCount = false,
        int minMessageSymbolsCountToSetApplyButtonToEnabled = 0,
        bool generateApplyCallbackEvenIfMessageIsEmpty = false)
    {
        // Falls back to a shared default key, so after SetupForm the empty-key guards in the prefs
        // methods never trigger.
        _playersPrefKeyToSaveLastInputedMessage = !string.IsNullOrEmpty(playersPrefKeyToSaveLastInputedMessage) ? playersPrefKeyToSaveLastInputedMessage : "message_input_box_last_message";

        TitleTextSprite.text = titleText;
        CancelButton.FxTextProp.text = cancelButtonText;
        CancelButton.SetGrayScale(true);
        MaxMessageSymbolsCount = maxMessageSymbolsCount;

        // An empty cancel label hides the Cancel button completely.
        CancelButton.gameObject.SetActive(!string.IsNullOrEmpty(cancelButtonText));

        // A cost, when given, is shown on the Apply counter in place of the apply label text.
        if (applyCostValue != null)
        {
            ButtonIconValueCostCounter.SetupCost(applyCostValue);
        }
        else
        {
            ButtonIconValueCostCounter.SetupText(applyButtonText);
        }

        ButtonIconValueCostCounter.Show();

        // These flags must be set before ControlMessageTextByRememberedAtUserPrefs, which reads
        // the remember flag to decide whether to restore or clear the text.
        _rememberOutMessageAndShowOnStartNextTime = rememberOutMessageAndShowOnStartNextTime;
        _setupPromptTextAsMessageIfMessageIsEmpty = setupPromptTextAsMessageIfMessageIsEmpty;

        ControlMessageTextByRememberedAtUserPrefs();

        _startInputOnEnabled = startInputOnEnabled;

        MessageTextInput.PromptText.text = promptText;
        MessageTextInput.ControlPromptText(false);

        // The text area is visible exactly when the prompt is hidden; the same rule is applied in
        // HideSelectionAndControlPromptTextVisibility.
        MessageTextInput.Target.gameObject.SetActive(!MessageTextInput.PromptText.gameObject.activeSelf);

        // The minimum-length settings are stored here and are applied later, by the next
        // Apply-state check, not immediately.
        _controlApplyButtonEnableByMinSymbolsCount = controlApplyButtonEnableByMinSymbolsCount;
        _minMessageSymbolsCountToSetApplyButtonToEnabled = minMessageSymbolsCountToSetApplyButtonToEnabled;

        _generateApplyCallbackEvenIfMessageIsEmpty = generateApplyCallbackEvenIfMessageIsEmpty;
    }

    private void ControlMessageTextByRememberedAtUserPrefs()
    {
        if (_rememberOutMessageAndShowOnStartNextTime)
        {
            var _lastEnteredMessage = GetLastEnteredMessage();
            // With remembering on but nothing saved, the current message is left as it is rather
            // than cleared.
            if (!string.IsNullOrEmpty(_lastEnteredMessage))
                MessageTextInput.Message = _lastEnteredMessage;
        }
        else
            MessageTextInput.Message = string.Empty;
    }


    private void HideSelectionAndControlPromptTextVisibility(bool stopKeyboard = false, bool ignoreKeyboardState = false)
    {
        if (stopKeyboard)
            MessageTextInput.BreakInput(hideKeyboard: true);

        // The input field decides whether the prompt is visible. The text area is then shown only
        // when the prompt is hidden, so the two never overlap.
        MessageTextInput.ControlPromptText(ignoreKeyboardState);
        MessageTextInput.Target.gameObject.SetActive(!MessageTextInput.PromptText.gameObject.activeSelf);
    }





    public void ControlInitialVisualElementsStates(InputType inputType)
    {
        SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction() || _setupPromptTextAsMessageIfMessageIsEmpty);

        if (_formPositionByInputTypeWasSet)
            return;

        // Input types other than the two handled here leave the position unchanged, but still mark
        // it as set.
        switch (inputType)
        {
            case InputType.Mobile:
                //даже в случае ввода кастомного текста на мобильной версии, визуально обрезается примерно 2 строчки текста для сообщения, но поскольку по умолчанию мы не полагаемся на кастомный ввод, а пытается использовать для ввода системный кипбоард, то ничего страшного
                //поэтому сразу поднимаем окно вверх на мобильной версии
                this.SetWidgetToUpCenterOfScreen();
                break;

            case InputType.StandaloneOrEditorOrWeb:
                this.SetWidgetToCenterOfScreen();
                break;
        }

        _formPositionByInputTypeWasSet = true;
    }





	


	public void SetWidgetToUpCenterOfScreen()
	{
		// Pivot and both anchors are placed at the parent's top-center, so the Y offset is
		// measured from the top edge. Setting them each time covers a form that was centered
		// earlier.
		this.rectTransform.pivot = new Vector2 (.5f, 1f); //up-center поумолчанию, пишем на случай если ситуация когда откроем форму повторно
			
		this.rectTransform.anchorMin = new Vector2 (.5f, 1f);
		this.rectTransform.anchorMax = new Vector2 (.5f, 1f);//относительно главного окна
			
		this.rectTransform.anchoredPosition = new Vector2 (0, MobileUpAlignmentFormDefaultPositionY);
	}
	
	
	public void SetWidgetToCenterOfScreen()
	{		
		// Pivot and anchors at the parent's center with zero offset puts the form exactly in the
		// middle.
		this.rectTransform.pivot = new Vector2(.5f,.5f);			
		this.rectTransform.anchorMin = new Vector2(.5f,.5f);		
		this.rectTransform.anchorMax = new Vector2(.5f,.5f);
		this.rectTransform.anchoredPosition = new Vector2 (0, 0);
	}




	public void SetEnabledToApplyButton(bool enabled)
	{
        ApplyButtonEnabled = enabled;
	}


	private void ControlEmptyMessageTextByPromptText()
	{
		if (string.IsNullOrEmpty(MessageTextInput.Message) && _setupPromptTextAsMessageIfMessageIsEmpty)
		{
			MessageTextInput.Message = MessageTextInput.PromptText.text;
		}
	}

	private bool MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction()
	{
		// With the rule off, any text passes, including empty text. With the rule on, the text
		// must be non-empty and at least the minimum length. Example with minimum 3: "ab" fails,
		// "abc" passes, and with minimum 0 an empty message still fails.
		if (!_controlApplyButtonEnableByMinSymbolsCount)
			return true;

		if (_controlApplyButtonEnableByMinSymbolsCount && !string.IsNullOrEmpty(MessageTextInput.Message) && MessageTextInput.Message.Length >= _minMessageSymbolsCountToSetApplyButtonToEnabled)
			return true;

		return false;
	}

	/// <summary>
	/// Same check applied to a candidate string, for use while typing, before Message holds the new
	/// text.
	/// </summary>
	private bool MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction(string message)
	{
		if (!_controlApplyButtonEnableByMinSymbolsCount)
			return true;

		if (_controlApplyButtonEnableByMinSymbolsCount && !string.IsNullOrEmpty(message) && message.Length >= _minMessageSymbolsCountToSetApplyButtonToEnabled)
			return true;

		return false;
	}


    private bool _subscribedToInputEvents = false;
    private void SubscribeToInputEvents()
    {
        if (_subscribedToInputEvents)
            return;

        MessageTextInput.InputCompletedByEnterKeyEvent += OnMessageCompleteByEnter;
        MessageTextInput.InputCompletedEvent += OnMessageComplete;
        MessageTextInput.InputCompletedByBreakOrWasCanceledEvent += OnMessageCompleteByBreakOrWasCanceled;
        MessageTextInput.InputOwnerTextControlEvent += ControlMessageMaxSymbolsCount;
        MessageTextInput.EnterKeyPressedEvent += OnKeyboardEnterKeyPressed;

        _subscribedToInputEvents = true;
    }

    private void UnsubscribeFromInputEvents()
    {
        // Removing a handler that was never added is a no-op for C# events, so this is safe to
        // call without a prior subscribe.
        MessageTextInput.InputCompletedByEnterKeyEvent -= OnMessageCompleteByEnter;
        MessageTextInput.InputCompletedEvent -= OnMessageComplete;
        MessageTextInput.InputCompletedByBreakOrWasCanceledEvent -= OnMessageCompleteByBreakOrWasCanceled;
        MessageTextInput.InputOwnerTextControlEvent -= ControlMessageMaxSymbolsCount;
        MessageTextInput.EnterKeyPressedEvent -= OnKeyboardEnterKeyPressed;

        _subscribedToInputEvents = false;
    }


    private string ControlMessageMaxSymbolsCount(FxTextInput sender, string val)
    {
        // Any run of two or more whitespace characters, newlines included, becomes one space. A
        // limit of 0 or less means no truncation. Example with MaxMessageSymbolsCount 5: "a
        // bcdefg" becomes "a bcdefg" and then "a bcd".
        val = Regex.Replace(val, @"\s{2,}", " "); // default only 1 whitespace between words

        if (MaxMessageSymbolsCount > 0 && val.Length > MaxMessageSymbolsCount)
        {
            val = val.Substring(0, MaxMessageSymbolsCount);
        }

        // The returned string is the filtered text passed back to the input's text-control event,
        // and the Apply state is judged on that filtered text.
        SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction(val));

        return val;
    }


    private void OnMessageComplete(FxTextInput sender, string value)
    {
        HideSelectionAndControlPromptTextVisibility();
    }


    private void OnMessageCompleteByBreakOrWasCanceled(FxTextInput sender, string value)
    {
        HideSelectionAndControlPromptTextVisibility();
    }


    private void OnMessageCompleteByEnter(FxTextInput sender, string result, bool enterKeyPressedEmulation)
    {
        HideSelectionAndControlPromptTextVisibility();
        ControlEmptyMessageTextByPromptText();

        // Apply is triggered automatically only if the completed text meets the minimum-length
        // rule. ApplyClicked then runs its own empty-message check.
        MessageTextInput.Message = result;
        SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction());

        if (ApplyButtonEnabled)
            ApplyClicked();
    }


    private void OnKeyboardEnterKeyPressed(FxTextInput sender, string value)
    {
        // Only handled on standalone, editor or web input, and ignored while the field is idle, so
        // an Enter press outside active typing does not submit.
        if (MessageTextInput.GetInputType() != InputType.StandaloneOrEditorOrWeb) // программный эмулируемый нажатием Enter срабатывает на пользовательских клиентах чат, для этих требований пока работает)
            return;

        if (MessageTextInput.GetInputState() == FxTextInputState.Idle)
            return;

        MessageTextInput.Message = value;
        SetEnabledToApplyButton(MessageSymbolsCountMoreEqualThenMinSymbolsCountRestriction());

        if (ApplyButtonEnabled)
            ApplyClicked();
    }
}
