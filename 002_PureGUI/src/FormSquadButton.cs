/*
 * A squad button with an unread-message badge and a pulse effect. UpdateMessagesCounter shows the
 * badge for positive counts and starts the pulse when the count changes; zero or less hides the
 * badge and stops the pulse. Clicking stops the pulse and calls SquadCallback. While enabled, the
 * form hides the badge during screenshot capture, restores it afterwards and repositions text and
 * badge on button state changes using Y values recorded in Awake.
 */
using UnityEngine;

using PureGUI;

public class FormSquadButton : PureForm
{
	public SpritePulse Pulse;
	
	public PureButton SquadButton;
	public PureLORLEBEXLabelWidget ButtonText;
		
	public Callback SquadCallback;
	
	public PureWidget MessagesCounterGroup;
	public PureLORLEBEXLabelWidget CounterMessages;

	/// <summary>
	/// The last positive count shown, reset to 0 when the badge is disabled; the pulse is restarted
	/// only when a new count differs from it.
	/// </summary>
	private int messagesCounter = 0;
	
	private float _buttonTextInitialY;
	private float _counterGroupInitialY;

#region Squad button colors
	public exSpriteFontStyle NormalFontStyle;
	public exSpriteFontStyle GrayFontStyle;

	private MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM _currentState = MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM.DEFAULT_STATE;
#endregion

	/// <summary>
	/// The badge visibility to restore after a capture; the counter methods also update it, so a
	/// count change during a capture shows up on restore.
	/// </summary>
	private bool m_activeStateBeforeCapture = false;	
	
	void Awake()
	{
		_buttonTextInitialY = ButtonText.Transform.Y;
		_counterGroupInitialY = MessagesCounterGroup.Transform.Y;
	}

	
	protected override void OnEnable() 
	{
		base.OnEnable();

		if (PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += OnSnapShotHandler;
		}
		
		ButtonText.Text = GlobalConstants.GuiButtons.SquadText;
		
		SquadButton.PureWidgetStateChange+= OnButtonStateChange;
	}

	protected override void OnDisable() 
	{
		base.OnDisable();

		if (PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback -= OnSnapShotHandler;
		}
		
		SquadButton.PureWidgetStateChange-= OnButtonStateChange;
	}
			
	public void StartPulse()
	{
        // The pulse starts only once the tutorial is completed.
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
		    Pulse.StartPulse();
	}
	
	public void StopPulse()
	{
		Pulse.StopPulse();
	}
	
	void Squad_PureMessage(object sender)
	{
		Pulse.StopPulse();
		if (SquadCallback!=null)
			SquadCallback();
	}
	
	public void UpdateMessagesCounter(int counter)
	{		
		if (counter <= 0)
		{
			DisableMessagesCounter();
			return;
		}
		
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
		// Counts up to 19 are shown as digits, and 20 or more show the exclamation string.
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
		GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(ButtonText, _buttonTextInitialY, MessagesCounterGroup, _counterGroupInitialY, in_toState);
	}

#region Squad button colors

	public void SetSquadButtonColor(MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM state)
	{
		// Repeated calls with the same state return early, and states not listed are treated like
		// DEFAULT_STATE.
		if (_currentState == state)
			return;
		
		_currentState = state;
		
		switch (_currentState)
		{
		case MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM.DEFAULT_STATE:
			SquadButton.SetGrayscalesValueForStates(false);
			ButtonText.FontStyle = NormalFontStyle;
			break;
		case MainBuilderTool.BTN_VISUAL_GREY_STATE_ENUM.GREY_STATE:
			SquadButton.SetGrayscalesValueForStates(true);			
			ButtonText.FontStyle = GrayFontStyle;
			break;
		default:
			SquadButton.SetGrayscalesValueForStates(false);			
			ButtonText.FontStyle = NormalFontStyle;
			break;
		}
	}
#endregion

	private void OnSnapShotHandler(bool m_isCapture)
	{
		if (m_isCapture)
		{
			m_activeStateBeforeCapture = MessagesCounterGroup.Active;
			
			MessagesCounterGroup.Active = false;
		}
		else
		{
			MessagesCounterGroup.Active = m_activeStateBeforeCapture;
		}
	}
}
