/*
 * Settings button form. Awake records the label's starting Y before any state change can move it.
 * While the form is enabled, the label is localized and each visual-state change of the button
 * passes that baseline and the new state to SetupButtonTextYPosition, which places the label.
 * Clicks go to SettingButtonClickedCallback.
 */
using PureGUI;
public class FormSettingsButton : PureForm
{
	public Callback SettingButtonClickedCallback;

	public PureButton Button;
	public PureLORLEBEXLabelWidget ButtonText;

	float _buttonTextInitialY;

	void Awake()
	{
		// Awake runs before OnEnable, so this baseline is taken from the label's untouched
		// position.
		_buttonTextInitialY = ButtonText.Transform.Y;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Button.PureWidgetStateChange += OnButtonStateChange;
        ButtonText.Text = GlobalConstants.GuiButtons.SettingsText;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Button.PureWidgetStateChange -= OnButtonStateChange;
	}

	void OnSettingsButtonClicked_PureMessage(object sender)
	{
		if (SettingButtonClickedCallback != null)
			SettingButtonClickedCallback();
	}

	void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
	{
		GlobalConstants.GuiButtons.SetupButtonTextYPosition(ButtonText, _buttonTextInitialY, in_toState);
	}
}
