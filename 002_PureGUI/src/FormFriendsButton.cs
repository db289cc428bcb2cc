/*
 * Runs the friends button: OnEnable sets the FriendsText caption, and a press calls
 * FriendsCallback when it is set. On each visual state change, the label's starting Y, captured in
 * Awake, is passed with the new state to GlobalConstants.GuiButtons.SetupButtonTextYPosition. The
 * state handler is attached in OnEnable and removed in OnDisable.
 */
using PureGUI;
using UnityEngine;

public class FormFriendsButton : PureForm
{
    public Callback FriendsCallback;
    public PureButton Button;
    public PureLORLEBEXLabelWidget ButtonText;
    
    private float _buttonTextInitialY;

    public FormFriendsButton()
    {
    }

    void Awake()
    {
        _buttonTextInitialY = ButtonText.Transform.Y;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        ButtonText.Text = GlobalConstants.GuiButtons.FriendsText;
        Button.PureWidgetStateChange += OnButtonStateChange;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Button.PureWidgetStateChange -= OnButtonStateChange;
    }

    private void Friends_PureMessage(object sender)
    {
        if (FriendsCallback != null)
        {
            FriendsCallback();
        }
    }

    private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        GlobalConstants.GuiButtons.SetupButtonTextYPosition(ButtonText, _buttonTextInitialY, in_toState);
    }
}
