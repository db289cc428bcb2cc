/*
 * Runs the campaign (missions) button. Clicks are passed to CampaignCallback, and a message-count
 * badge also starts the button pulse. The label moves as the button changes visual state. While
 * the snapshot layer captures a screenshot the badge is hidden, then restored, so each badge
 * change also records the intended visibility in m_activeStateBeforeCapture.
 */
using UnityEngine;
using PureGUI;

public class FormCampaignButton : PureForm
{
	#region Public fields

	public Callback CampaignCallback;

    public PureButton Button = null;
    public PureLORLEBEXLabelWidget ButtonText;
    public SpritePulse Pulse;
	public PureWidget MessagesCounterGroup;
	public PureLORLEBEXLabelWidget CounterMessages;

	#endregion
	private int messagesCounter = 0;

	#region Private fields

    /// <summary>
    /// Read in Awake, before any state change moves the label; it is the base for each state's
    /// label position.
    /// </summary>
    private float _buttonTextInitialY;

	#endregion
    /// <summary>
    /// Badge visibility to restore when a screenshot is cleared.
    /// </summary>
    private bool m_activeStateBeforeCapture;
	#region Pure API

	private void Awake()
	{
		_buttonTextInitialY = ButtonText.Transform.Y;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

        // Subscribes only if the snapshot layer exists at enable time.
        if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += OnSnapShotHandler;
        }

        ButtonText.Text = GlobalConstants.GuiButtons.MissionsText;
        Button.PureWidgetStateChange += OnButtonStateChange;
    }

	protected override void OnDisable()
	{
		base.OnDisable();

        if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback -= OnSnapShotHandler;
        }

        Button.PureWidgetStateChange -= OnButtonStateChange;
    }

	private void Campaign_PureMessage(System.Object sender)
	{
		if (CampaignCallback != null)
			CampaignCallback();
	}

	#endregion

	#region Public API

	public void StartPulse()
	{
		// Pulsing stays off until the tutorial is completed.
		if (ClassSingleton<LibModel>.get.TutorialCompleted()) {
			Pulse.StartPulse();
		}
	}

	public void StopPulse()
	{
		Pulse.StopPulse();
	}

	public void UpdateMessagesCounter(int counter)
	{
	    // A count of zero or less hides the badge and stops the pulse.
	    if(counter <= 0)
	    {
	        DisableMessagesCounter();
	        return;
	    }

	    // The pulse restarts only when the count changes, so repeated updates with the same count
	    // leave it as it is.
	    if (counter != messagesCounter)
	    {
	        messagesCounter = counter;
	        if (messagesCounter > 0)
	        {
	            StartPulse();
	        }
	        else
	        {
	            StopPulse();
	        }
	    }

	    MessagesCounterGroup.Active = true;
	    m_activeStateBeforeCapture = true;
	    // Counts up to 19 show as digits; 20 and above show the exclamation sign.
	    CounterMessages.Text = counter <= 19 ? counter.ToString() : GlobalConstants.DialogStrings.SignExclamation;
	}

	private void DisableMessagesCounter()
	{
	    messagesCounter = 0;
	    StopPulse();
	    MessagesCounterGroup.Active = false;
	    m_activeStateBeforeCapture = false;
	}


    private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        GlobalConstants.GuiButtons.SetupButtonTextYPosition(ButtonText, _buttonTextInitialY, in_toState);
    }
	#endregion
	private void OnSnapShotHandler(bool m_isCapture)
    {
        // On capture the current badge visibility is saved and the badge hidden; on clear the
        // saved visibility is restored.
        if (m_isCapture)
        {
            m_activeStateBeforeCapture = MessagesCounterGroup.Active;
            MessagesCounterGroup.Active = false;
        }else
        {
            MessagesCounterGroup.Active = m_activeStateBeforeCapture;
        }
    }
}
