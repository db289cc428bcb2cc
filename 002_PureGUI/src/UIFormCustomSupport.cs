/*
 * Runs a two-field text dialog. SetupForm fills in the labels and stores a length limit and an
 * optional regex mask for each field. While the user types, each field's text-control handler
 * collapses runs of whitespace, truncates the text and rechecks whether Apply may be enabled.
 * Apply, triggered by the button or by Enter, passes both messages to OnApplyCallback. Input
 * events are subscribed in AfterFormOpened and removed in OnDisable, with a flag that blocks
 * double subscription. OnEnable also sets the form's screen placement once per instance, based on
 * the input type.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class UIFormCustomSupport : UIForm
{
	public UIForm.UIAction OnApplyCallback = new UIForm.UIAction();
	public UIForm.UIAction OnCancelCallback = new UIForm.UIAction();

	public FxText TitleTextSprite;

	public FxText FirstLayoutLabel;
	[InputFieldFilter("filter_chat_message")]
	public FxTextInput FirstLayoutTextInput;
	public FxText SecondLayoutLabel;
	[InputFieldFilter("filter_chat_message")]
	public FxTextInput SecondLayoutTextInput;

	public FX_Btn ApplyButton;
	public FX_Btn CancelButton;

	public UIIconValueCostCounter ButtonIconValueCostCounter;

	/// <summary>
	/// A value of 0 or less turns truncation off; SetupForm defaults to -1.
	/// </summary>
	private int _firstLayoutMaxMessageSymbolsCount;
	private int _secondLayoutMaxMessageSymbolsCount;
	/// <summary>
	/// Null or empty puts no rule on the field. Otherwise the text must be non-empty and match this
	/// pattern for Apply to be enabled.
	/// </summary>
	private string _firstInputFieldApplyButtonEnabledMask;
	private string _secondInputFieldApplyButtonEnabledMask;

	/// <summary>
	/// Y of anchoredPosition when the form is pinned to the top edge with a top pivot; a negative
	/// value lowers it.
	/// </summary>
	public float MobileUpAlignmentFormDefaultPositionY;

	private bool _applyButtonEnabled;

	/// <summary>
	/// Makes ControlInitialVisualElementsStates position the form only on its first run, so later
	/// enables keep any layout changes.
	/// </summary>
	private bool _formPositionByInputTypeWasSet;
	private bool _subscribedToInputEvents;

	public bool ApplyButtonEnabled
	{
		get { return _applyButtonEnabled; }
		// Keeps the flag, the gray look, the style and the interactable state in step.
		private set
		{
			_applyButtonEnabled = value;
			ApplyButton.SetGrayScale(!value);
			ApplyButton.ValidateByStyle();
			ApplyButton.interactable = value;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// The second field's input type decides the placement. Apply is enabled here without
		// checking the masks; AfterFormOpened checks them again.
		ControlInitialVisualElementsStates(SecondLayoutTextInput.GetInputType());
		InputFieldFilter.InitializeFilter(typeof(UIFormCustomSupport), this);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		UnsubscribeFromInputEvents();
	}

	private void OnApplicationPause(bool pause)
	{
		zalleZo.Debug(this, $"OnApplicationPause: {pause}");
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		SubscribeToInputEvents();
		// Rechecks the masks against the current text once the handlers are attached, so the
		// button matches what is in the fields.
		ControlApplyButtonEnabledByMasks(FirstLayoutTextInput.Message, SecondLayoutTextInput.Message);
	}

	public void ApplyClicked()
	{
		string fistLayoutMessage = FirstLayoutTextInput.Message;
		string secondLayoutMessage = SecondLayoutTextInput.Message;
		// Index 0 holds the first field's text and index 1 the second's.
		InvokeUIAction(OnApplyCallback, new UIEventArgsWithObjects(this, new object[] { fistLayoutMessage, secondLayoutMessage }));
	}

	public void CancelClicked()
	{
		InvokeUIAction(OnCancelCallback);
	}

	public void FirstLayoutClicked()
	{
		// Starting input in one field and breaking it in the other keeps a single field in edit
		// mode.
		FirstLayoutTextInput.BeginInput();
		SecondLayoutTextInput.BreakInput(true);
		MapView.PlaySound2D("gui", "text_output");
	}

	public void SecondLayoutClicked()
	{
		FirstLayoutTextInput.BreakInput(true);
		SecondLayoutTextInput.BeginInput();
		MapView.PlaySound2D("gui", "text_output");
	}

	public void SetupForm(string titleText, string applyButtonText, string cancelButtonText, string firstInputFieldLabel, string secondInputFieldLabel, int firstInputFieldMaxSymbolsCount = -1, int secondInputFieldMaxSymbolsCount = -1, string firstInputFieldApplyButtonEnabledMask = null, string secondInputFieldApplyButtonEnabledMask = null)
	{
		TitleTextSprite.text = titleText;
		CancelButton.FxTextProp.text = cancelButtonText;
		// Only the cancel button's look is grayed; its interactable state is not changed here.
		CancelButton.SetGrayScale(true);
		FirstLayoutLabel.text = firstInputFieldLabel;
		SecondLayoutLabel.text = secondInputFieldLabel;
		FirstLayoutTextInput.PromptText.text = GlobalConstants.FormLoginInputConstants.PromptText;
		SecondLayoutTextInput.PromptText.text = GlobalConstants.FormLoginInputConstants.PromptText;

		_firstLayoutMaxMessageSymbolsCount = firstInputFieldMaxSymbolsCount;
		_secondLayoutMaxMessageSymbolsCount = secondInputFieldMaxSymbolsCount;

		ButtonIconValueCostCounter.SetupText(applyButtonText, null);
		ButtonIconValueCostCounter.Show();

		_firstInputFieldApplyButtonEnabledMask = firstInputFieldApplyButtonEnabledMask;
		_secondInputFieldApplyButtonEnabledMask = secondInputFieldApplyButtonEnabledMask;
		// Evaluates the new masks against the existing text right away, so the button state does
		// not lag until the next keystroke.
		ControlApplyButtonEnabledByMasks(FirstLayoutTextInput.Message, SecondLayoutTextInput.Message);
	}

	public void ControlInitialVisualElementsStates(InputType inputType)
	{
		// Starts from enabled; the mask check that runs later may turn it off.
		SetEnabledToApplyButton(true);

		if (_formPositionByInputTypeWasSet)
			return;

		switch (inputType)
		{
			case InputType.Mobile:
				SetWidgetToUpCenterOfScreen();
				break;
			case InputType.StandaloneOrEditorOrWeb:
				SetWidgetToCenterOfScreen();
				break;
		}

		_formPositionByInputTypeWasSet = true;
	}

	public void SetWidgetToUpCenterOfScreen()
	{
		rectTransform.pivot = new Vector2(0.5f, 1);
		rectTransform.anchorMin = new Vector2(0.5f, 1);
		rectTransform.anchorMax = new Vector2(0.5f, 1);

		rectTransform.anchoredPosition = new Vector2(0, MobileUpAlignmentFormDefaultPositionY);
	}

	public void SetWidgetToCenterOfScreen()
	{
		rectTransform.pivot = new Vector2(0.5f, 0.5f);
		rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
		rectTransform.anchorMax = new Vector2(0.5f, 0.5f);

		rectTransform.anchoredPosition = new Vector2(0, 0);
	}

	public void SetEnabledToApplyButton(bool enabled)
	{
		ApplyButtonEnabled = enabled;
	}

	private void SubscribeToInputEvents()
	{
		// AfterFormOpened can run again while the form is still enabled; adding the handlers twice
		// would make one Enter press call ApplyClicked twice.
		if (_subscribedToInputEvents)
			return;

		FirstLayoutTextInput.InputCompletedByEnterKeyEvent += OnFirstLayoutTextCompleteByEnter;
		FirstLayoutTextInput.InputOwnerTextControlEvent += OnFirstLayoutControlMessageMaxSymbolsCount;
		FirstLayoutTextInput.EnterKeyPressedEvent += OnFirstLayoutKeyboardEnterKeyPressed;

		SecondLayoutTextInput.InputCompletedByEnterKeyEvent += OnSecondLayoutTextCompleteByEnter;
		SecondLayoutTextInput.InputOwnerTextControlEvent += OnSecondLayoutControlMessageMaxSymbolsCount;
		SecondLayoutTextInput.EnterKeyPressedEvent += OnSecondLayoutKeyboardEnterKeyPressed;

		_subscribedToInputEvents = true;
	}

	private void UnsubscribeFromInputEvents()
	{
		// Removing a handler that is not attached has no effect on a C# event, so this runs
		// without checking the flag.
		FirstLayoutTextInput.InputCompletedByEnterKeyEvent -= OnFirstLayoutTextCompleteByEnter;
		FirstLayoutTextInput.InputOwnerTextControlEvent -= OnFirstLayoutControlMessageMaxSymbolsCount;
		FirstLayoutTextInput.EnterKeyPressedEvent -= OnFirstLayoutKeyboardEnterKeyPressed;

		SecondLayoutTextInput.InputCompletedByEnterKeyEvent -= OnSecondLayoutTextCompleteByEnter;
		SecondLayoutTextInput.InputOwnerTextControlEvent -= OnSecondLayoutControlMessageMaxSymbolsCount;
		SecondLayoutTextInput.EnterKeyPressedEvent -= OnSecondLayoutKeyboardEnterKeyPressed;

		_subscribedToInputEvents = false;
	}

	private string OnFirstLayoutControlMessageMaxSymbolsCount(FxTextInput sender, string val)
	{
		// Any run of two or more whitespace characters, newlines included, becomes one space. For
		// example, "a␣␣␣b\n\nc" becomes "a b c". A single tab is kept.
		val = Regex.Replace(val, @"\s{2,}", " ");

		// Truncation runs after collapsing, so the limit counts the cleaned text. With a limit of
		// 5, "hello  world" becomes "hello".
		if (_firstLayoutMaxMessageSymbolsCount > 0 && val.Length > _firstLayoutMaxMessageSymbolsCount)
			val = val.Substring(0, _firstLayoutMaxMessageSymbolsCount);

		// Passes the cleaned val rather than reading the field again, so the check matches the
		// text that is returned.
		ControlApplyButtonEnabledByMasks(val, SecondLayoutTextInput.Message);

		return val;
	}

	/// <summary>
	/// Both masks must pass, and empty text fails any mask that is set. With a first mask of ^\d+$
	/// and first text "12a", Apply is disabled whatever the second field holds.
	/// </summary>
	private void ControlApplyButtonEnabledByMasks(string firstLayoutText, string secondLayoutText)
	{
		bool enabled = true;

		if (!string.IsNullOrEmpty(_firstInputFieldApplyButtonEnabledMask))
			enabled = !string.IsNullOrEmpty(firstLayoutText) && Regex.IsMatch(firstLayoutText, _firstInputFieldApplyButtonEnabledMask);

		// The second mask is skipped once the first has already failed.
		if (enabled && !string.IsNullOrEmpty(_secondInputFieldApplyButtonEnabledMask))
			enabled = !string.IsNullOrEmpty(secondLayoutText) && Regex.IsMatch(secondLayoutText, _secondInputFieldApplyButtonEnabledMask);

		SetEnabledToApplyButton(enabled);
	}

	private void OnFirstLayoutTextCompleteByEnter(FxTextInput sender, string result, bool enterKeyPressedEmulation)
	{
		FirstLayoutTextInput.Message = result;
		// Enter only submits when the masks currently allow Apply.
		if (ApplyButtonEnabled)
			ApplyClicked();
	}

	private void OnFirstLayoutKeyboardEnterKeyPressed(FxTextInput sender, string value)
	{
		// This raw-key handler does nothing for other input types, or when the field is
		// deactivated.
		if (FirstLayoutTextInput.GetInputType() != InputType.StandaloneOrEditorOrWeb)
			return;

		if (FirstLayoutTextInput.GetInputState() == FxTextInputState.Deactivated)
			return;

		FirstLayoutTextInput.Message = value;
		if (ApplyButtonEnabled)
			ApplyClicked();
	}

	private string OnSecondLayoutControlMessageMaxSymbolsCount(FxTextInput sender, string val)
	{
		// Applies the same collapse, truncate and recheck steps as the first field, using this
		// field's limit.
		val = Regex.Replace(val, @"\s{2,}", " ");

		if (_secondLayoutMaxMessageSymbolsCount > 0 && val.Length > _secondLayoutMaxMessageSymbolsCount)
			val = val.Substring(0, _secondLayoutMaxMessageSymbolsCount);

		// The first field is read from its Message, and this field's cleaned val is passed in.
		ControlApplyButtonEnabledByMasks(FirstLayoutTextInput.Message, val);

		return val;
	}

	private void OnSecondLayoutTextCompleteByEnter(FxTextInput sender, string result, bool enterKeyPressedEmulation)
	{
		SecondLayoutTextInput.Message = result;

		if (ApplyButtonEnabled)
			ApplyClicked();
	}

	private void OnSecondLayoutKeyboardEnterKeyPressed(FxTextInput sender, string value)
	{
		if (SecondLayoutTextInput.GetInputType() != InputType.StandaloneOrEditorOrWeb)
			return;

		if (SecondLayoutTextInput.GetInputState() == FxTextInputState.Deactivated)
			return;

		SecondLayoutTextInput.Message = value;
		if (ApplyButtonEnabled)
			ApplyClicked();
	}
}
