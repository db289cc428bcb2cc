/*
 * A dialog that works either as a text-input prompt or as a plain or error message box, filled
 * from a parameter dictionary. ApplyParams copies the known keys into the text fields, keeps every
 * pair, and then refreshes the labels. The OK and Later callbacks receive those pairs together
 * with the handler name. Setting ViewMode shows or hides the input box, the Later button and the
 * title variant, and it always re-enables OK. OnEnable loads the localized label and button texts,
 * hides the prompt outside input mode, and pushes all texts to the labels.
 */
using UnityEngine;
using System.Collections.Generic;
using PureGUI;

public class FormLoginInput : PureForm 
{
	public PureLORLEBEXLabelWidget  	TitleSprite;
	public PureLORLEBEXLabelWidget  	InputBoxLabelSprite;

	public PureLORLEBEXLabelWidget  	MessageLbl;
	public PureLORLEBEXLabelWidget  	ErrorMessageSprite;
	public PureLORLEBEXLabelWidget  	ButtonSprite;
	public PureLORLEBEXLabelWidget  	LaterSprite;

	public PureSprite			InputBoxSprite;
	public PureLORLEBEXLabelWidget	PromptTextSprite;
	public PureLORLEBEXLabelWidget	UnderInputBoxTextSprite;

	public PureSprite			TitleNormalSprite;
	public PureSprite			TitleErrorSprite;

	public PureButton 			OkButton;
	public PureButton 			LaterButton;

	public FormLoginInputCursor Cursor;

	public exSpriteFontStyle	WhiteFontStyle;
	public exSpriteFontStyle	GreenFontStyle;

	/// <summary>
	/// Two-button offset: OK is placed at +value and Later at -value, so the buttons mirror each
	/// other around the center.
	/// </summary>
	public int					ButtonsTransformMirrorX;	
	
	[HideInInspector] public string  TitleWidgetText		= string.Empty;
	[HideInInspector] public string  InputBoxLabelText		= string.Empty;

	public string					 LoginWidgetText		= string.Empty;
	public string					 ErrorWidgetText		= string.Empty;
	public string					 UnderInputBoxWidgetText = string.Empty;
	public string 					 ButtonWidgetText		= "Ok";
	public string					 LaterButtonWidgetText	= "Later";
	public string					 PromptText 			= string.Empty;

	/// <summary>
	/// A copy of the last ApplyParams input, handed back whole to OnOkCallback and OnLaterCallback.
	/// </summary>
	[HideInInspector] public Dictionary < string, object > Params = new Dictionary < string, object> ();
	/// <summary>
	/// Set from the "on_button" key and passed as the first argument to both callbacks.
	/// </summary>
	[HideInInspector] public string					HandlerName	= string.Empty;
	
	public 			CallbackStrDict		OnOkCallback;
	public 			CallbackStrDict		OnLaterCallback;
	public 			OnInputCompleted	InputComplete;
	public 			Callback			OnInputBoxPressedCallback;
	public 			Callback			OnCloseForm;
	public 			CallbackB			OnPaused;
							  
	
	bool 			_selected 			= false;
	Mode			_viewMode;
	private bool	_buttonTextSubscribed;

	public bool Selected
	{
		get { return _selected; }
		set
		{
			_selected = value;
			// The placeholder prompt shows only when the box isn't selected, the form is in
			// LoginInput mode and the description label is empty.
			PromptTextSprite.Active = !value && (ViewMode == Mode.LoginInput) && string.IsNullOrEmpty(MessageLbl.Text);
		}
	}

	void Awake()
	{
		// The flag keeps the four OK-button handlers from being added a second time.
		if (!_buttonTextSubscribed) 
		{
			// Pressing dims the OK label to 0.7 alpha. Hover dims it only while the button's
			// active-state object is shown. Leaving or clicking restores full alpha. The RGB
			// values are kept.
			OkButton.Actived += OnButtonDown;
			OkButton.Hover += OnButtonHover;
			OkButton.Out += OnButtonUp;
			OkButton.Clicked += OnButtonUp;
			_buttonTextSubscribed = true;
		}

		InputBoxSprite.Clicked += OnInputBoxPressed;
	}
	
	void OnButtonHover(object sender)
	{
		if (OkButton.ActiveState.gameObject.activeSelf)
			ButtonSprite.Color = new Color(ButtonSprite.Color.r, ButtonSprite.Color.g, ButtonSprite.Color.b, 0.7f);
	}
	
	void OnButtonUp(object obj)
	{
		ButtonSprite.Color = new Color(ButtonSprite.Color.r, ButtonSprite.Color.g, ButtonSprite.Color.b, 1.0f);
	}

	void OnButtonDown(object obj)
	{
		ButtonSprite.Color = new Color(ButtonSprite.Color.r, ButtonSprite.Color.g, ButtonSprite.Color.b, 0.7f);
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// These localized texts overwrite anything ApplyParams set for the label and the two
		// buttons before the form was enabled.
		InputBoxLabelText  = GlobalConstants.FormLoginInputConstants.InputTextBoxLabel;
		ButtonWidgetText = GlobalConstants.FormLoginInputConstants.ButtonText;
		LaterButtonWidgetText = GlobalConstants.FormLoginInputConstants.LaterButtonText;
		if (ViewMode != Mode.LoginInput)
		{
			HidePrompt();
		}
		UpdateWidgets();
	}
	
	public void SetPrompt( string value)
	{
		PromptText = value;
		PromptTextSprite.Text = PromptText;
	}
	
	/// <summary>
	/// Forwards Unity's pause and resume notification to OnPaused with the pause flag.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if(OnPaused != null )
			OnPaused(pause);
	}
	
	/// <summary>
	/// Without a prior ApplyParams call, the handler name is empty and Params holds no entries.
	/// </summary>
	void Ok_PureMessage(object sender) 
	{
		if(OnOkCallback != null )
			OnOkCallback(HandlerName, Params);
	}
	
	void Later_PureMessage(object sender) 
	{ 
		if(OnLaterCallback != null )
			OnLaterCallback(HandlerName, Params);
	}
	
	void OnInputBoxPressed(object sender) 
	{
		if( OnInputBoxPressedCallback != null )
			OnInputBoxPressedCallback();
	}
	
	
	public override void UpdateWidgets()
	{
		base.UpdateWidgets();
		
		TitleSprite.Text 			= TitleWidgetText;
		InputBoxLabelSprite.Text	= InputBoxLabelText;
		
		MessageLbl.Text 			= LoginWidgetText;		
		ErrorMessageSprite.Text 	= ErrorWidgetText;
		ButtonSprite.Text			= ButtonWidgetText;
		LaterSprite.Text			= LaterButtonWidgetText;
		UnderInputBoxTextSprite.Text= UnderInputBoxWidgetText;
		PromptTextSprite.Text		= PromptText;
	}
	
	public void ApplyParams( Dictionary < string, object > params_)
	{
		// Params is replaced rather than merged, so keys from an earlier call don't carry over.
		// Unrecognized keys are still stored and passed on to the callbacks.
		Params = new Dictionary < string, object> ();
		
		foreach (string key in params_.Keys)
		{
			if ( key == "title")
				TitleWidgetText = params_[key].ToString();
	
			if ( key == "label")
				InputBoxLabelText = params_[key].ToString();
			
			if ( key == "description")
				LoginWidgetText = params_[key].ToString();
			
			if ( key == "info_message")
				ErrorWidgetText = params_[key].ToString();
			
			if ( key == "under_input_box_message")
				UnderInputBoxWidgetText = params_[key].ToString();

			if ( key == "button")
				ButtonWidgetText = params_[key].ToString();
			
			if ( key == "later")
				LaterButtonWidgetText = params_[key].ToString();

			if ( key == "on_button")
				HandlerName = params_[key].ToString();
			
			Params.Add(key, params_[key]);
		}
	 
		UpdateWidgets();
	}
	
	public void SetWidgetToUpCenterOfScreen()
	{
		PureTransform pTrans = gameObject.GetComponent<PureTransform> (); 
		
		// Sets the widget's Y to the negated height of this object's PureTransform, then updates
		// that transform.
		Widget.Transform.Y = -pTrans.Height;

		pTrans.UpdateTransform();
	}

	public void GoToDisabledOkButtonState()
	{
		OkButton.Enabled = false;
		ButtonSprite.FontStyle = WhiteFontStyle;
	}
	
	public void GoToEnabledOkButtonState()
	{
		OkButton.Enabled = true;
		ButtonSprite.FontStyle = GreenFontStyle;
	}

	public void HideLaterButtonAndSetUpToCenterOkButton()
	{
		LaterButton.Active = false;
		// Centers OK at X 0 while the Later button is hidden.
		OkButton.Transform.X = 0;
		OkButton.Transform.UpdateTransform();
	}

	public void ShowLaterButtonAndSetUpButtons()
	{
		LaterButton.Active = true;
		OkButton.Transform.X =  ButtonsTransformMirrorX;
		LaterButton.Transform.X = -ButtonsTransformMirrorX;
		OkButton.Transform.UpdateTransform();
	}
		
	/// <summary>
	/// Resets the layout to two buttons with OK disabled for both listed input types. The Mobile
	/// path also repositions the widget first. Any other input type only gets the button positions
	/// and transform updates.
	/// </summary>
	public void ControlInitialVisualElementsStates(InputString.InputType inputType)
	{
		if (!LaterButton.Active)
			LaterButton.Active = true;

		OkButton.Transform.X =  ButtonsTransformMirrorX;
		LaterButton.Transform.X = -ButtonsTransformMirrorX;

		switch (inputType)
		{
			case InputString.InputType.Mobile:
				SetWidgetToUpCenterOfScreen();
				GoToDisabledOkButtonState();
				UpdateWidgets();
				break;
			case InputString.InputType.StandaloneOrEditorOrWeb:
				GoToDisabledOkButtonState();
				UpdateWidgets();
				break;
		}
		
		OkButton.Transform.UpdateTransform();
		LaterButton.Transform.UpdateTransform();
	}

	private void SetupViewMode(Mode mode)
	{
		switch (mode)
		{
			case Mode.LoginInput:
				ShowLaterButtonAndSetUpButtons();
				InputBoxSprite.Active = true;
				TitleErrorSprite.Active = false;
				TitleNormalSprite.Active = true;
				InputBoxLabelSprite.Active = true;
				UnderInputBoxTextSprite.Active = true;
				break;
			case Mode.MessageBox:
				HideLaterButtonAndSetUpToCenterOkButton();
				InputBoxSprite.Active = false;
				TitleErrorSprite.Active = false;
				TitleNormalSprite.Active = true;
				InputBoxLabelSprite.Active = false;
				UnderInputBoxTextSprite.Active = false;
				HidePrompt();
				break;
			case Mode.MessageBoxError:
				HideLaterButtonAndSetUpToCenterOkButton();
				InputBoxSprite.Active = false;
				TitleErrorSprite.Active = true;
				TitleNormalSprite.Active = false;
				InputBoxLabelSprite.Active = false;
				UnderInputBoxTextSprite.Active = false;
				HidePrompt();
				break;
		}
		// Every mode ends with OK enabled, which undoes the disabled state set by
		// ControlInitialVisualElementsStates.
		GoToEnabledOkButtonState();
	}

	public void HidePrompt()
	{
		PromptTextSprite.Active = false;
	}

	public Mode ViewMode
	{
		get { return _viewMode; }
		set 
		{ 
			_viewMode = value; 
			// The layout is reapplied on every assignment, even when the mode is unchanged.
			SetupViewMode(value);
		}
	}
	
	public enum Mode 
	{
		LoginInput,
		MessageBox,
		MessageBoxError
	}
}
