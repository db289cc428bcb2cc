/*
 * Shows the ranks button, which runs `RanksButtonCallback` on click and shifts its label
 * vertically as the button's visual state changes, relative to the label's starting Y.
 */
using PureGUI;
using UnityEngine;

public class FormRanksButton : PureForm
{
	public Callback RanksButtonCallback;
	public PureButton Button;
	public PureLORLEBEXLabelWidget ButtonText;
    float _buttonTextInitialY;

	void Awake()
	{
		// Captured in `Awake`, before any state change can move the label, so every offset is
		// applied to the original position.
		_buttonTextInitialY = ButtonText.Transform.Y;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		ButtonText.Text = GlobalConstants.GuiButtons.ChartText;
		// Subscribing on enable and unsubscribing on disable keeps exactly one subscription per
		// enabled period.
		Button.PureWidgetStateChange += OnButtonStateChange;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Button.PureWidgetStateChange -= OnButtonStateChange;
	}

	private void RanksClicked_PureMessage(object sender) 
	{
		if (RanksButtonCallback != null)
			RanksButtonCallback();
	}

    private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        GlobalConstants.GuiButtons.SetupButtonTextYPosition(ButtonText, _buttonTextInitialY, in_toState);
	}
}
