/*
 * A dialog that serves as a login input box or as a plain or error message box. Callers set its
 * text through ApplyParams or the public string fields, and UpdateWidgets copies those strings
 * into the visible widgets. ViewMode switches which elements are shown. Button clicks and input
 * box presses raise actions that carry HandlerName and the stored Params, and an application pause
 * raises OnPaused with the pause flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFormLoginInput : UIForm
{
	public enum Mode
	{
		LoginInput,
		MessageBox,
		MessageBoxError
	}

	public UIAction OnOkCallback = new UIAction();

	public UIAction OnLaterCallback = new UIAction();

	public UIAction InputComplete = new UIAction();

	public UIAction EnterKeyPressedMessageMode = new UIAction();

	public UIAction OnInputBoxPressedCallback = new UIAction();

	public UIAction OnCloseForm = new UIAction();

	public UIAction OnPaused = new UIAction();

	[HideInInspector]
	public bool StartInputOnEnable;

    [HideInInspector]
    public string TitleWidgetText = string.Empty;

    [HideInInspector]
    public string InputBoxLabelText = string.Empty;

    [HideInInspector]
    public string LoginWidgetText = string.Empty;

    [HideInInspector]
    public string ErrorWidgetText = string.Empty;

    public FxText TitleText;

    public FxText InputBoxLabel;

    public FxTextInput InputMessage;

    public FxText ErrorMessageText;

    public Image InputBox;

    [HideInInspector]
    public string UnderInputBoxWidgetText = string.Empty;

    public FxText UnderInputBoxText;

    public FxText InfoAboveInputBoxText;

    public Image TitleNormalSprite;

    public Image TitleErrorSprite;

    [HideInInspector]
    public string ButtonWidgetText = "Ok";

    [HideInInspector]
    public string LaterButtonWidgetText = "Later";

    public FX_Btn OkButton;

    public FX_Btn LaterButton;

    [HideInInspector]
    public string PromptText = string.Empty;

    public float WindowTopOffset;

    private Mode _viewMode;

    [HideInInspector]
    public Dictionary<string, object> Params = new Dictionary<string, object>();

    [HideInInspector]
    public string HandlerName = string.Empty;

	public Mode ViewMode
	{
		get
		{
			return _viewMode;
		}
		// Every assignment, even of the same mode, runs SetupViewMode again, which also re-enables
		// the Ok button.
		set
		{
			_viewMode = value;
			SetupViewMode(value);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The Later button starts grayed out.
		LaterButton.SetGrayScale(true);
	}

	/// <summary>
	/// The localized label, button and later texts replace any values given through ApplyParams
	/// each time the form is enabled. Input starts automatically only when StartInputOnEnable is
	/// set and the mode is LoginInput.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		InputBoxLabelText = GlobalConstants.FormLoginInputConstants.InputTextBoxLabel;
		ButtonWidgetText = GlobalConstants.FormLoginInputConstants.ButtonText;
		LaterButtonWidgetText = GlobalConstants.FormLoginInputConstants.LaterButtonText;
		InfoAboveInputBoxText.text = GlobalConstants.FormLoginInputConstants.InfoTextAboveInputBox;
		UpdateWidgets();
		if (StartInputOnEnable && ViewMode == Mode.LoginInput)
		{
			InputMessage.BeginInput();
		}
	}

	private void OnApplicationPause(bool pause)
	{
		zalleZo.Debug(this, string.Format("OnApplicationPause: {0}", pause));
		InvokeUIAction(OnPaused, new UIEventArgsWithObj(this, pause));
	}

	public void OkButtonClicked()
	{
		InvokeUIAction(OnOkCallback, new UIEventArgsWithObjects(this, HandlerName, Params));
	}

	public void LaterButtonClicked()
	{
		InvokeUIAction(OnLaterCallback, new UIEventArgsWithObjects(this, HandlerName, Params));
	}

	private void OnInputBoxPressed(object sender)
	{
		InvokeUIAction(OnInputBoxPressedCallback, new UIEventArgsWithObjects(this, HandlerName, Params));
	}

	public void UpdateWidgets()
	{
		TitleText.text = TitleWidgetText;
		InputBoxLabel.text = InputBoxLabelText;
		InputMessage.Message = LoginWidgetText;
		ErrorMessageText.text = ErrorWidgetText;
		OkButton.FxTextProp.text = ButtonWidgetText;
		LaterButton.FxTextProp.text = LaterButtonWidgetText;
		UnderInputBoxText.text = UnderInputBoxWidgetText;
		InputMessage.PromptText.text = PromptText;
	}

	/// <summary>
	/// Each call replaces Params with a new dictionary holding every entry, recognised or not; keys
	/// that aren't recognised are only stored. The widgets refresh once, after all entries are
	/// read.
	/// </summary>
	public void ApplyParams(Dictionary<string, object> params_)
	{
		Params = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> item in params_)
		{
			if (item.Key == "title")
			{
				TitleWidgetText = item.Value.ToString();
			}
			if (item.Key == "label")
			{
				InputBoxLabelText = item.Value.ToString();
			}
			if (item.Key == "description")
			{
				LoginWidgetText = item.Value.ToString();
			}
			if (item.Key == "info_message")
			{
				ErrorWidgetText = item.Value.ToString();
			}
			if (item.Key == "under_input_box_message")
			{
				UnderInputBoxWidgetText = item.Value.ToString();
			}
			if (item.Key == "button")
			{
				ButtonWidgetText = item.Value.ToString();
			}
			if (item.Key == "later")
			{
				LaterButtonWidgetText = item.Value.ToString();
			}
			if (item.Key == "on_button")
			{
				HandlerName = item.Value.ToString();
			}
			if (item.Key == "prompt")
			{
				PromptText = item.Value.ToString();
			}
			if (item.Key == "input_on_enable")
			{
                // A value that fails to parse as a bool sets StartInputOnEnable to false.
                bool.TryParse(item.Value.ToString(), out StartInputOnEnable);
			}
			Params.Add(item.Key, item.Value);
		}
		UpdateWidgets();
	}

	public void SetWidgetToUpCenterOfScreen()
	{
        // Anchors the form to its parent's top edge at its current height, then moves it down by
        // half that height plus WindowTopOffset; for example, height 400 and offset 20 give Y
        // -220.
        rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, rectTransform.rect.height);
        rectTransform.anchoredPosition = new Vector2(0f, -rectTransform.rect.height / 2f - WindowTopOffset);
	}

	public void GoToDisabledOkButtonState()
	{
		OkButton.SetGrayScale(true);
	}

	public void GoToEnabledOkButtonState()
	{
		OkButton.SetGrayScale(false);
	}

	public void ControlInitialVisualElementsStates(InputType inputType)
	{
		// Both input types start with the Ok button disabled, and only Mobile also moves the form
		// to the top. Any other value changes nothing.
		switch (inputType)
		{
		case InputType.Mobile:
			SetWidgetToUpCenterOfScreen();
			GoToDisabledOkButtonState();
			UpdateWidgets();
			break;
		case InputType.StandaloneOrEditorOrWeb:
			GoToDisabledOkButtonState();
			UpdateWidgets();
			break;
		}
	}

	private void SetBackTitleSprite(bool error)
	{
		TitleNormalSprite.gameObject.SetActive(!error);
		TitleErrorSprite.gameObject.SetActive(error);
	}

	private void SetupViewMode(Mode mode)
	{
		// Every optional part is hidden first, so each mode turns on only what it needs. The Later
		// button stays visible only in LoginInput, and the Ok button is re-enabled in every mode.
		InputBox.gameObject.SetActive(false);
		SetBackTitleSprite(false);
		InputBoxLabel.gameObject.SetActive(false);
		UnderInputBoxText.gameObject.SetActive(false);
		ErrorMessageText.gameObject.SetActive(false);
		LaterButton.gameObject.SetActive(true);
		switch (mode)
		{
		case Mode.LoginInput:
			InputBox.gameObject.SetActive(true);
			InputBoxLabel.gameObject.SetActive(true);
			UnderInputBoxText.gameObject.SetActive(true);
			break;
		case Mode.MessageBoxError:
			SetBackTitleSprite(true);
			LaterButton.gameObject.SetActive(false);
			ErrorMessageText.gameObject.SetActive(true);
			break;
		case Mode.MessageBox:
			LaterButton.gameObject.SetActive(false);
			ErrorMessageText.gameObject.SetActive(true);
			break;
		}
		GoToEnabledOkButtonState();
	}
}
