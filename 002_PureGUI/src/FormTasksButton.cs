/*
 * A tasks button form that pulses to draw attention and shows an achievements counter badge. Awake
 * records the initial Y of the text and the badge, and OnButtonStateChange uses these values as
 * the base when the button's visual state changes. While a screenshot is being captured, the badge
 * is hidden and then restored to its last intended visibility.
 */
using UnityEngine;
using PureGUI;

public class FormTasksButton : PureForm
{
	public SpritePulse Pulse;
	public PureButton Button;
	public PureLORLEBEXLabelWidget ButtonText;
	public Callback TasksCallback;

	public PureWidget AchievementsCounterGroup;
	public PureLORLEBEXLabelWidget CounterAchievements;

	// save text and counter group current positions
	private float _buttonTextInitialY;
	private float _counterGroupInitialY;

	/// <summary>
	/// Awake runs before OnEnable, so the base positions exist before any state-change event can
	/// arrive.
	/// </summary>
	void Awake()
	{
		_buttonTextInitialY = ButtonText.Transform.Y;
		_counterGroupInitialY = AchievementsCounterGroup.Transform.Y;
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();
		// The snapshot layer is checked at both subscribe and unsubscribe time, so nothing is
		// attached when no layer exists.
		if (PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += OnSnapShotHandler;
		}
		ButtonText.Text = GlobalConstants.GuiButtons.GoalsText;
		Button.PureWidgetStateChange += OnButtonStateChange;
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		if (PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback -= OnSnapShotHandler;
		}
		Button.PureWidgetStateChange -= OnButtonStateChange;
	}

	public void StartPulse()
	{
		// Pulsing only starts once the tutorial is completed, whereas StopPulse is unconditional.
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			Pulse.StartPulse ();
		}
	}

	public void StopPulse()
	{
		Pulse.StopPulse ();
	}

	void Tasks_PureMessage(object sender)
	{
		Pulse.StopPulse();
		if (TasksCallback != null)
		{
			TasksCallback();
		}
	}

	/// <summary>
	/// Starts at -1 so that the first EnableAchievementsCounter call, even with 0, counts as a
	/// change and decides the pulse.
	/// </summary>
	int achievementsCounter = -1;

	public void SetAchievementsCounter(int counter)
	{
		achievementsCounter = counter;
	}

	/// <summary>
	/// Holds the badge visibility that OnSnapShotHandler restores after a capture. The enable and
	/// disable methods set it too, so a change made mid-capture survives.
	/// </summary>
	private bool m_activeStateBeforeCapture = false;

	public void EnableAchievementsCounter(int counter)
	{
		// The pulse is toggled only on a change. For example, 3 followed by 3 leaves a pulse that
		// a Tasks click stopped still stopped. SetAchievementsCounter can pre-set the value to
		// suppress the pulse on the next call.
		if(counter != achievementsCounter)
		{
			achievementsCounter = counter;
			if (achievementsCounter > 0)
			{
				StartPulse ();
			}
			else
			{
				StopPulse ();
			}
		}
		AchievementsCounterGroup.Active = true;
		m_activeStateBeforeCapture = true;
		CounterAchievements.Text = counter.ToString();
	}

	public void DisableAchievementsCounter()
	{
		achievementsCounter = 0;
		StopPulse();
		AchievementsCounterGroup.Active = false;
		m_activeStateBeforeCapture = false;
	}

	/// <summary>
	/// Moves the button text and its counter group according to the button's new visual state.
	/// </summary>
	private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
	{
		GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(ButtonText, _buttonTextInitialY, AchievementsCounterGroup, _counterGroupInitialY, in_toState);
	}

	private void OnSnapShotHandler(bool m_isCapture)
	{
		// True means a capture is starting, so the current visibility is saved and the badge
		// hidden. False means capture ended or was cleared, so the saved visibility is put back.
		if (m_isCapture)
		{
			m_activeStateBeforeCapture = AchievementsCounterGroup.Active;
			AchievementsCounterGroup.Active = false;
		}
		else
		{
			AchievementsCounterGroup.Active = m_activeStateBeforeCapture;
		}
	}
}
