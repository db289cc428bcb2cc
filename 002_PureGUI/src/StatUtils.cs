/*
 * Turns gameplay, system and payment events into Stat records and routes each one by its flags: to
 * a local buffer, to the game server's "/stats" route, or to the AppsFlyer, Flurry, GA and
 * Facebook senders. Most public senders build one Stat and pass it through sendOneByFlag into
 * sendMassByFlag. That method buffers COLLECT stats in _collected_stats, calls the per-service
 * senders, and posts every IMMEDIATELY stat of the call in one request. Immediate requests wrap
 * the stats with the stats uid, platform and build, and the sendImmediately coroutine serializes
 * them to JSON and hands them to SyncQueue. The static DisableStats switch makes the routing and
 * server entry points return early, and trackLaunchStart must run before trackLaunchDone because
 * it sets the first-launch state that trackLaunchDone reads.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding.Serialization.JsonFx;


/// <summary>
/// Reached as a MonoSingleton. Coroutines started with StartCoroutine run on this component, so its
/// GameObject has to be active for those sends to start.
/// </summary>
public class StatUtils : MonoSingleton<StatUtils> {
	
	/// <summary>
	/// Process-wide switch. When it is true, sendMassByFlag, sendOneByFlag, the immediate senders,
	/// sendToAppsFlyer and sendToFlurry return without doing anything. sendToGA, sendToFB,
	/// obbSendStat and the direct Facebook purchase call in inAppPaymentToConsumeFromServer do not
	/// read it.
	/// </summary>
	private static bool _disableStats;


	public static bool DisableStats {
		get {
			return StatUtils._disableStats;
		}
		set {
			StatUtils._disableStats = value;
		}
	}

	/// <summary>
	/// Request body for the server "/stats" route. JsonWriter serializes its public fields, so
	/// renaming uid, platform, build or stats changes the JSON that is sent.
	/// </summary>
	public class ImmediatelyStatRequest {
		public string uid;
		public Platforms platform;
		public int build;

		/// <summary>
		/// Left null by the constructor. sendOneImmediately fills it with a single stat, and
		/// sendMassImmediately fills it with an array copied from the list.
		/// </summary>
		public Stat[] stats;
		public ImmediatelyStatRequest(string uid, Platforms platform, int build) {
			this.uid = uid;
			this.platform = platform;
			this.build = build;
		}
		
		public override string ToString () {
			return string.Format ("[ImmediatelyStatRequest: uid={0}, stats={1}, platform={2}, build={3}]", uid, stats, platform, build);
		}
	}

	/// <summary>
	/// PlayerPrefs keys that hold the Unix timestamp of the first launch; trackLaunchStart writes
	/// each of them only while it is unset.
	/// </summary>
	public static readonly string PREFS_KEY_INSTALLED = "installed";
    public static readonly string PREFS_KEY_INSTALLED_FOR_RATE = "installed_for_rate";

	/// <summary>
	/// Device label used as the parameters of performance stats: the model and the graphics device
	/// joined by '/'.
	/// </summary>
	private string deviceId() {
		return String.Format("{0}/{1}", SystemInfo.deviceModel, SystemInfo.graphicsDeviceName);
	}


	#region Batched scores
	/// <summary>
	/// Buffer of COLLECT stats waiting for a bulk send. Only sendMassByFlag adds to it, and
	/// flushCollectedStats empties it, either directly or through the two drain methods.
	/// </summary>
	private List<Stat> _collected_stats = new List<Stat>();
	/// <summary>
	/// Returns the live list rather than a copy. The setter is private, so outside code can add to
	/// or clear the list but cannot replace it.
	/// </summary>
	public List<Stat> collected_stat {
		get {
			return this._collected_stats;
		}
		private set {
			this._collected_stats = value;
		}
	}

	/// <summary>
	/// Drops the buffered stats without sending them.
	/// </summary>
	public void flushCollectedStats() {
		this._collected_stats.Clear();
	}

	/// <summary>
	/// Copies the buffer before clearing it, so the returned list stays intact when later stats are
	/// collected. For example, with 3 buffered stats it returns those 3 and leaves the buffer
	/// empty.
	/// </summary>
	public List<Stat> getAndFlushStats() {
		List<Stat> stats = new List<Stat>(this._collected_stats);
		this.flushCollectedStats();
		return stats;
	}
	#endregion
#region Send immediately stats
	/// <summary>
	/// Sends one stat in its own request whatever its flags are. The coroutine runs on this
	/// component, whereas sendMassImmediately hands its coroutine to Job.make.
	/// </summary>
	public void sendOneImmediately(Stat stat) {
		if (StatUtils.DisableStats) {
			return;
		}

		string uid = this.getStatsUID();

		StatUtils.ImmediatelyStatRequest request = new StatUtils.ImmediatelyStatRequest(uid, PlatformHelper.currentPlatform(), BuildSettings.VERSION_NUMBER);
		request.stats = new Stat[] {stat};

		this.StartCoroutine(this.sendImmediately(request));
	}

    public void sendTransaction(string productId, decimal amount, string currency)
    {
    }

    public void sendGenderAndBirthday(SocialAPI.User user)
    {
    }

	/// <summary>
	/// Identity sent as the request uid. It is the user's uniqueIdentifier when that is non-empty,
	/// otherwise the UIDHelper fallback, so stats always carry some id.
	/// </summary>
	private string getStatsUID()
	{
		if (string.IsNullOrEmpty(MonoSingleton<UserInfo>.get.uniqueIdentifier))
		{
			return MonoSingleton<UIDHelper>.get.ODIN2();
		}
		else
		{
			return MonoSingleton<UserInfo>.get.uniqueIdentifier;
		}
	}

	/// <summary>
	/// Sends all the given stats in one request and ignores their flags. A null or empty uid falls
	/// back to getStatsUID; the app activation senders pass the device's unique identifier instead.
	/// An empty list still builds and sends a request with an empty stats array.
	/// </summary>
	public void sendMassImmediately(List<Stat> stats, string uid = null) {
		if (StatUtils.DisableStats) {
			return;
		}

		if (string.IsNullOrEmpty(uid))
		{
			uid = this.getStatsUID();
		}

		StatUtils.ImmediatelyStatRequest request = new StatUtils.ImmediatelyStatRequest(uid, PlatformHelper.currentPlatform(), BuildSettings.VERSION_NUMBER);
		// ToArray copies, so later changes to the caller's list do not reach the pending request.
		request.stats = stats.ToArray();

		Job.make(this.sendImmediately(request), true);
	}

	/// <summary>
	/// Drains the COLLECT buffer to the server. When stats are disabled it returns before flushing,
	/// so the buffer keeps its contents for a later drain.
	/// </summary>
	public void sendCollectedImmediately() {
		if (StatUtils.DisableStats) {
			return;
		}
		// The same copy-then-clear as getAndFlushStats, done before the send, so stats collected
		// while the request is pending land in the emptied buffer.
		List<Stat> stats = new List<Stat>(this._collected_stats);
		this.flushCollectedStats();
		this.sendMassImmediately(stats);
	}



	/// <summary>
	/// Serializes the request and posts it through SyncQueue; this coroutine finishes when the
	/// route coroutine does. A serialization exception is logged and leaves json null, and the
	/// check below then stops the coroutine before any request is made.
	/// </summary>
	IEnumerator sendImmediately(StatUtils.ImmediatelyStatRequest request) {
		string json = null;

		string current_server_url = MonoSingleton<App>.get.serverUrl;
		try {
			json = JsonWriter.Serialize(request);
			zalleZo.Internal(this, "Stat request (" + current_server_url + "):\n" + json);
		} catch (Exception e) {
			zalleZo.Error(e);
		}


		if (string.IsNullOrEmpty(json)) {
			zalleZo.Error(this, "Error while serializing stat data");
			yield break;
		}

		// The callback only logs. This code does not retry a failed send or put its stats back
		// into the buffer.
		yield return this.StartCoroutine(MonoSingleton<SyncQueue>.get.requestRoute("/stats", json, delegate(string response_error, string response_text) {
			if (string.IsNullOrEmpty(response_error)) {
				zalleZo.Internal(this, "Stat Response:\n" + response_text);
			} else {
				zalleZo.Error(this, "Error while sending stat: " + response_error + ";" + response_text);
			}
		}, false));
	}
#endregion

#region Sending by flag

	/// <summary>
	/// Fan-out for a batch of stats. Each flag is checked in its own branch, so one stat can reach
	/// several senders, and it reaches sendToGA once for each of the COLLECT, IMMEDIATELY and GA
	/// branches it matches. AppsFlyer, Flurry, GA and Facebook are called per stat inside the loop,
	/// while the IMMEDIATELY stats of the whole batch go out together in one request after the
	/// loop.
	/// </summary>
	public void sendMassByFlag(List<Stat> stat_data) {
		if (StatUtils.DisableStats) {
			return;
		}

		List<Stat> immediately_list = new List<Stat>();

		foreach(Stat stat in stat_data) {
			
			// 1) Collect Stats
			if (stat.flags == null || Array.IndexOf<StatFlag>(stat.flags, StatFlag.COLLECT) != -1) {
				// A null flags array counts as COLLECT in the check above. When the device feature
				// ShouldNotSendCollectStats is set, the stat skips the buffer but still goes to
				// sendToGA.
				if (DeviceFeatures.ShouldNotSendCollectStats == false)
				{
					this._collected_stats.Add(stat);
				}
				this.sendToGA(stat);

			}

			// 2) Send immediately stats
			if (Array.IndexOf<StatFlag>(stat.flags, StatFlag.IMMEDIATELY) != -1) {
				immediately_list.Add(stat);
				this.sendToGA(stat);
			}

			// 3) AppsFlyer
			if (Array.IndexOf<StatFlag>(stat.flags, StatFlag.APPSFLYER) != -1) {
				// AppsFlyer and Flurry are called once per matching stat; these two branches add
				// nothing to the buffer or the server request.
				this.sendToAppsFlyer(stat);
			}

			// 4) Flurry
			if (Array.IndexOf<StatFlag>(stat.flags, StatFlag.FLURRY) != -1) {
				this.sendToFlurry(stat);

			}

			// 5) Google Analytics
			if (Array.IndexOf<StatFlag>(stat.flags, StatFlag.GA) != -1) {
				this.sendToGA(stat);
			}

			//6) Facebook
			if (Array.IndexOf<StatFlag>(stat.flags, StatFlag.FB) != -1) {
                this.sendToFB(stat);
			}

		}

		// Skips the request when no stat carried IMMEDIATELY. For example, a batch of two
		// COLLECT-only stats only adds buffer entries and GA events.
		if (immediately_list.Count > 0) {
			this.sendMassImmediately(immediately_list);
		}
	}

	/// <summary>
	/// Wraps a single stat in a one-element list so it follows exactly the same routing as a batch.
	/// </summary>
	public void sendOneByFlag(Stat stat) {
		if (StatUtils.DisableStats) {
			return;
		}
		List<Stat>list = new List<Stat>();
		list.Add(stat);
		this.sendMassByFlag(list);
	}

	#endregion

	/// <summary>
	/// Set only by trackLaunchStart, when the installed key is empty, and never reset afterwards.
	/// trackLaunchDone reads it to choose which timed event to close.
	/// </summary>
	private bool _firstLaunch;
	public bool FirstLaunch { get { return this._firstLaunch; } }
	
	private readonly string FLURRY_PRIMARY_LAUNCH_TIMED = "primary_launch_timed";
	private readonly string FLURRY_PRIMARY_LAUNCH = "primary_launch";

	private readonly string FLURRY_SECONDARY_LAUNCH_TIMED = "seconday_launch_timed";
	private readonly string FLURRY_SECONDARY_LAUNCH = "secondary_launch";
	
	/// <summary>
	/// Records the install time and starts launch timing. installed_for_rate is written only when
	/// the key is absent, while installed is rewritten whenever its stored value is empty, so an
	/// empty stored value also counts as a first launch.
	/// </summary>
	public void trackLaunchStart() {
        if (!PlayerPrefsManager.HasKey(PREFS_KEY_INSTALLED_FOR_RATE))
        {
            PlayerPrefsManager.SetString(PREFS_KEY_INSTALLED_FOR_RATE, (DateTimeUtils.GetCurrentUNIXTimestamp()).ToString());
        }
		if (string.IsNullOrEmpty(PlayerPrefsManager.GetString(PREFS_KEY_INSTALLED))) {
			PlayerPrefsManager.SetString(PREFS_KEY_INSTALLED, (DateTimeUtils.GetCurrentUNIXTimestamp()).ToString());
			this._firstLaunch = true;
			// On a first launch the install stats are sent as well. That coroutine does all its
			// work as soon as it is started.
			this.StartCoroutine(this.sendInstalledImmediately());
			FlurryCombo.logTimedEvent(this.FLURRY_PRIMARY_LAUNCH_TIMED, null);
		}
		else {
			FlurryCombo.logTimedEvent(this.FLURRY_SECONDARY_LAUNCH_TIMED, null);
		}
	}

	/// <summary>
	/// Must follow trackLaunchStart in the same run. It ends the timed event that call opened and
	/// then logs the matching plain event.
	/// </summary>
	public void trackLaunchDone() {
		if (this.FirstLaunch) {
			FlurryCombo.endTimedEvent(this.FLURRY_PRIMARY_LAUNCH_TIMED);
			FlurryCombo.logEvent(this.FLURRY_PRIMARY_LAUNCH);
		}
		else {
			FlurryCombo.endTimedEvent(this.FLURRY_SECONDARY_LAUNCH_TIMED);
			FlurryCombo.logEvent(this.FLURRY_SECONDARY_LAUNCH);
		}
	}

	private readonly string FLURRY_DEBUG = "flurry_debug_2";
	/// <summary>
	/// Opens a timed Flurry event, and a coroutine closes it about five seconds later.
	/// </summary>
	public void trackDebugFlurry() {
		zalleZo.Debug(this, "Startin flurry debug event");
		FlurryCombo.logTimedEvent(this.FLURRY_DEBUG, null);

		// The start time is captured here, so the wait is measured from this call rather than from
		// the coroutine's first step.
		this.StartCoroutine(this._trackDebugFlurry(Time.realtimeSinceStartup));
	}

	/// <summary>
	/// Reports only whether the playlist master volume is above zero, as 1 or 0, not the volume
	/// itself. Does nothing when MasterAudio has no instance. With COLLECT and GA it is buffered
	/// and sent to GA.
	/// </summary>
	public void sendPlaylistMasterVolume() {
		if (DarkTonic.MasterAudio.MasterAudio.SafeInstance == null) {
			return;
		}

		string section = "system";
		string type = "app";
		string subtype = "master_audio";
		string name = "playlist_master_volume";
		int value = DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume > 0 ? 1 : 0;
		string parameters = string.Empty;

		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);

		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// Same 1-or-0 report for the global master volume level, with the same instance check and the
	/// same routing.
	/// </summary>
	public void sendGlobalSFXValue() {
		if (DarkTonic.MasterAudio.MasterAudio.SafeInstance == null) {
			return;
		}
		string section = "system";
		string type = "app";
		string subtype = "master_audio";
		string name = "global_sfx_value";
		int value = DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel > 0 ? 1 : 0;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// Polls once per frame until five seconds of real time have passed since time_start.
	/// realtimeSinceStartup is not scaled by Time.timeScale, so pausing the game does not stretch
	/// the wait.
	/// </summary>
	IEnumerator _trackDebugFlurry(float time_start) {
		
		float seconds_for_event = 5.0f;

		while(Time.realtimeSinceStartup - time_start < seconds_for_event) {
			yield return null;
		}

		zalleZo.Debug(this, "Sending flurry debug event");
		FlurryCombo.endTimedEvent(this.FLURRY_DEBUG);
		
	}
	
	
	
#region Send to Analytics
	
	/// <summary>
	/// Skipped on stage builds as well as when stats are disabled.
	/// </summary>
	public void sendToAppsFlyer(Stat stat) {
		if (StatUtils.DisableStats) {
			return;
		}

		if (Feature.IsItStage())
		{
			return;
		}

		
		// Joins the non-empty parts with '/'. tutorialComplete's stat gives 'tutor_completed', and
		// townhall level 5 gives 'townhall/5'.
		string name_str = String.Join("/", new List<string>() {
			stat.section,
			stat.type,
			stat.subtype,
			stat.name
		}.Where(s => !String.IsNullOrEmpty(s)).ToArray ());
		
		// The value is read as cents: 299 becomes '2.99'. Zero or negative values send an empty
		// value string.
		string value_str = string.Empty;
		if (stat.value > 0) {
			value_str = (stat.value / 100f).ToString();
		}
		AppsFlyerWrapper.sendEvent(name_str, value_str);
	}
	
	/// <summary>
	/// The event name is the non-empty parts joined with '/'; for example, sendQuestFinished(42)
	/// logs 'user/quests/finished/42'. The value and parameters are not sent.
	/// </summary>
	public void sendToFlurry(Stat stat) {
		if (StatUtils.DisableStats) {
			return;
		}		
		string name_str = String.Join("/", new List<string>() {
			stat.section,
			stat.type,
			stat.subtype,
			stat.name
		}.Where(s => !String.IsNullOrEmpty(s)).ToArray ());
		
		FlurryCombo.logEvent(name_str);
	}
	
	public void sendToGA(Stat stat) {
		
		//
		// We have to use ':' as delimiter because of the GA
		// requirements on the category length (it's restricted to 64 
		// characters). So we are limmitted with section, type and subtype,
		// which are to short for typycal categories.
		//
		string name_str = String.Join(":", new List<string>() {
			stat.section,
			stat.type,
			stat.subtype,
			stat.name
		}.Where(s => !String.IsNullOrEmpty(s)).ToArray ());
		
		// For example, sendLogin's stat becomes 'user:sessions:game:login' with value 1. This
		// method does not check DisableStats itself.
		GA.API.Design.NewEvent(name_str, stat.value);
	}

    /// <summary>
    /// Returns without logging until the SocialAPI singleton exists, because logFbEvent is reached
    /// through that singleton.
    /// </summary>
    public void sendToFB(Stat stat)
    {
        if (!MonoSingleton<SocialAPI>.isInstantinated)
        {
            return;
        }
        //
        // We have to use '_' as delimiter because facebook
        // does not allow ':' 
        //
        string name_str = String.Join("_", new List<string>() {
			stat.section,
			stat.type,
			stat.subtype,
			stat.name
		}.Where(s => !String.IsNullOrEmpty(s)).ToArray ());

        // A zero value is passed as null. tutorialComplete and townhall use 0, so townhall(7)
        // arrives as 'townhall_7' with no value.
        if (stat.value != 0) {
			MonoSingleton<SocialAPI>.get.logFbEvent (name_str, stat.value, stat.parameters);
		} else {
			MonoSingleton<SocialAPI>.get.logFbEvent (name_str, null, stat.parameters);
		}
    }
	
#endregion
#region Stats
	/// <summary>
	/// The subtype is Type.ToString(), the namespace-qualified type name, so moving a form to
	/// another namespace changes the reported key.
	/// </summary>
	public void sendFormOpened(Type form_type) {
		
		string section = "gui";
		string type = "dialogs";
		string subtype = form_type.ToString();
		string name = "open";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendFormClosed(Type form_type) {
		
		string section = "gui";
		string type = "dialogs";
		string subtype = form_type.ToString();
		string name = "close";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// The rate-me stats carry the command center level as their value rather than a count; this
	/// one also puts the error text in parameters. COLLECT plus GA sends each of them to GA twice
	/// through the two branches.
	/// </summary>
	public void sendRateMeDialogShowError(string error)
	{
		string section = "gui";
		string type = "dialogs";
		string subtype = "rate_me";
		string name = "error";
		int value = ClassSingleton<LibModel>.get.GetCommandCenterLevel();
		string parameters = error;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		
		
	}
	
	public void sendRateMeDialogShowSuccess()
	{
		string section = "gui";
		string type = "dialogs";
		string subtype = "rate_me";
		string name = "success";
		int value = ClassSingleton<LibModel>.get.GetCommandCenterLevel();
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		
	}
	
	public void sendRateMeDialogDontAskAgain()
	{
		string section = "gui";
		string type = "dialogs";
		string subtype = "rate_me";
		string name = "dont_ask_again";
		int value = ClassSingleton<LibModel>.get.GetCommandCenterLevel();
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		
	}
	
	public void sendRateMeDialogRemindMeLater()
	{
		string section = "gui";
		string type = "dialogs";
		string subtype = "rate_me";
		string name = "remind_me_later";
		int value = ClassSingleton<LibModel>.get.GetCommandCenterLevel();
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void sendRateMeDialogOpenMarket()
	{
		string section = "gui";
		string type = "dialogs";
		string subtype = "rate_me";
		string name = "open_market";
		int value = ClassSingleton<LibModel>.get.GetCommandCenterLevel();
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// Buffered only. With COLLECT alone it still goes to GA through the COLLECT branch, as every
	/// COLLECT stat does.
	/// </summary>
	public void sendLogin() {
		string section = "user";
		string type = "sessions";
		string subtype = "game";
		string name = "login";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendDiskFull() {
		string section = "system";
		string type = "app";
		string subtype = "storage";
		string name = "full";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendSessionInvalid() {
		string section = "user";
		string type = "sessions";
		string subtype = "game";
		string name = "invalid";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// The ads opt-out adds GA to COLLECT, so it reaches GA from both branches.
	/// </summary>
	public void sendUserAdsOut() {
		string section = "user";
		string type = "dialogs";
		string subtype = "ads";
		string name = "optout";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void sendInBattle() {
		string section = "user";
		string type = "sessions";
		string subtype = "game";
		string name = "in_battle";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// Flurry receives only the joined name, so the quest id travels in the name rather than in the
	/// value.
	/// </summary>
	public void sendQuestFinished(int quest_id) {
		string section = "user";
		string type = "quests";
		string subtype = "finished";
		string name = quest_id.ToString();
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.FLURRY);
		flags.Add(StatFlag.COLLECT);

		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// Does all its work on the first step, because it ends with yield break and never yields a
	/// value, so StartCoroutine runs it to completion at once. Builds the install stats for the
	/// current platform and routes them together, so the IMMEDIATELY ones share one server request.
	/// </summary>
	public IEnumerator sendInstalledImmediately() {
		List<Stat> stats = new List<Stat>();
		
		// Always sent, with the device's unique identifier as parameters, and to the server only.
		stats.Add(new Stat("user", "sessions", "installs", "install_device", 1, UnityEngine.SystemInfo.deviceUniqueIdentifier, 
		                   new List<StatFlag>() {  StatFlag.IMMEDIATELY }));

		// Plain 'install' event for AppsFlyer and Facebook. Its value of 0 gives Facebook no value
		// and gives AppsFlyer an empty value string.
		stats.Add(new Stat("install", string.Empty, string.Empty, string.Empty, 0, string.Empty, new List<StatFlag>() {  StatFlag.APPSFLYER, StatFlag.FB }));
		
		string odin = UIDHelper.ODIN;
		
		// On iPhone it adds an IDFA stat and an ODIN stat, each only when non-empty and with a
		// warning otherwise. On Android it adds only the ODIN stat and logs nothing when that is
		// missing. Other platforms send just the two stats above.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			string idfa = UIDHelper.IDFA;
			
			zalleZo.Debug(this, "Proceeding with IDFA: " + idfa + "; ODIN: " + odin);
			
			if (!string.IsNullOrEmpty(idfa)) {
				stats.Add(new Stat("user", "sessions", "installs", "install_idfa", 1, idfa, new List<StatFlag>() {  StatFlag.IMMEDIATELY }));
			} else {
				zalleZo.Warn(this, "IDFA Disabled on device");
			}
			
			if (!string.IsNullOrEmpty(odin)) {
				stats.Add(new Stat("user", "sessions", "installs", "install_odin", 1, odin, new List<StatFlag>() {  StatFlag.IMMEDIATELY }));
			} else {
				zalleZo.Warn(this, "No ODIN for device");
			}	
		} else if (Application.platform == RuntimePlatform.Android) {
			if (!string.IsNullOrEmpty(odin)) {
				stats.Add(new Stat("user", "sessions", "installs", "install_odin", 1, odin, new List<StatFlag>() {  StatFlag.IMMEDIATELY }));
			}
		}

		this.sendMassByFlag(stats);

		yield break;
	}

	/// <summary>
	/// The value is the number of commands in the batch.
	/// </summary>
	public void sendBatchSent(int commands_count) {
		string section = "processor";
		string type = "commands";
		string subtype = "total";
		string name = "batch_sent";
		int value = commands_count;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// Keyboard stats carry the current input method from AndroidKeyboard as parameters and go
	/// straight to the server.
	/// </summary>
	public void sendCurrentIME() {
		string section = "system";
		string type = "app";
		string subtype = "keyboard";
		string name = "current";
		int value = 1;
		string parameters = AndroidKeyboard.GetCurrentIME();
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void sendLoginInputStarted() {
		string section = "system";
		string type = "app";
		string subtype = "keyboard";
		string name = "login_input_started";
		int value = 1;
		string parameters = AndroidKeyboard.GetCurrentIME();
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendLoginInputCompletedSuccessfuly() {
		string section = "system";
		string type = "app";
		string subtype = "keyboard";
		string name = "login_input_completed_successfuly";
		int value = 1;
		string parameters = AndroidKeyboard.GetCurrentIME();
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendLoginInputHasNotBeenInputed() {
		string section = "system";
		string type = "app";
		string subtype = "keyboard";
		string name = "login_input_has_not_been_inputed";
		int value = 1;
		string parameters = AndroidKeyboard.GetCurrentIME();
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// The value is the given time as-is; it is buffered only.
	/// </summary>
	public void sendMaintenanceTime(int time) {
		string section = "system";
		string type = "app";
		string subtype = "activity";
		string name = "maintenance";
		int value = time;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// Replay shares also carry GA, while the in-game shares further down are COLLECT only.
	/// </summary>
	public void sendFbShareReplay() {
		string section = "social";
		string type = "fb";
		string subtype = "stream";
		string name = "replays";
		int value = 1;
		string parameters = string.Empty;

		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendTwitterShareReplay() {
		string section = "social";
		string type = "twitter";
		string subtype = "stream";
		string name = "replays";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendFbShareInGame() {
		string section = "social";
		string type = "fb";
		string subtype = "stream";
		string name = "ingame";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void sendGcShareInGame() {
		string section = "social";
		string type = "gc";
		string subtype = "stream";
		string name = "ingame";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// Creates one IMMEDIATELY stat per dictionary entry. All of them share the replay name as
	/// subtype and the system info JSON as parameters, and they go out in a single request. An
	/// empty dictionary sends nothing.
	/// </summary>
	public void sendBenchmark(string replayName, Dictionary<string, int> data, string systemInfoJson) {
		List<Stat> stats = new List<Stat>();
		
		foreach(KeyValuePair<string, int> pair in data) {
			stats.Add(new Stat("client", "benchmark", replayName, pair.Key, pair.Value, systemInfoJson, new List<StatFlag>() {  StatFlag.IMMEDIATELY }));
		}

		this.sendMassByFlag(stats);
	}
	
	/// <summary>
	/// Sends a device-tagged FPS stat for the given level of detail, then a second one keyed by the
	/// command center level. The second part sits in a try block, so a failure while reading the
	/// level is logged after the first stat has already been routed. The second stat is skipped
	/// when the level is 0 or less.
	/// </summary>
	public void sendFPS(int lod, int fps) {
		string section = "prf";
		string type = "client";
		string subtype = "fps";
		string name = "lod" + lod.ToString();
		int value = fps;
		string parameters = deviceId();
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);

		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		try {
			int cc_level = ClassSingleton<LibProcessor>.get.current_view_cc_level();
			if (cc_level > 0) {
				string section2 = "prf";
				string type2= "fps";
				string subtype2 = cc_level.ToString();
				string name2 = lod.ToString();
				int value2 = fps;
				string parameters2 = deviceId();
				
				List<StatFlag> flags2 = new List<StatFlag>();
				flags2.Add(StatFlag.COLLECT);
				
				this.sendOneByFlag(new Stat(section2, type2, subtype2, name2, value2, parameters2, flags2));
			}
		} catch (Exception e) {
			zalleZo.Error(e);
		}
	}
	
	/// <summary>
	/// Readings of 0 or less are dropped silently.
	/// </summary>
	public void sendMEM(int mem) {
		if (mem > 0) {
			string section = "prf";
			string type = "client";
			string subtype = "mem";
			string name = "current";
			int value = mem;
			string parameters = deviceId();
			
			List<StatFlag> flags = new List<StatFlag>();
			flags.Add(StatFlag.COLLECT);
			
			this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		}
	}

	/// <summary>
	/// Low-memory events skip the buffer and go to the server at once, tagged with the device
	/// label.
	/// </summary>
	public void sendLowMemory() {
		string section = "prf";
		string type = "client";
		string subtype = "mem";
		string name = "low_memory";
		int value = 1;
		string parameters = deviceId();
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// Integer division by 1024 truncates: 5000 gives 4, and anything below 1024 gives 0.
	/// </summary>
	public void sendMemoryFreed(int memory_freed) {
		string section = "prf";
		string type = "client";
		string subtype = "mem";
		string name = "memory_freed";
		int value = memory_freed / 1024;
		string parameters = deviceId();
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// Payment lifecycle stats go to the server immediately and to Flurry under
	/// 'payment/inapp/&lt;subtype&gt;/&lt;product&gt;'.
	/// </summary>
	public void inAppPaymentStartedImmediately(string product) {
		string section = "payment";
		string type = "inapp";
		string subtype = "started";
		string name = product;
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		flags.Add(StatFlag.FLURRY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void inAppPaymentConsumedImmediately(string product) {
		string section = "payment";
		string type = "inapp";
		string subtype = "consumed";
		string name = product;
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		flags.Add(StatFlag.FLURRY);

		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void inAppPaymentOldConsumeFoundImmediately(string product) {
		string section = "payment";
		string type = "inapp";
		string subtype = "old_non_consumed";
		string name = product;
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		flags.Add(StatFlag.FLURRY);

		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// The error text rides in parameters, which Flurry does not receive; only the server request
	/// carries it.
	/// </summary>
	public void inAppPaymentErrorImmediately(string product, string error) {
		string section = "payment";
		string type = "inapp";
		string subtype = "error";
		string name = product;
		int value = 1;
		string parameters = error;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		flags.Add(StatFlag.FLURRY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void inAppPaymentEndedImmediately(string product) {
		string section = "payment";
		string type = "inapp";
		string subtype = "ended";
		string name = product;
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		flags.Add(StatFlag.FLURRY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// The value is the cents amount. With FLURRY and COLLECT the stat is buffered and also goes to
	/// GA through the COLLECT branch, while Flurry receives only the name.
	/// </summary>
	public void inAppPayment(string product, int cents) {
		string section = "payment";
		string type = "inapp";
		string subtype = "currency";
		string name = product;
		int value = cents;
		string parameters = string.Empty;

		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.FLURRY);
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// Does nothing on stage builds. Otherwise it sends three records: a 'payment' AppsFlyer event
	/// whose value is the cents amount (299 becomes '2.99'), an approved_currency stat for Flurry
	/// and the buffer, and a Facebook purchase event with the dollar amount and the command center
	/// level. The Facebook event is logged directly through SocialAPI rather than through sendToFB.
	/// </summary>
	public void inAppPaymentToConsumeFromServer(string product, int cents, float dollars) {
		if (!Feature.IsItStage())
		{
			{
				string section = "payment";
				string type = string.Empty;
				string subtype = string.Empty;
				string name = string.Empty;
				int value = cents;
				string parameters = string.Empty;
				
				List<StatFlag> flags = new List<StatFlag>();
				flags.Add(StatFlag.APPSFLYER);

				this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
			}
		
			{
				string section = "payment";
				string type = "inapp";
				string subtype = "approved_currency";
				string name = product;
				int value = cents;
				string parameters = string.Empty;
				
				List<StatFlag> flags = new List<StatFlag>();
				flags.Add(StatFlag.FLURRY);
				flags.Add(StatFlag.COLLECT);
				
				this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
			}

			Dictionary<string, object> parameters_dict = new Dictionary<string, object>();
			parameters_dict.Add(FBAppEventsConstants.EVENT_PARAM_CURRENCY, "USD");
			parameters_dict.Add(FBAppEventsConstants.EVENT_PARAM_CONTENT_ID, "product");
			parameters_dict.Add(FBAppEventsConstants.EVENT_PARAM_LEVEL, ClassSingleton<LibProcessor>.get.cc_level());

            MonoSingleton<SocialAPI>.get.logFbEvent(FBAppEventsConstants.EVENT_NAME_PURCHASED, dollars, parameters_dict);
		}
	}

	/// <summary>
	/// Makes two sends: a stat for AppsFlyer plus the buffer, then a Facebook-only stat named by
	/// the completed-tutorial constant with a success parameter of '1'.
	/// </summary>
	public void tutorialComplete() {
		string section = "tutor_completed";
		string type = string.Empty;
		string subtype = string.Empty;
		string name = string.Empty;
		int value = 0;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.APPSFLYER);
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		Stat fb_stat = new Stat(FBAppEventsConstants.EVENT_NAME_COMPLETED_TUTORIAL, string.Empty, string.Empty, string.Empty, 0, string.Empty, StatFlag.FB);
		// parameters is replaced with a dictionary after construction, and sendToFB passes it
		// unchanged to logFbEvent.
		fb_stat.parameters = new Dictionary<string, object>() {
			{ FBAppEventsConstants.EVENT_PARAM_SUCCESS, "1" }
		};
		
		this.sendOneByFlag(fb_stat);
	}

	/// <summary>
	/// The level goes in the type field, so for level 7 AppsFlyer sees 'townhall/7' and Facebook
	/// sees 'townhall_7' without a value.
	/// </summary>
	public void townhall(int level) {
		string section = "townhall";
		string type = level.ToString();
		string subtype = string.Empty;
		string name = string.Empty;
		int value = 0;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.APPSFLYER);
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		Stat fb_stat = new Stat("townhall", level.ToString(), string.Empty, string.Empty, 0, string.Empty, StatFlag.FB);
		this.sendOneByFlag(fb_stat);
	}

	/// <summary>
	/// The mm stats use the command center level as type and, as subtype, fame passed through
	/// MathUtil.roundToNumberFloor with step 250. The level and fame are read fresh on every call.
	/// </summary>
	public void scanStarted() {
		string section, type, subtype, name;
		int value;
		string parameters;
		
		section = "mm";
		type = ClassSingleton<LibProcessor>.get.cc_level().ToString();
		subtype = MathUtil.roundToNumberFloor(ClassSingleton<LibProcessor>.get.fame(), 250).ToString();
		name = "start";
		value = 1;
		parameters = string.Empty;
		{
			List<StatFlag> flags = new List<StatFlag>();
			flags.Add(StatFlag.COLLECT);
			
			this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		}
	}

	public void scanNext() {
		string section, type, subtype, name;
		int value;
		string parameters;
		
		section = "mm";
		type = ClassSingleton<LibProcessor>.get.cc_level().ToString();
		subtype = MathUtil.roundToNumberFloor(ClassSingleton<LibProcessor>.get.fame(), 250).ToString();
		name = "scan";
		value = 1;
		parameters = string.Empty;
		{
			List<StatFlag> flags = new List<StatFlag>();
			flags.Add(StatFlag.COLLECT);
			
			this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		}
	}

	public void squadWarAttack() {
		string section, type, subtype, name;
		int value;
		string parameters;
		
		section = "mm";
		type = ClassSingleton<LibProcessor>.get.cc_level().ToString();
		subtype = MathUtil.roundToNumberFloor(ClassSingleton<LibProcessor>.get.fame(), 250).ToString();
		name = "squadwar_attack";
		value = 1;
		parameters = string.Empty;
		{
			List<StatFlag> flags = new List<StatFlag>();
			flags.Add(StatFlag.COLLECT);
			
			this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		}
	}

	public void scanReturnHome() {
		string section, type, subtype, name;
		int value;
		string parameters;
		
		section = "mm";
		type = ClassSingleton<LibProcessor>.get.cc_level().ToString();
		subtype = MathUtil.roundToNumberFloor(ClassSingleton<LibProcessor>.get.fame(), 250).ToString();
		name = "return";
		value = 1;
		parameters = string.Empty;
		{
			List<StatFlag> flags = new List<StatFlag>();
			flags.Add(StatFlag.COLLECT);
			
			this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		}
	}

	/// <summary>
	/// Battle start and end are sent immediately, unlike the buffered scan stats above.
	/// </summary>
	public void scanBattleStarted() {
		string section, type, subtype, name;
		int value;
		string parameters;
		
		section = "mm";
		type = ClassSingleton<LibProcessor>.get.cc_level().ToString();
		subtype = MathUtil.roundToNumberFloor(ClassSingleton<LibProcessor>.get.fame(), 250).ToString();
		name = "battle_started";
		value = 1;
		parameters = string.Empty;
		{
			List<StatFlag> flags = new List<StatFlag>();
			flags.Add(StatFlag.IMMEDIATELY);
			
			this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		}
	}

	public void scanBattleEnded() {
		string section, type, subtype, name;
		int value;
		string parameters;
		
		section = "mm";
		type = ClassSingleton<LibProcessor>.get.cc_level().ToString();
		subtype = MathUtil.roundToNumberFloor(ClassSingleton<LibProcessor>.get.fame(), 250).ToString();
		name = "battle_ended";
		value = 1;
		parameters = string.Empty;
		{
			List<StatFlag> flags = new List<StatFlag>();
			flags.Add(StatFlag.IMMEDIATELY);
			
			this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		}
	}

	public void fbInviteRequest() {
		string section = "social";
		string type = "fb";
		string subtype = "requests";
		string name = "invite";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void fbShareReplayRequest() {
		string section = "social";
		string type = "fb";
		string subtype = "requests";
		string name = "share_replay";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void fbUnknownRequest() {
		string section = "social";
		string type = "fb";
		string subtype = "requests";
		string name = "unknown";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// Bundle stats are buffered with the url as parameters and are also written to the debug log.
	/// </summary>
	public void assetNeeded(string url) {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_needed";
		int value = 1;
		string parameters = url;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);

		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
		
		zalleZo.Debug(this, "asset_needed. url=" + url);
	}

	public void assetBeginDownload(string url = "") {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_begin_download";
		int value = 1;
		string parameters = url;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_begin_download. url = " + url);
	}
	
	public void assetReceivedFromCache(string url = "") {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_received_from_cache";
		int value = 1;
		string parameters = url;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_received_from_cache. url = " + url);
	}
	
	public void assetReceivedFromWWW(string url = "") {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_received_from_www";
		int value = 1;
		string parameters = url;

		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_received_from_www. url = " + url);
	}

	/// <summary>
	/// parameters joins url and error with ';'; for example, a url 'a.bundle' and error 'timeout'
	/// give 'a.bundle;timeout'. With both defaults it is just ';'.
	/// </summary>
	public void assetDownloadFailed(string url = "", string error = "") {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_download_failed";
		int value = 1;
		string parameters = url + ";" + error;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_download_failed. url = " + url + ". error = " + error);
	}

	public void assetApplicationFailed(string url) {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_application_failed";
		int value = 1;
		string parameters = url;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_application_failed. url = " + url);
	}

	public void assetApplicationSuccess(string url) {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_application_success";
		int value = 1;
		string parameters = url;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_application_success. url = " + url);
	}

	/// <summary>
	/// The value is the retry count, so summing these stats counts attempts rather than events.
	/// </summary>
	public void assetRetryStarted(int retry_cnt, string url) {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_retry_started";
		int value = retry_cnt;
		string parameters = url;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_retry_started. url = " + url);
	}
	
	public void assetRetryFailed(int retry_cnt, string url) {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_retry_failed";
		int value = retry_cnt;
		string parameters = url;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_retry_failed. url = " + url);
	}

	public void assetRetrySuccess(int retry_cnt, string url) {
		string section = "system";
		string type = "app";
		string subtype = "bundles";
		string name = "asset_retry_success";
		int value = retry_cnt;
		string parameters = url;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.COLLECT);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));

		zalleZo.Debug(this, "asset_retry_success. url = " + url);
	}

	public void pushLocalUnknown() {
		this.pushLocalOfType("unknown");
	}

	public void pushRemoteUnknown() {
		this.pushRemoteOfType("unknown");
	}
	
	/// <summary>
	/// Push stats use the single-flag Stat constructor and are sent immediately; data becomes the
	/// parameters.
	/// </summary>
	public void pushLocalOfType(string type, string data = "") {
		this.sendOneByFlag(new Stat("app", "push", "local", type, 1, data, StatFlag.IMMEDIATELY));
	}
	
	public void pushRemoteOfType(string type) {
		this.sendOneByFlag(new Stat("app", "push", "remote", type, 1, string.Empty, StatFlag.IMMEDIATELY));
	}

	/// <summary>
	/// Replay errors go to the server at once, with the replay identifier as parameters.
	/// </summary>
	public void sendReplayError(string replay_ident) {
		string section = "system";
		string type = "app";
		string subtype = "errors";
		string name = "replays";
		int value = 1;
		string parameters = replay_ident;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void sendSFConnectionHttp() {
		string section = "realtime";
		string type = "sf";
		string subtype = "connection";
		string name = "http";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// Converts seconds to whole milliseconds by truncation: 0.1234 gives 123. With GA only, the
	/// stat is neither buffered nor sent to the server.
	/// </summary>
	public void sendSFLag(float lag) {
		string section = "realtime";
		string type = "sf";
		string subtype = "connection";
		string name = "lag";
		int value = (int)(lag * 1000);
		string parameters = string.Empty;

		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.GA);

		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// The four retreat stats are IMMEDIATELY only, so each call makes its own server request.
	/// </summary>
	public void sendHousingBeforeDoRetreat (int housing_space) {
		string section = "system";
		string type = "app";
		string subtype = "battle";
		string name = "housing_before_retreat";
		int value = housing_space;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendHousingAfterDoRetreat (int housing_space) {
		string section = "system";
		string type = "app";
		string subtype = "battle";
		string name = "housing_after_retreat";
		int value = housing_space;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendUnitsBeforeDoRetreat (int units_count) {
		string section = "system";
		string type = "app";
		string subtype = "battle";
		string name = "units_before_retreat";
		int value = units_count;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	public void sendUnitsAfterDoRetreat (int units_count) {
		string section = "system";
		string type = "app";
		string subtype = "battle";
		string name = "units_after_retreat";
		int value = units_count;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.IMMEDIATELY);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

	/// <summary>
	/// GA only, so it is not buffered.
	/// </summary>
	public void sendZoomLevel (int zoom_level) {
		string section = "system";
		string type = "app";
		string subtype = "zoom";
		string name = "current";
		int value = zoom_level;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// The value is the SyncQueue action queue length at the moment of the call.
	/// </summary>
	public void sendWorldInResponseAndActionsInQueue()
	{
		string section = "system";
		string type = "app";
		string subtype = "game";
		string name = "actions_in_queue_after_world";
		int value = MonoSingleton<SyncQueue>.get.actionQueueCount();
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void gpgs_quest_gui_opened()
	{
		string section = "game";
		string type = "events";
		string subtype = "gpgs";
		string name = "gui_opened";
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// The quest id is appended to the name after ':', the same character GA uses as its delimiter,
	/// giving 'game:events:gpgs:completed:' followed by the id.
	/// </summary>
	public void gpgs_quest_completed(Prime31.GPGQuest quest)
	{
		string section = "game";
		string type = "events";
		string subtype = "gpgs";
		string name = "completed:" + quest.questId;
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void gpgs_quest_accepted(Prime31.GPGQuest quest)
	{
		string section = "game";
		string type = "events";
		string subtype = "gpgs";
		string name = "accepted:" + quest.questId;
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	/// <summary>
	/// Milestone stats put the milestone's quest id in the name.
	/// </summary>
	public void gpgs_quest_milestone_reward_error(Prime31.GPGQuestMilestone milestone)
	{
		string section = "game";
		string type = "events";
		string subtype = "gpgs";
		string name = "reward_error:" + milestone.questId;
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}
	
	public void gpgs_quest_milestone_reward_successful(Prime31.GPGQuestMilestone milestone)
	{
		string section = "game";
		string type = "events";
		string subtype = "gpgs";
		string name = "reward_success:" + milestone.questId;
		int value = 1;
		string parameters = string.Empty;
		
		List<StatFlag> flags = new List<StatFlag>();
		flags.Add(StatFlag.GA);
		
		this.sendOneByFlag(new Stat(section, type, subtype, name, value, parameters, flags));
	}

#endregion

#region OBB
	/// <summary>
	/// Posts an OBB downloader state outside the SyncQueue path and without checking DisableStats.
	/// The form has one field, data, holding JSON with the state, the device identifier, system
	/// info and the version; the version is included only when obb_version is 0 or more, so the
	/// default of -1 leaves it out.
	/// </summary>
	public IEnumerator obbSendStat(string state, int obb_version = -1) {
		
		string url = "http://stats.example/obb_stat";

		WWWForm form = new WWWForm();

		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("state", state);
		data.Add("uid", SystemInfo.deviceUniqueIdentifier);
		data.Add("system_info", DeviceUtils.GetSystemInfo());
		if (obb_version >= 0) {
			data.Add("obb_version", obb_version);
		}
		
		string json = JsonWriter.Serialize(data);
		
		form.AddField("data", json);

		WWW w = new WWW(url, form);

		// Waits for the WWW request to finish. Only an error is logged, and the response body is
		// ignored.
		yield return w;

		if (w.error != null) {
			zalleZo.Error(this, "Error publishing obb stat: " + w.error);
		}
	}

	/// <summary>
	/// Each OBB helper starts its own coroutine, so the calls do not wait for one another.
	/// </summary>
	public void obbDownloaderAwake() {
		this.StartCoroutine(this.obbSendStat("awake"));
	}

	public void obbDownloaderStart() {
		this.StartCoroutine(this.obbSendStat("start"));
	}

	public void obbDownloaderNotAnAndroid() {
		this.StartCoroutine(this.obbSendStat("not_an_android"));
	}
	
	public void obbDownloaderNoExternalStorageFromCheck() {
		this.StartCoroutine(this.obbSendStat("no_external_storage_from_check"));
	}

	public void obbDownloaderNoExternalStorageFromWait(int obb_version) {
		this.StartCoroutine(this.obbSendStat("no_external_storage_from_wait", obb_version));
	}

	public void obbDownloaderStartFetch(int obb_version) {
		this.StartCoroutine(this.obbSendStat("start_fetch", obb_version));
	}

	public void obbDownloaderStartWait(int obb_version) {
		this.StartCoroutine(this.obbSendStat("start_wait", obb_version));
	}
	
	public void obbDownloaderDone(int obb_version)   {
		this.StartCoroutine(this.obbSendStat("done", obb_version));
	}

#endregion

#region App activate

	/// <summary>
	/// Takes the system info from DeviceFeatures and sets game_uid to the stats uid, replacing any
	/// value already under that key.
	/// </summary>
	private Dictionary<string, string> perfProfileForActivateStat() {
		Dictionary<string, string> dict = DeviceFeatures.GetSystemInfoWithAdditinalData();
		dict["game_uid"] = this.getStatsUID();

		return dict;
	}

	/// <summary>
	/// Activation stats use the device's unique identifier as the request uid, while game_uid
	/// inside the parameters JSON carries the stats uid, so both ids travel with the record. The
	/// Stat is built without flags, which sendMassImmediately ignores in any case.
	/// </summary>
	public void sendAppActivateStarted() {
		zalleZo.Info(this, "App activation started");

		List<Stat> stats = new List<Stat>();

		stats.Add(
			new Stat(
				"system", "app", "activity", "activate_started", 1, 
				DictionaryUtils.ToFxJson(this.perfProfileForActivateStat())
			)
		);

		String deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;

		this.sendMassImmediately(stats, deviceId);
	}

	public void sendAppActivateSuccess() {
		zalleZo.Info(this, "App activation success");
		// Milliseconds since startup, floored: 3.2567 s gives 3256.
		int realtimeOpenMs = (int) Math.Floor(Time.realtimeSinceStartup * 1000);


		List<Stat> stats = new List<Stat>();
		stats.Add(
			new Stat(
				"system", "app", "activity", "activate_success", realtimeOpenMs, 
				DictionaryUtils.ToFxJson(this.perfProfileForActivateStat())
			)
		);

		String deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;

		this.sendMassImmediately(stats, deviceId);
	}

	public void sendAppActivated() {
		zalleZo.Info(this, "App activated. ");

		List<Stat> stats = new List<Stat>();

		stats.Add(
			new Stat(
				"system", "app", "activity", "activated", 1, 
				DictionaryUtils.ToFxJson(this.perfProfileForActivateStat())
			)
		);

		String deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;

		this.sendMassImmediately(stats, deviceId);
	}

	/// <summary>
	/// Same shape as the other activation stats; each call builds a fresh system-info profile.
	/// </summary>
	public void sendAppDeactivated() {
		zalleZo.Info(this, "App deactivated");

		List<Stat> stats = new List<Stat>();
		stats.Add(
			new Stat(
				"system", "app", "activity", "deactivated", 1, 
				DictionaryUtils.ToFxJson(this.perfProfileForActivateStat())
			)
		);

		String deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;

		this.sendMassImmediately(stats, deviceId);
	}


#endregion


#region Config download
	/// <summary>
	/// Scales the time by 10 and rounds it, keeping one decimal in an int: 12.34 ms gives 123.
	/// Math.Round rounds halves to even, so 12.25 gives 122. The Stat carries no explicit flags, so
	/// its routing depends on the flags the Stat constructor assigns by default.
	/// </summary>
	public void configDownloadTimeFullUrl(string config, float time_in_ms) {
		this.sendOneByFlag(new Stat("config", "download", "full_url_time_10x", config, (int)Math.Round(time_in_ms * 10.0f), string.Empty));
	}

	public void configDownloadTimeRelativeUrl(string config, float time_in_ms) {
		this.sendOneByFlag(new Stat("config", "download", "relative_url_time_10x", config, (int)Math.Round(time_in_ms * 10.0f), string.Empty));
	}
#endregion

#region Offers optimization

	/// <summary>
	/// Sends three stats in one request, each using the given type and state as its type and
	/// subtype. Day counts are whole days by integer division: a gap of 200000 seconds gives 2.
	/// </summary>
	public void sendOfferEvent(string type, string state, int discount) {
		List<Stat> stats = new List<Stat>();
		
		// Read once, so both day counts measure against the same server time.
		int server_time = MonoSingleton<SyncQueue>.get.serverTimeSec;
		
		stats.Add(new Stat("offers", type, state, "days_in_game", 
			(server_time - ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("map", "stats", "first_run_at")) / (24 * 60 * 60)));
		
		stats.Add(new Stat("offers", type, state, "days_since_payment", 
			(server_time - ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("map", "stats", "last_redmine_at")) / (24 * 60 * 60)));
		
		stats.Add(new Stat("offers", type, state, "discount_prc", discount));
		
		sendMassImmediately(stats);
	}

#endregion

#region Iap predict
	
	/// <summary>
	/// Reports at most once while the matching App permission is set. 'fail' uses the fail switch
	/// and every other type uses the success switch. The switch is cleared before sending, so
	/// repeated calls return early until App sets it again.
	/// </summary>
	public void sendIAPPredict(string type) {
		if (type == "fail") {
			if (!MonoSingleton<App>.get.CanSendIAPPredictFail) {
				return;
			}
			MonoSingleton<App>.get.SetCanSendIAPPredictFail(false);
		} else {
			if (!MonoSingleton<App>.get.CanSendIAPPredictSuccess) {
				return;
			}
			MonoSingleton<App>.get.SetCanSendIAPPredictSuccess(false);
		}

		// The subtype is the bought total and the name is the command center level, both as text.
		int bought_total = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "stats", "redmine_bought_total");
		string subtype = bought_total.ToString();
		int cc_level = ClassSingleton<LibProcessor>.get.cc_level();
		string name = cc_level.ToString();

		// The value is the not-enough-spice error count and the parameters hold the first such
		// action. The counter is reset only after it has been read here, so no error between the
		// read and the reset goes uncounted.
		sendOneByFlag(new Stat("iap_predict", type, subtype, name, 
		                       ActionBase.NotEnoughSpiceErrorsCount, ActionBase.FirstActionNotEnoughSpice));
		
		ActionBase.ResetNotEnoughSpiceCounter ();
	}

#endregion

}
