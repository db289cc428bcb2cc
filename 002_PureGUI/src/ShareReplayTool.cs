/*
 * Runs a replay-sharing form and sends the replay to squad chat, Facebook, the gc account or
 * Twitter. The constructor stores the replay params and an optional callback, and Initialize hooks
 * app pause, SmartFox and Facebook-init events, which UnsubscribeToEvents removes. When the form
 * is added, SetupFormSharingReplay subscribes its buttons and then InitForm grays the squad button
 * from SetShareReplayToSquadFlags. Squad sharing is limited by a cooldown kept as a UNIX timestamp
 * in player prefs. Each successful share raises the replay's share count and fires the callback,
 * and closing the tool resumes a paused replay.
 */
using System;

public class ShareReplayTool : ToolBase
{
	private string _cannotShareMessage = string.Empty;

	/// <summary>
	/// Squad cooldown in seconds: 30*60 = 1800, or 30 minutes.
	/// </summary>
	private int _timeToShareAgainInSeconds = 30*60;

	/// <summary>
	/// Seconds since the last squad share, set by SetShareReplayToSquadFlags.
	/// </summary>
	private int _timePassed;

	/// <summary>
	/// Starts true, so sharing is allowed until the flags are first computed.
	/// </summary>
	private bool _canShareReplayToSquad = true;

	/// <summary>
	/// True when the user is neither named player in the params and the params do not allow sharing
	/// to any squad.
	/// </summary>
	private bool _notOurReplay;

	private SocialAPI.ShareReplayParams _replayParams;

	private Callback _sharedCallback;

	public ShareReplayTool(MapView view, SocialAPI.ShareReplayParams replayParams, Callback sharedCallback = null) : base(view)
	{
		this._replayParams = replayParams;
		this._sharedCallback = sharedCallback;
	}

	private void InitForm()
	{
		this.SetupUIForm<UIFormSharingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormSharingReplay formInstance = p.GetFormInstance<UIFormSharingReplay>();
			if (formInstance != null)
			{
				formInstance.Init();
				this.ControlShareToSquadButtonGrayState();
			}
		}, null, false);
	}

	private void SetShareReplayToSquadFlags()
	{
		// The user's name is compared against both player names, and share_any_squad lifts the
		// limit.
		this._notOurReplay = (MonoSingleton<UserInfo>.get.userName != this._replayParams.attacker_name && MonoSingleton<UserInfo>.get.userName != this._replayParams.defender_name && !this._replayParams.share_any_squad);
		// With no stored timestamp num stays 0, so _timePassed equals the current timestamp, far
		// above 1800, and sharing is allowed.
		int num = 0;
		if (PlayerPrefsManager.HasKey("replay_shared_time"))
		{
			num = PlayerPrefsManager.GetInt("replay_shared_time");
		}
		int currentUNIXTimestamp = DateTimeUtils.GetCurrentUNIXTimestamp();
		this._timePassed = currentUNIXTimestamp - num;
		// The wait text uses the remaining seconds. With a share stored at 1000 and now 1600, 600
		// seconds have passed and 1200 remain. It is shown only when _canShareReplayToSquad is
		// false.
		this._cannotShareMessage = string.Format(GlobalConstants.DialogStrings.WaitShareReplay, FormUtility.FormatSeconds(this._timeToShareAgainInSeconds - this._timePassed, false, true));
		// Strictly greater, so at exactly 1800 seconds sharing is still blocked.
		this._canShareReplayToSquad = (this._timePassed > this._timeToShareAgainInSeconds);
	}

	/// <summary>
	/// Sharing is enabled if Facebook is linked or the user is in a squad, or on platforms other
	/// than iphone if the gc account is linked.
	/// </summary>
	public static bool IsShareReplayEnabled()
	{
		bool flag = MonoSingleton<SocialAPI>.get.SocialUser.has_fb();
		bool isInSquad = ClassSingleton<LibModel>.get.IsInSquad;
		bool flag2 = MonoSingleton<SocialAPI>.get.SocialUser.has_gc();
		bool flag3 = PlatformHelper.currentPlatform() == Platforms.iphone;
		return flag || isInSquad || (!flag3 && flag2);
	}

	protected override void Initialize()
	{
		// Every handler added here must be removed in UnsubscribeToEvents, or the static SmartFox
		// and SocialAPI events keep this tool alive.
		MonoSingleton<App>.get.Paused += new CallbackB(this.PausedHandler);
		SmartFoxManager.onHistoryLoaded += new Action(this.OnSmartFoxHistoryLoaded);
		SmartFoxManager.onDisconnect += new Action(this.OnSmartFoxDisconnect);
		SocialAPI.fbInitializedEvent += new Action<SocialAPI.User>(this.onFbInitialized);
	}

	/// <summary>
	/// Once Facebook initializes, the form refreshes its Facebook button, if the form instance
	/// exists.
	/// </summary>
	private void onFbInitialized(SocialAPI.User obj)
	{
		this.SetupUIForm<UIFormSharingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormSharingReplay formInstance = p.GetFormInstance<UIFormSharingReplay>();
			if (formInstance != null)
			{
				formInstance.ControlFacebookButton();
			}
		}, null, false);
	}

	protected override void UnsubscribeToEvents()
	{
		// The App singleton may already be gone during shutdown, so it is touched only when
		// instantiated.
		if (MonoSingleton<App>.isInstantinated)
		{
			MonoSingleton<App>.get.Paused -= new CallbackB(this.PausedHandler);
		}
		SmartFoxManager.onHistoryLoaded -= new Action(this.OnSmartFoxHistoryLoaded);
		SmartFoxManager.onDisconnect -= new Action(this.OnSmartFoxDisconnect);
		SocialAPI.fbInitializedEvent -= new Action<SocialAPI.User>(this.onFbInitialized);
	}

	/// <summary>
	/// Any pause or resume closes the tool; the flag is ignored.
	/// </summary>
	private void PausedHandler(bool pause)
	{
		this.Destroy(false);
	}

	public override void AddForm(string type)
	{
		// Only the sharing form's type name is handled; other names are ignored.
		if (type == typeof(UIFormSharingReplay).Name)
		{
			UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSharingReplay));
			base.AddFormProxy(formProxy);
			// SetupFormSharingReplay runs once the form instance is ready, and there it wires the
			// button events.
			formProxy.SetupWithNullParam(new Action<UIFormProxy, UIEventArgs>(this.SetupFormSharingReplay), false);
			formProxy.SetupForm(true);
			formProxy.ShowOrHide(true, string.Empty, null, null);
		}
	}

	public override void AddAllForms()
	{
		this.AddForm(typeof(UIFormSharingReplay).Name);
	}

	public override void RemoveAllForms()
	{
		this.CloseFormProxy<UIFormSharingReplay>();
	}

	private void SetupFormSharingReplay(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormSharingReplay formInstance = proxy.GetFormInstance<UIFormSharingReplay>();
		if (formInstance == null)
		{
			return;
		}
		// Subscriptions go through the base class, which ties them to this tool's lifetime.
		base.Subscribe(formInstance.CloseEvent, new Action<UIEventArgs>(this.CloseShareReplayHandler), true);
		base.Subscribe(formInstance.ShareToSquadEvent, new Action<UIEventArgs>(this.ShareToSquadHandler), true);
		base.Subscribe(formInstance.ShareToFacebookEvent, new Action<UIEventArgs>(this.ShareToFacebookHandler), true);
		base.Subscribe(formInstance.ShareToGoogleEvent, new Action<UIEventArgs>(this.ShareToGoogleHandler), true);
		base.Subscribe(formInstance.ShareToTwitterEvent, new Action<UIEventArgs>(this.ShareToTwitterHandler), true);
		// Runs after the subscriptions so the form is initialized and its squad button state is
		// set from fresh flags.
		this.InitForm();
	}

	private void ShowFormMessageBox(string title, string message, string yesButtonTex, bool error)
	{
		// The four values are packed into an object array and read back by
		// SetupFormMessageBoxWithParams when the box form is set up.
		base.AddMessageBoxTool(true, new Action<UIFormProxy, UIEventArgs>(this.SetupFormMessageBoxWithParams), new UIEventArgsWithObjects(null, new object[]
		{
			title,
			message,
			yesButtonTex,
			error
		}), null, null, null, true);
	}

	private void SetupFormMessageBoxWithParams(UIFormProxy proxy, UIEventArgs args)
	{
		string text;
		string yesButtonText;
		string title;
		bool mode;
		// If the packed arguments can't be read, the box is left unset.
		if (!UIEventArgsWithObjects.GetMessageBoxArguments(args, out text, out yesButtonText, out title, out mode))
		{
			return;
		}
		UIFormMessageBox formInstance = proxy.GetFormInstance<UIFormMessageBox>();
		if (formInstance != null)
		{
			// The error flag picks the Error window mode; otherwise Normal.
			formInstance.SetMessage(UIFormMessageBox.ButtonsSetup.Yes, text, yesButtonText, null, null, (!mode) ? UIFormMessageBox.WindowMode.Normal : UIFormMessageBox.WindowMode.Error, ResourceType.none, null, false);
			formInstance.SetupYesButtonText(title, null);
		}
	}

	private void CloseShareReplayHandler(UIEventArgs args)
	{
		this.Destroy(false);
	}
	
	public override void Destroy(bool stopAllJobs = false)
	{
		// The base class sets this flag, so repeated calls from several handlers do nothing.
		if (this._isDestroying)
		{
			return;
		}
		// While the app is in the replay state the view is a BattleMapView and the paused replay
		// is resumed before teardown.
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Replay)
		{
			(base.View as BattleMapView).ResumeReplay();
		}
		base.Destroy(stopAllJobs);
	}

	private void SharedCallback()
	{
		if (this._sharedCallback != null)
		{
			this._sharedCallback();
		}
	}

	/// <summary>
	/// Checks run in order: squad membership, ownership, chat connection, cooldown. The first two
	/// show a message box and keep the form open. The last two show a message and close the tool.
	/// </summary>
	private void ShareToSquadHandler(UIEventArgs args)
	{
		if (!ClassSingleton<LibModel>.get.IsInSquad)
		{
			this.ShowFormMessageBox(GlobalConstants.SquadErrorCodes.YouAreNotInSquad, GlobalConstants.SquadErrorCodes.CannotShareReplayToSquad, GlobalConstants.DialogStrings.Ok, false);
			return;
		}
		if (this._notOurReplay)
		{
			this.ShowFormMessageBox(GlobalConstants.ShareStrings.CannotShareThisReplay, GlobalConstants.ShareStrings.YouCanShareOnlyYourReplays, GlobalConstants.DialogStrings.Ok, false);
			return;
		}
		if (!this.IsSmartFoxAvailable())
		{
			base.ShowMessage(GlobalConstants.DialogStrings.ConnectingFail, MessageDetailsType.Normal);
			this.Destroy(false);
			return;
		}
		if (!this._canShareReplayToSquad)
		{
			base.ShowMessage(this._cannotShareMessage, MessageDetailsType.Normal);
			this.Destroy(false);
			return;
		}
		// The player name from the params is passed twice, in the first and fourth argument
		// positions.
		MonoSingleton<SmartFoxManager>.get.ShareReplay(this._replayParams.attacker_name, this._replayParams.defender_name, this._replayParams.replay_ident, this._replayParams.attacker_name, this._replayParams.opponent_squad, this._replayParams.opponent_squad_badge, this._replayParams.percentage, this._replayParams.stars, this._replayParams.fame_count, this._replayParams.is_attack, this._replayParams.damage_percent, this._replayParams.squad_war_replay);
		base.ShowMessage(GlobalConstants.DialogStrings.ReplaySharedToSquad, MessageDetailsType.Normal);
		// Storing the current timestamp starts a new 1800-second cooldown, which is read on the
		// next SetShareReplayToSquadFlags.
		PlayerPrefsManager.SetInt("replay_shared_time", DateTimeUtils.GetCurrentUNIXTimestamp());
		IncReplaySharingCountAction incReplaySharingCountAction = new IncReplaySharingCountAction(this._replayParams.replay_ident);
		incReplaySharingCountAction.Execute(false, true, true, true);
		this.SharedCallback();
		this.Destroy(false);
	}

	/// <summary>
	/// The count is raised and the callback fires after the connection step, whether or not the
	/// Facebook share ran.
	/// </summary>
	private void ShareToFacebookHandler(UIEventArgs args)
	{
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb))
		{
			MonoSingleton<SocialAPI>.get.fbShareReplay(this._replayParams.attacker_name, this._replayParams.defender_name, this._replayParams.replay_ident);
		}
		MonoSingleton<SocialConnectionHelper>.get.ShowConnectionDialogIfNeeded();
		IncReplaySharingCountAction incReplaySharingCountAction = new IncReplaySharingCountAction(this._replayParams.replay_ident);
		incReplaySharingCountAction.Execute(false, true, true, true);
		this.SharedCallback();
	}

	/// <summary>
	/// Same flow as the Facebook handler, using the gc connection.
	/// </summary>
	private void ShareToGoogleHandler(UIEventArgs args)
	{
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.gc))
		{
			MonoSingleton<SocialAPI>.get.GCShareReplay(this._replayParams.attacker_name, this._replayParams.defender_name, this._replayParams.replay_ident);
		}
		MonoSingleton<SocialConnectionHelper>.get.ShowConnectionDialogIfNeeded();
		IncReplaySharingCountAction incReplaySharingCountAction = new IncReplaySharingCountAction(this._replayParams.replay_ident);
		incReplaySharingCountAction.Execute(false, true, true, true);
		this.SharedCallback();
	}

	private void ShareToTwitterHandler(UIEventArgs args)
	{
		zalleZo.Debug(this, "ShareToTwitterHandler. has_twitter: " + MonoSingleton<SocialAPI>.get.has_twitter());
		// If connected, the share result arrives in the callback. Success shows a message, raises
		// the count and fires the callback. An error shows a critical message. The tool closes in
		// both cases.
		if (MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.twitter))
		{
			MonoSingleton<SocialAPI>.get.TwitterShareReplay(this._replayParams.attacker_name, this._replayParams.defender_name, this._replayParams.replay_ident, delegate(string error)
			{
				if (string.IsNullOrEmpty(error))
				{
					base.ShowMessage(GlobalConstants.DialogStrings.ReplaySharedToTwitter, MessageDetailsType.Normal);
					IncReplaySharingCountAction incReplaySharingCountAction = new IncReplaySharingCountAction(this._replayParams.replay_ident);
					incReplaySharingCountAction.Execute(false, true, true, true);
					this.SharedCallback();
				}
				else
				{
					base.ShowMessage(GlobalConstants.DialogStrings.TwitterSharingReplayError, MessageDetailsType.Critical);
				}
				this.Destroy(false);
			});
		}
		else
		{
			// If not connected, a login is tried. Only a failed login shows an error and closes
			// the tool. After a successful login the form stays open, so the user can press the
			// button again.
			MonoSingleton<SocialConnectionHelper>.get.ConnectToTwitterWithoutDialog(delegate(string error)
			{
				if (!string.IsNullOrEmpty(error))
				{
					zalleZo.Warn(this, "Twitter login error: " + error);
					base.ShowMessage(GlobalConstants.DialogStrings.TwitterLoginError, MessageDetailsType.Critical);
					this.Destroy(false);
				}
			});
		}
	}

	private bool IsSmartFoxAvailable()
	{
		// Checks that the singleton exists before reading it, so an absent manager counts as
		// unavailable.
		return MonoSingleton<SmartFoxManager>.isInstantinated && MonoSingleton<SmartFoxManager>.get.isSquadChatAvailable();
	}

	/// <summary>
	/// Recomputes the flags first, then grays the button if the user is out of a squad, is in
	/// cooldown, has no chat, or does not own the replay.
	/// </summary>
	private void ControlShareToSquadButtonGrayState()
	{
		this.SetShareReplayToSquadFlags();
		this.SetupUIForm<UIFormSharingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormSharingReplay formInstance = p.GetFormInstance<UIFormSharingReplay>();
			if (formInstance != null)
			{
				formInstance.SetSquadButtonGray(!ClassSingleton<LibModel>.get.IsInSquad || !this._canShareReplayToSquad || !this.IsSmartFoxAvailable() || this._notOurReplay);
			}
		}, null, false);
	}

	/// <summary>
	/// On disconnect the button is grayed without any other check. It is ungrayed only when the
	/// chat history loads again.
	/// </summary>
	private void OnSmartFoxDisconnect()
	{
		this.SetupUIForm<UIFormSharingReplay>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormSharingReplay formInstance = p.GetFormInstance<UIFormSharingReplay>();
			if (formInstance != null)
			{
				formInstance.SetSquadButtonGray(true);
			}
		}, null, false);
	}

	private void OnSmartFoxHistoryLoaded()
	{
		this.ControlShareToSquadButtonGrayState();
	}
}
