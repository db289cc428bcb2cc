/*
 * Runs the squad-war opponent search screen: a countdown that fills a progress bar and an optional
 * time label, a list of war members, and buttons that report close or cancel to listeners.
 * Enabling the form shows Cancel only to our squad commander and starts a timer job over
 * ControlTime. Disabling it kills the job and zeroes the bar. When the job completes, OnFinished
 * is raised. Member lists show a loading label until the scroll reports it has populated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFormSearchOpponent : UIForm
{
	public FxText TitleTextSprite;
	public FxText MessageTextSprite;
	public FxText TimeTextSprite;

	public string ScrollGroupId;
	public UIScrollList SquadWarMembersScroll;
	public FxText LoadingLabelText;

	public bool ShowProgressTimeCounter;

	public ScrollButtonsController ScrollButtons;
	public UIProgressTileMotionHelper ProgressBar;
	public FX_Btn CancelButton;

	/// <summary>
	/// Seconds set by the caller before the form is enabled, since OnEnable starts the countdown
	/// that reads them; CurrentTime then grows with real time.
	/// </summary>
	[HideInInspector]
	public float TotalTime;

	[HideInInspector]
	public float CurrentTime;

	private Job _timerJob;
	private GameObject _formGO;

	public UIForm.UIAction OnFinished
		= new UIForm.UIAction();

	public UIForm.UIAction OnCancelButtonClickedEvent
		= new UIForm.UIAction();

	public UIForm.UIAction OnCloseButtonClickedEvent
		= new UIForm.UIAction();

	public float UpdateTimeScaleIntervalSeconds = 1;
	private bool _subscribeToSquadWarMembersScrollPopulated;

	protected override void Awake()
	{
		base.Awake();

		// cache form game object
		_formGO = gameObject;

		// hide actions groups
		DisableLogicalGroup(ScrollGroupId);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Cancel is shown only when our squad info exists and our role is commander; other members
		// get a different message.
		var ourSquadInfo = ClassSingleton<LibModel>.get.OurSquadBasicInfo;
		bool showCancel = ourSquadInfo != null && ourSquadInfo.role == SyncData.SquadMemberRole.commander;
		
		// localization title
		TitleTextSprite.text = GlobalConstants.DialogStrings.SearchingEnemySquad;
		// localization message
		MessageTextSprite.text = showCancel ? GlobalConstants.DialogStrings.SquadwarSearchDescr : GlobalConstants.DialogStrings.YourCommanderStartedSquadWarSearching;
		CancelButton.FxTextProp.text = GlobalConstants.DialogStrings.Cancel;
		CancelButton.gameObject.SetActive(showCancel);
		LoadingLabelText.text = GlobalConstants.DialogStrings.Loading;
		CreateTimerJob();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// ReleaseTimerJob detaches the completion handler before killing the job, so disabling the
		// form does not raise OnFinished.
		ReleaseTimerJob();
		ProgressBar.Value = 0;
		UnsubscribeFromSquadWarMembersScrollPopulated();
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		EnableLogicalGroup(ScrollGroupId);
	}

	// On close button click
	public void CloseClicked()
	{
		// invoke close button clicked event
		InvokeUIAction(OnCloseButtonClickedEvent);
	}

	// On cancel button click
	public void CancelClicked()
	{
		// invoke cancel button clicked event
		InvokeUIAction(OnCancelButtonClickedEvent);
	}

	public void CreateTimerJob()
	{
		ReleaseTimerJob();
		_timerJob = new Job(ControlTime());
		_timerJob.jobComplete += TimerJobComplete;
	}

	private void ReleaseTimerJob()
	{
		if (_timerJob != null)
		{
			_timerJob.jobComplete -= TimerJobComplete;
		}
		JobHelper.kill_job(_timerJob);
		_timerJob = null;
	}

	/// <summary>
	/// Raises OnFinished only if the form's GameObject still exists; Unity's null check on _formGO
	/// is also true for destroyed objects.
	/// </summary>
	private void TimerJobComplete(bool complete)
	{
		ReleaseTimerJob();

		// If object's been destroyed we should return
		if (_formGO == null)
		{
			return;
		}

		// Invoke UI action
		InvokeUIAction(OnFinished);
	}

	#region Time progress controll

	// время обновления прогресса и текста времени
	private IEnumerator ControlTime()
	{
		// Real time, so the countdown keeps its pace when Time.timeScale changes.
		var startTime = Time.realtimeSinceStartup;

		// if total value and current value is not ckeck then exit ControlTime
		if (TotalTime <= 0 || TotalTime < CurrentTime)
		{
			zalleZo.Warn(this, string.Format("Start ControlTime -> No valid parameters: TotalTime = {0}   CurrentTime = {1}", TotalTime, CurrentTime));
			yield break;
		}

		// calculate progress percentage
		var percentage = Mathf.Clamp01(CurrentTime / TotalTime);

		// Example: TotalTime 30 and CurrentTime 10 give a bar at 0.333 and 20 seconds left. If
		// both are equal, the bar is set to 1 and the loop never runs.
		SetProgressText(TotalTime - CurrentTime);
		ProgressBar.Value = percentage;

		float delta = 0.0f;
		while (CurrentTime < TotalTime)
		{

			if (_formGO == null)
			{
				yield break;
			}

			// Updates come in steps of just over a second: after 1.02 s, CurrentTime 10 becomes
			// 11.02, the bar reads about 0.367 and the label truncates 18.98 to 18; then the clock
			// restarts.
			delta = Time.realtimeSinceStartup - startTime;
			if (delta > 1f)
			{
				CurrentTime += delta;

				// calculate progress percentage
				percentage = CurrentTime / TotalTime;

				SetProgressText(TotalTime - CurrentTime);
				ProgressBar.Value = percentage;

				startTime = Time.realtimeSinceStartup;
			}

			 yield return null;
		}

	}

	private void SetProgressText(float seconds)
	{
		if (!ShowProgressTimeCounter)
		{
			return;
		}

		// The last step can overshoot TotalTime, so a negative remainder shows as zero.
		if (seconds < 0)
		{
			seconds = 0;
		}

		TimeTextSprite.text = FormUtility.FormatSeconds((int)(seconds));
	}

	#endregion

	private void CreateTimerWork()
	{
		// Starts a countdown only when none is running, unlike CreateTimerJob, which always
		// replaces the current one.
		if (JobHelper.is_running(_timerJob))
		{
			return;
		}

		CreateTimerJob();
	}

	public void CheckCancelButton(bool active)
	{
		CancelButton.gameObject.SetActive(active);
	}

	private void SubscribeToSquadWarMembersScrollPopulated()
	{
		if (_subscribeToSquadWarMembersScrollPopulated)
		{
			return;
		}

		SquadWarMembersScroll.ScrollPopulated += SquadWarMembersScrollPopulated;
		_subscribeToSquadWarMembersScrollPopulated = true;
	}

	private void UnsubscribeFromSquadWarMembersScrollPopulated()
	{
		SquadWarMembersScroll.ScrollPopulated -= SquadWarMembersScrollPopulated;
		_subscribeToSquadWarMembersScrollPopulated = false;
	}

	public void UpdateSquadWarMembersScroll(List<SyncData.SquadMember> members)
	{
		// Null or empty input clears the list with buttons hidden and no loading label.
		if (members == null || members.Count == 0)
		{
			ScrollButtons.SetActive(false);		
			SquadWarMembersScroll.Clear();
			return;
		}

		// Buttons stay hidden and the loading label visible until SquadWarMembersScrollPopulated
		// fires; the handler stays attached, so every later refresh repeats this.
		ScrollButtons.SetActive(false);
		SubscribeToSquadWarMembersScrollPopulated();
		ShowLoadingMessage();
		SquadWarMembersScroll.Refresh(members.Cast<IScrollItemData>().ToList());
	}

	private void SquadWarMembersScrollPopulated(UIScrollList obj)
	{
		HideLoadingMessage();
		ScrollButtons.SetActive(true);
	}

	public void ShowLoadingMessage()
	{
		LoadingLabelText.gameObject.SetActive(true);
	}

	public void HideLoadingMessage()
	{
		LoadingLabelText.gameObject.SetActive(false);
	}
}
