/*
 * Runs a countdown warning popup. InitializePopup copies the warning parameters and the first
 * button, then starts a timer job whose ControlTime routine advances the progress bar and the
 * remaining-time text about once per real second. When the timer job completes, the caller's query
 * action and then OnFinished are invoked. An optional auto-handler job waits auto_handler_in
 * seconds and then kills the timer job. Disabling the form unhooks and kills the timer, kills the
 * auto-handler and empties the bar.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIFormPopupWarning : UIForm, UIPopupInterface
{
	public UIAction OnFinished = new UIAction();

	public UIAction OnBottomButtonClickedEvent = new UIAction();

	public float UpdateTimeScaleIntervalSeconds = 0.2f;

	private string bottomButtonText = string.Empty;

	private bool bottomButtonVisibility = true;

	[HideInInspector]
	public string BottomButtonAction = string.Empty;

	[HideInInspector]
	public string BottomButtonUrl = string.Empty;

	private string timeText = string.Empty;

	private string titleText = string.Empty;

	private string messageText = string.Empty;

	private UIAction _onActionQuery;

	public FxText TitleTextSprite;

	public FxText MessageTextSprite;

	public FxText TimeTextSprite;

	public UIProgressTileMotionHelper ProgressBarHelper;

	private PopupWarningParam _warningParams;

	public FX_Btn ButtonBottom;

	[HideInInspector]
	public bool BottomButtonDisableBlurscreen;

	private Job timerJob;

	private Job _autoHandlerJob;

	[HideInInspector]
	public string BottomButtonText
	{
		set
		{
			bottomButtonText = value;
			ButtonBottom.FxTextProp.text = bottomButtonText;
		}
		get
		{
			return bottomButtonText;
		}
	}

	public bool BottomButtonVisibility
	{
		set
		{
			bottomButtonVisibility = value;
			((Component)ButtonBottom).gameObject.SetActive(value);
		}
		get
		{
			return bottomButtonVisibility;
		}
	}

	[HideInInspector]
	public string TimeText
	{
		set
		{
			timeText = value;
			TimeTextSprite.text = timeText;
		}
		get
		{
			return timeText;
		}
	}

	[HideInInspector]
	public string TitleText
	{
		set
		{
			titleText = value;
			TitleTextSprite.text = titleText;
		}
		get
		{
			return titleText;
		}
	}

	[HideInInspector]
	protected string MessageText
	{
		set
		{
			messageText = value;
			MessageTextSprite.text = messageText;
		}
		get
		{
			return messageText;
		}
	}

	public void InitializePopup(PopupParameters param, UIAction onActionQuery = null)
	{
		ResetParams();
		// Without warning_param nothing beyond ResetParams happens, and any _warningParams from an
		// earlier call stays in place.
		if (param != null && param.warning_param != null)
		{
			_warningParams = param.warning_param;
			_onActionQuery = onActionQuery;
			if (param.buttons != null && param.buttons.Length > 0)
			{
				PopupButton popupButton = param.buttons[0];
				BottomButtonAction = popupButton.action;
				BottomButtonText = ((!param.localized) ? popupButton.GetButtonText() : popupButton.text);
				BottomButtonUrl = popupButton.url;
				BottomButtonDisableBlurscreen = popupButton.disable_blurscreen;
				BottomButtonVisibility = true;
			}
			else
			{
				BottomButtonVisibility = false;
			}
			// An empty button action or url falls back to the warning's own, so the query action
			// still gets a target when there are no buttons.
			if (string.IsNullOrEmpty(BottomButtonAction))
			{
				BottomButtonAction = param.warning_param.action;
			}
			if (string.IsNullOrEmpty(BottomButtonUrl))
			{
				BottomButtonUrl = param.warning_param.url;
			}
			TitleText = ((!param.localized) ? param.GetTitle() : param.title);
			MessageText = ((!param.localized) ? param.GetDescription() : param.description);
			TimeText = string.Empty;
			// CreateTimerWork does nothing while a timer job is running, so calls from here and
			// from OnEnable never start two.
			CreateTimerWork();
			if (param.auto_handler_in > 0)
			{
				BeginAutoHandlerJob(param.auto_handler_in);
			}
		}
	}

	public bool PopupIsActive()
	{
		return base.isActiveAndEnabled;
	}

	public bool IgnoreBackButton()
	{
		// No state is checked, so the back button is ignored whatever the app state.
		return true;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		CreateTimerWork();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (timerJob != null)
		{
			// The handler is removed before kill, so stopping the job here cannot run
			// TimerJobComplete and raise OnFinished.
			timerJob.jobComplete -= TimerJobComplete;
			timerJob.kill();
		}
		JobHelper.kill_job(_autoHandlerJob);
		ProgressBarHelper.Value = 0f;
	}

	private void InvokePopupExternalAction()
	{
		if (_onActionQuery != null)
		{
			InvokeUIAction(_onActionQuery, new UIEventArgsWithObjects(this, BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen));
		}
	}

	public void BottomButtonClicked()
	{
		InvokePopupExternalAction();
		InvokeUIAction(OnBottomButtonClickedEvent, new UIEventArgsWithObjects(this, BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen));
	}

	private void CreateTimerJob()
	{
		if (timerJob != null)
		{
			timerJob.kill();
		}
		timerJob = new Job(ControlTime());
		timerJob.jobComplete += TimerJobComplete;
	}

	private void ReleaseTimerJob()
	{
		// Dropping the reference means later is_running checks see no timer job.
		timerJob.jobComplete -= TimerJobComplete;
		timerJob = null;
	}

	private void TimerJobComplete(bool complete)
	{
		ReleaseTimerJob();
		// OnFinished gets the warning's own action and url with blurscreen off. The query action
		// instead gets the bottom button values, which fall back to the warning's.
		string action = string.Empty;
		string url = string.Empty;
		if (_warningParams != null)
		{
			action = _warningParams.action;
			url = _warningParams.url;
		}
		InvokePopupExternalAction();
		InvokeUIAction(OnFinished, new UIEventArgsWithObjects(this, action, url, false));
	}

	private IEnumerator ControlTime()
	{
		float startTime = Time.realtimeSinceStartup;
		// A missing or non-positive total_time logs a warning and ends the routine at once, which
		// also avoids dividing by zero below.
		if (_warningParams == null || _warningParams.total_time <= 0f)
		{
			zalleZo.Warn(this, "warningParams == null");
			yield break;
		}
		// Starts from the already elapsed current_time. With total_time 60 and current_time 15,
		// the bar starts at 0.25 and the text at 45 seconds.
		float percentage = Mathf.Clamp01((float)_warningParams.current_time / (float)_warningParams.total_time);
		float currentTime = _warningParams.current_time;
		SetProgressText(_warningParams.total_time - currentTime);
		ProgressBarHelper.Value = percentage;
		while (currentTime < _warningParams.total_time)
		{
			if (_warningParams == null)
			{
				zalleZo.Warn(this, "warningParams == null");
				break;
			}
			float delta = Time.realtimeSinceStartup - startTime;
			// The display moves only once more than one real second has built up, and then by the
			// whole measured delta, so a 3.5-second stall advances it 3.5 seconds in one step.
			if (delta > 1f)
			{
				currentTime += delta;
				percentage = currentTime / _warningParams.total_time;
				SetProgressText(_warningParams.total_time - currentTime);
				ProgressBarHelper.Value = percentage;
				startTime = Time.realtimeSinceStartup;
			}
			yield return null;
		}
	}

	private void SetProgressText(float seconds)
	{
		// A negative remainder from overshooting the total shows as zero; the value is truncated
		// to whole seconds.
		if (seconds < 0f)
		{
			seconds = 0f;
		}
		TimeText = FormUtility.FormatSeconds((int)seconds, false, true);
	}

	private void BeginAutoHandlerJob(int delay)
	{
		JobHelper.kill_job(_autoHandlerJob);
		// No completion handler is attached; this job's only effect is killing the timer job when
		// its delay ends.
		_autoHandlerJob = new Job(AutoHandlerRoutine(delay));
	}

	private IEnumerator AutoHandlerRoutine(int delay)
	{
		float clickAt = Time.realtimeSinceStartup + (float)delay;
		while (Time.realtimeSinceStartup < clickAt)
		{
			yield return null;
		}
		JobHelper.kill_job(timerJob);
	}

	private void ResetParams()
	{
		// Leaves _warningParams, the jobs and the displayed texts untouched.
		_onActionQuery = null;
		BottomButtonAction = string.Empty;
		BottomButtonUrl = string.Empty;
		BottomButtonDisableBlurscreen = false;
	}

	private void CreateTimerWork()
	{
		if (_warningParams != null && !JobHelper.is_running(timerJob))
		{
			CreateTimerJob();
		}
	}
}
