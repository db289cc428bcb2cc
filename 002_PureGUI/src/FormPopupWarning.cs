/*
 * Shows a warning popup whose progress bar and countdown label are driven by a timer coroutine,
 * with an optional single bottom button. `InitializePopup` must run first: it stores the warning
 * parameters, fills the labels and attaches the caller's handler to both `OnFinished` and the
 * button callback. `ShowPopup` then activates the widget and starts the timer job. When the timer
 * ends, `TimerJobComplete` either reports the warning's action and url through `OnFinished` or
 * closes the popup. `ClosePopup` detaches the handler, stops the job, hides the widget and raises
 * `OnClosed`.
 */
using System.Collections;

using UnityEngine;

using PureGUI;

public class FormPopupWarning : PureForm, PopupInterface
{		
		private string bottomButtonText = string.Empty;
		private bool bottomButtonVisibility = true;
		private string timeText = string.Empty;
		private string titleText = string.Empty;
		private string messageText = string.Empty;
		[HideInInspector]
		public      bool   BottomButtonDisableBlurscreen = false;
		/// <summary>
		/// Receives the action and url from the warning parameters when the timer ends, always with
		/// false for the blur flag. When it is null, the end of the timer closes the popup instead.
		/// </summary>
		public      OnPopupActionQuery OnFinished;
		[HideInInspector]
		public string BottomButtonAction = string.Empty;
		[HideInInspector]
		public string BottomButtonUrl = string.Empty;
		public PureLORLEBEXLabelWidget TitleTextSprite;
		public PureLORLEBEXLabelWidget MessageTextSprite;
		public PureLORLEBEXLabelWidget TimeTextSprite;
		public PureSprite ProgressScale;
		public PureSprite ProgressBack;
		public PureWidget ProgressElementsContainer; 
		public PureButton ButtonBottomSprite;
		public PureLORLEBEXLabelWidget ButtonBottomTextSprite;
		
		PopupWarningParam _warningParams;
		Job timerJob = null;

		OnPopupActionQuery onActionQueryHandler;
		/// <summary>
		/// Receives the button's action, url and blur flag on click. When it is null, a click
		/// simply closes the popup.
		/// </summary>
		public OnPopupActionQuery OnBottomButtonClickedCallback;

		public event OnPopupClosed OnClosed;

#region Text controls
		[HideInInspector]
		public string BottomButtonText {
			get{ return bottomButtonText; }
			set {
				bottomButtonText = value;
				ButtonBottomTextSprite.Text = bottomButtonText;
			}
		}

		public bool BottomButtonVisibility {
			get{ return bottomButtonVisibility; }
			set {
				bottomButtonVisibility = value;
				// The button and its label are shown and hidden together.
				ButtonBottomSprite.Active = value;
				ButtonBottomTextSprite.Active = value;
			}
		}

		[HideInInspector]
		public string TimeText {
			get{ return timeText; }
			set {
				timeText = value;
				TimeTextSprite.Text = timeText;
			}
		}

		[HideInInspector]
		public string TitleText {
			get{ return titleText; }
			set {
				titleText = value;
				TitleTextSprite.Text = titleText;
			}
		}

		[HideInInspector]
		protected string  MessageText {
			get{ return messageText; }
			set {
				messageText = value;
				MessageTextSprite.Text = messageText;
			}
		}
#endregion		

		#region PopupInterface implementation
		/// <summary>
		/// Does nothing when the parameters or their warning part are null, which also leaves
		/// `ShowPopup` a no-op afterwards. Only the first entry of `buttons` is used, and with no
		/// buttons the bottom button is hidden.
		/// </summary>
		public void InitializePopup ( PopupParameters param, OnPopupActionQuery onActionQuery = null ) {
			if ( param == null || param.warning_param == null ) {
				return;
			}

			_warningParams = param.warning_param;

			onActionQueryHandler = onActionQuery;
			// The background's width counts as 100% for `SetProgressScale`, so it is read here,
			// before any scaling of the bar.
			_maxScaleWidth = ProgressBack.Transform.Width;
			if ( onActionQueryHandler != null )
				OnFinished += onActionQueryHandler;
			if ( param.buttons != null && param.buttons.Length > 0) {
				PopupButton btnParam = param.buttons[0];
				BottomButtonAction = btnParam.action;
				// With `localized` set, the raw text is used as given; otherwise the text comes
				// from the lookup methods.
				BottomButtonText = param.localized ? btnParam.text : btnParam.GetButtonText();
				BottomButtonUrl = btnParam.url;
				BottomButtonDisableBlurscreen = btnParam.disable_blurscreen;

				if (onActionQueryHandler != null)
					OnBottomButtonClickedCallback += onActionQueryHandler;
				BottomButtonVisibility = true;
			}
			else {
				BottomButtonVisibility = false;
			}

			TitleText = param.localized ? param.title : param.GetTitle();
			MessageText = param.localized ? param.description : param.GetDescription();
			TimeText = string.Empty;

		}

		public void ClosePopup () {
			// Only the handler attached in `InitializePopup` is removed, so other subscribers to
			// `OnFinished` or the button callback stay attached.
			if ( onActionQueryHandler != null ) {
				if( OnFinished != null )
					OnFinished -= onActionQueryHandler;
				if ( OnBottomButtonClickedCallback != null )
					OnBottomButtonClickedCallback -= onActionQueryHandler;
				onActionQueryHandler = null;
			}

			TimeText = string.Empty;

			_warningParams = null;
			
			BottomButtonText = string.Empty;
			BottomButtonVisibility = false;
			TimeText = string.Empty;
			
			// The completion handler is detached and the reference cleared before the kill, so the
			// killed job reports nothing.
			SetProgressScale(0f);
			if (timerJob != null) {
				Job job = timerJob;
				ReleaseTimerJob();
				job.kill();
			}

			// The widget is hidden before `OnClosed` fires, so listeners see `IsActive()` as
			// false.
			Widget.Active = false;
			if (OnClosed != null) OnClosed.Invoke(this);

		}
		
		public void ShowPopup () {
			// Returns without showing anything unless `InitializePopup` stored warning parameters.
			if (_warningParams == null)
				return;

 
			Widget.Active = true;
			CreateTimerJob();

		}

		public bool IsActive() {
			return Widget.Active;
		}
		#endregion
		
		
		private void BottomButtonClicked_PureMessage (object sender) {
			if ( OnBottomButtonClickedCallback != null )
				OnBottomButtonClickedCallback(BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen);
			else
				ClosePopup();
		}

        protected override void OnDisable()
        {
            base.OnDisable();
            
            // Unlike `ClosePopup`, this leaves the completion handler attached and the reference
            // set.
            if(timerJob != null) timerJob.kill();
        }

        private void CreateTimerJob()
		{
	        // A restart detaches the old job's handler before killing it, so the replaced job
	        // cannot trigger a completion.
	        if( timerJob != null ) { timerJob.jobComplete -= TimerJobComplete; timerJob.kill(); }

            timerJob = new Job(ControlTime());
            timerJob.jobComplete += TimerJobComplete;
			
		}

		private void ReleaseTimerJob()
		{
            // Expects `timerJob` to be non-null; both callers only reach it when a job exists.
            timerJob.jobComplete -= TimerJobComplete;
            timerJob = null;
		}

		/// <summary>
		/// Runs when the job ends, including after a kill. The action and url fall back to empty
		/// when the parameters were already cleared.
		/// </summary>
		private void TimerJobComplete(bool complete)
		{
			ReleaseTimerJob();
			if ( OnFinished != null ) {
				string action = string.Empty;
				string url = string.Empty;
				if ( _warningParams != null) {
					action = _warningParams.action;
					url = _warningParams.url;
				}
				OnFinished(action, url, false);
			}
			else {
				ClosePopup();
			}

		}

		/// <summary>
		/// Counts in whole steps from `current_time` to `total_time`. For example, with total 10
		/// and current 4, the bar starts at 0.4 and the label at 6 seconds. After each second the
		/// bar takes the pre-increment ratio (4/10 again), then the label drops to 5. The loop ends
		/// when the count reaches 10, after showing 0.9 and 0 seconds. A non-positive total logs
		/// and ends at once.
		/// </summary>
		private IEnumerator ControlTime(){
			float startTime= Time.realtimeSinceStartup;
			if ( _warningParams == null || _warningParams.total_time <= 0) {
				zalleZo.Warn(this, "warningParams == null");
				yield break;
			}
			float percentage = _warningParams.current_time / _warningParams.total_time;
			float totalTimeLeft = _warningParams.total_time - _warningParams.current_time;
			float currentTime = _warningParams.current_time;
			SetProgressText(_warningParams.total_time - currentTime);
			SetProgressScale(percentage);
			while (currentTime < _warningParams.total_time){
				if (_warningParams == null) {
					zalleZo.Warn(this, "warningParams == null");
					yield break;
				}
				// `realtimeSinceStartup` ignores `Time.timeScale`, so the countdown keeps running
				// while the game is paused. It advances at most one step per frame after more than
				// a second has passed.
				if (Time.realtimeSinceStartup - startTime > 1){
					percentage = currentTime / _warningParams.total_time;
					currentTime++;
					startTime = Time.realtimeSinceStartup;
					SetProgressText(_warningParams.total_time - currentTime);
					SetProgressScale(percentage);
				}
				yield return null;
			}
		}
		
		public override void UpdateWidgets() {
			base.UpdateWidgets();
		}

		void SetProgressText(float seconds) {
			// Negative remainders are skipped. The cast truncates, so 5.7 seconds displays as 5.
			if (seconds < 0) return;
            TimeText = FormUtility.FormatSeconds((int)seconds);
		}
		
		private float _maxScaleWidth;
		void SetProgressScale(float percent) {
			// For example, a `percent` of 0.4 with a background 200 wide gives a bar 80 wide.
			ProgressScale.Transform.Width = percent * _maxScaleWidth;
			ProgressScale.Transform.UpdateTransform();
		}
}
