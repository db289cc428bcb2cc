/*
 * Keeps a list of pending client requests and sends them to the server as one batched request, and
 * keeps a running estimate of server time. SendAction appends to the list, then either starts a
 * send right away (NeedSync) or arms ActionsQueueTimer for 2 or 60 seconds, whose callback is
 * SendRequests. SendRequestsRoutine waits a Fibonacci backoff, merges the list into one
 * SystemRequest through BatchActions and CreateRequest, marks those entries Sent, saves them to a
 * per-user file with FlushActions, and then starts Send in the other part of this class.
 * _actionsQueue, _syncIsInProgress, _waitingForWorld and FailedAttempts are shared with that part.
 * For time, UpdateServerTime stores a server timestamp and restarts a real-time origin,
 * IncrementServerTime adds elapsed milliseconds scaled by App speed, and serverTime returns their
 * sum.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// SyncQueue manages all requests to the server
/// Requests are sent after 60 seconds of inactivity, or immediately when required
/// If the server fail to respond, the request is put back into limbo, pending a new connection and repeated over and over again
/// All requests are also saved in a file in case of app is terminated before a successfull response is given
/// Any new request is added to the back of the array
/// </summary>
/// 
public partial class SyncQueue : MonoSingleton<SyncQueue> 
{
	/// <summary>
	/// Queue length at which NeedSync forces an immediate send, used when TCP is not connected and
	/// the tutorial is complete.
	/// </summary>
	private const int MaxCounter = 30; // how many requests can be sent
	/// <summary>
	/// With a connected TCP transport, a single queued request is enough to trigger an immediate
	/// send.
	/// </summary>
	private const int MaxCounterForTcp = 1; // how many requests can be sent over tcp

	/// <summary>
	/// GetRequestTimerTime passes these second counts to ActionsQueueTimer.ResetTimer; the 2-second
	/// value is chosen when any queued request has ActionType.fast.
	/// </summary>
	private const int RequestsTimerTime = 60; //time for timer to send all actions if no actions were issued
	private const int RequestsFastTimerTime = 2; //time for timer to send all actions if fast action were issued

	/// <summary>
	/// Upper bound, in seconds, on the delay GetResendTime returns.
	/// </summary>
	private const int MaxTimeBetweenAttempts = 20;
	/// <summary>
	/// Send stamps these two counters into each request; StopAll resets only _requestNumber, to -1,
	/// while this one keeps counting for the whole run.
	/// </summary>
	private int _lifetimeRequestNumber = 0;
	private int _requestNumber = 0;

	public int CurrentRequestNumber {get { return _requestNumber; } }

	/// <summary>
	/// Static, so it is shared across instances; fetchHttpTransport sets it back to false once the
	/// TCP instance reports it is disconnected.
	/// </summary>
	public static bool UsingTcpTransport = false;

	public Action OnFailServerResponse;

	public Action OnSuccessServerResponse;

	/// <summary>
	/// realtimeSinceStartup captured by ResetSyncTime; it stays 0 until the first sync, so elapsed
	/// time is measured from startup until then.
	/// </summary>
	private float _lastSyncTime;

	//server time
	private long _serverTime = 0;

	/// <summary>
	/// When set, server timestamps from responses are ignored, while UpdateServerTimeTESTONLY still
	/// applies them.
	/// </summary>
	public static bool DontUpdateServerTimeTESTONLY = false;

	//last known time since last sync with server (in milliseconds)
	public long _timeSinceLastSync = 0;

	/// <summary>
	/// The value from the previous IncrementServerTime call, kept so that each call can take the
	/// real-time step since then.
	/// </summary>
	private long _previousTimeSinceLastSync = 0;

	//_timeSinceLastSync + (time elapsed since last frame)
	private long _timeSinceLastSync2 = 0;

	//_timeSinceLastSync2 - _timeSinceLastSync
	private long _difference = 0;

	/// <summary>
	/// Sum of the last server timestamp and the speed-scaled milliseconds since then; for example,
	/// 1,000,000 plus a first 16 ms step gives 1,000,016, and a further 16 ms at Speed 2 gives
	/// 1,000,048.
	/// </summary>
	public long serverTime
	{
		get
		{
			return _serverTime + _timeSinceLastSync2;
		}
	}

	public int serverTimeSec
	{
		get
		{
			// Integer division truncates, so 1,000,048 ms becomes 1000 s.
			return (int)((serverTime)/1000);
		}
	}

	/// <summary>
	/// Positive when at lies in the future: with at 1010 and serverTimeSec 1000 the result is 10.
	/// </summary>
	public int secondsFrom(int at)
	{
		return at - serverTimeSec;
	}

	void Start()
	{
		// Seeds the elapsed-time counters from realtimeSinceStartup before any server timestamp
		// has arrived.
		IncrementServerTime();
		// Each expiry of the queue timer starts a send of the whole queue.
		ActionsQueueTimer.instance.TimerCallback += SendRequests;
	}

	public void UpdateServerTime(long time)
	{
		if (DontUpdateServerTimeTESTONLY)
			return;

		//set sync time to current frame time
		_serverTime = time;
		// Moves the origin to this frame and zeroes the accumulator, so the next
		// IncrementServerTime reseeds instead of adding.
		ResetSyncTime();
	}

	public void UpdateServerTimeTESTONLY(long time)
	{
		//set sync time to current frame time
		_serverTime = time;
		ResetSyncTime();
	}

	//updates time since start or last sync, in milliseconds
	public void IncrementServerTime()
	{
		if (Application.isPlaying)
		{
			// Real milliseconds since the origin; this value is not affected by App speed.
			_timeSinceLastSync = (long)((Time.realtimeSinceStartup - _lastSyncTime)*1000);

			// Zero marks a fresh reset (or the first call), so the accumulator is seeded with the
			// unscaled elapsed time.
			if (_timeSinceLastSync2 == 0)
			{
				_timeSinceLastSync2 = _timeSinceLastSync;
				_difference = 0;
			}
			else
			{
				_difference = _timeSinceLastSync - _previousTimeSinceLastSync;
				// Only the step since the previous call is scaled, so a 16 ms real step at Speed 2
				// adds 32 ms.
				_timeSinceLastSync2 += _difference * App.instance.Speed;
			}
			_previousTimeSinceLastSync = _timeSinceLastSync;
		}
	}

	public void AITime()
	{

	}

	/// <summary>
	/// Returns the unscaled real step, in milliseconds, measured by the last IncrementServerTime.
	/// </summary>
	public long ServerDeltaTime()
	{
		return _difference;
	}

	void ResetSyncTime()
	{
		_lastSyncTime = Time.realtimeSinceStartup;
		_timeSinceLastSync2 = 0;
	}

	//auto call to server response action
	public CallbackSync ServerResponse;
	/// <summary>
	/// Job running the enumerator from ServerResponse; it is killed before being replaced so that
	/// only one handler runs at a time.
	/// </summary>
	Job _serverResponseJob = null;

	private int _successfulRequests = 0;
	private int _failedAttempts = 0;
	public int FailedAttempts { get { return _failedAttempts; } private set { _failedAttempts = value; } }
	public int SuccessfulRequests { get { return _successfulRequests; } private set { _successfulRequests = value; } }

	public int actionQueueCount()
	{
		return _actionsQueue.Count;
	}

	Job _sendJob = null; 

	/// <summary>
	/// Send also calls this with null data and Failed status when serialization throws.
	/// </summary>
	private void OnServerResponse(SyncData data, QueueStatus status)
	{
		ObjectsPool.instance.stop_pre_instantiating();
		if (ServerResponse != null)
		{
			App.instance.StopReReceiveResponse();
			JobHelper.kill_job(_serverResponseJob);
			_serverResponseJob = new Job(ServerResponse(data, status));
		}
	}

	public void StopServerResponse()
	{
        JobHelper.kill_job(_serverResponseJob);
	}

	/// <summary>
	/// Resets the same counters that a successful Send resets and dispatches the given data,
	/// without touching the queue.
	/// </summary>
	public void AdminFakeResponse(SyncData data, QueueStatus status)
	{
		FailedAttempts =  0;
		_syncIsInProgress = false;
		SuccessfulRequests ++;
		zalleZo.Warn(this, "Running admin fake response. Check that this is intended!");
		zalleZo.Warn(this, "Fake request: " + FormatJson(JsonWriter.Serialize(data)));
		OnServerResponse(data, status);
	}


	/// <summary>
	/// Requests in arrival order; SendRequestsRoutine sets their Sent flag, and they leave the list
	/// only through RemoveSentActionsFromQueue, Clear or StopAll.
	/// </summary>
	private List<Request> _actionsQueue = new List<Request>();
	/// <summary>
	/// Set by SendRequests and cleared by the processed-response path in Send or by StopAll; while
	/// it is set, CheckAndSend and SendAllRequestsImmediately do nothing.
	/// </summary>
	private bool _syncIsInProgress = false;
	/// <summary>
	/// True while the most recently sent batch had need_world == 1; ResendAllIfNeeded restarts the
	/// sync if a new action arrives during that time.
	/// </summary>
	private bool _waitingForWorld = false;
	private bool _isOffline = false;

	/// <summary>
	/// Both times are realtimeSinceStartup values, in seconds, recorded by Send.
	/// </summary>
	private double _lastRequestTime = 0;
	private double _lastResponseTime = 0; // in seconds
	public int LastResponseSize = 0;

	public Callback ResponseFailed;
	public bool SyncIsInProgress { get { return _syncIsInProgress; } }
	public bool IsOffline { get { return _isOffline; } private set { _isOffline = value; } }

	public bool DoNotSendRestartApp = false;
	public bool DoNotShowInfoForm = false;
	public bool DoNotFlushActions = false;

	public bool DontSendActionsTestOnly = false;

	public bool UseInsecureProtocol = false;
	public bool UseZSecureProtocol = true;

	private bool _restartAppShown = false;

	/// <summary>
	/// Route key mapped to an in-flight flag; the flag is set before posting and cleared when the
	/// transport callback fires, and HasWaitingRoutes reads these flags.
	/// </summary>
	private Dictionary<string, bool> _waiting_routes = new Dictionary<string, bool>();

	/// <summary>
	/// Delay in seconds is Fibonacci(FailedAttempts) capped at 20, so failures 0 through 8 give 0,
	/// 1, 1, 2, 3, 5, 8, 13 and then 20 instead of 21.
	/// </summary>
	public int GetResendTime()
	{
		int num = 0;
		if (FailedAttempts > 0)
		{
			num = Fibonacci(FailedAttempts);
		}
		if (num > MaxTimeBetweenAttempts)
		{
			num = MaxTimeBetweenAttempts;
		}
		return num;
	}

	/// <summary>
	/// Iterative, with Fibonacci(0)=0 and Fibonacci(1)=1; for n=5 the loop produces 1, 2, 3, 5.
	/// </summary>
	int Fibonacci(int n)
	{
		if (n < 2)
			return n;
		
		int last = 1;
		int prev = 0;
		int result = last;
		
		for (int i = 2; i <= n; ++i)
		{
			result = last + prev;
			prev = last;
			last = result;
		}
		return result;
	}

	// GWARS: notice - remove some floaty commands
	//
	public List<Dictionary<string, object>> FilterActionsForType(List<Dictionary<string, object>> req_actions, List<ActionType> skip_types = null)
	{
		// A null skip list returns the input list itself; otherwise a new list keeps actions whose
		// command type is not skipped, or that have tutorial_battle set.
		if(skip_types != null)
		{
			List<Dictionary<string, object>> filtred = new List<Dictionary<string, object>>();
			for(int i=0; i<req_actions.Count; i++)
			{
				Dictionary<string, object> req_action = req_actions[i];
				// The Dictionary indexer throws if "cmd" is missing, and actions with a null or
				// empty cmd are dropped from the filtered list.
				string cmd = req_action["cmd"] as string;
				bool tutorial_battle = (bool)DictionaryUtils.GetValueOrDefault(req_action, "tutorial_battle", (object)false);
				if(!string.IsNullOrEmpty(cmd))
				{
					ActionType cmd_type = LibProcessor.shared.GetActionType(cmd);
					if(skip_types.IndexOf(cmd_type) == -1 || tutorial_battle)
						filtred.Add(req_action);
				}
			}
			return filtred;
		}

		return req_actions;
	}

	public void LoadSavedActions(Action<SyncData.SystemRequest> cb)
	{
		// The file name includes the MD5 of the user's uniqueIdentifier, so each user has a
		// separate saved queue; FlushActions builds the same path.
		string _SAVED_ACTIONS_FILE_PREFIX = Application.persistentDataPath + string.Format("/actions_v3.{0}.json", StringUtils.GetMD5FromString(UserInfo.instance.uniqueIdentifier));

		FileInfo fi = new FileInfo(_SAVED_ACTIONS_FILE_PREFIX);
		// A file over SAVED_ACTIONS_FILE_MAX_SIZE is not read, and the callback receives null.
		if(fi.Exists && fi.Length > SAVED_ACTIONS_FILE_MAX_SIZE)
		{
			cb(null);
			return;
		}

		fxStorage.DeserializaJSONFromStorage<SyncData.SystemRequest>(_SAVED_ACTIONS_FILE_PREFIX, (SyncData.SystemRequest req) => {
			cb(req);
		});
	}

	/// <summary>
	/// Saves the whole queue as one batched request; when the queue or its merged actions are
	/// empty, null is serialized instead.
	/// </summary>
	public void FlushActions(List<ActionType> skip_types = null)
	{
		if (DoNotFlushActions)
			return;

		string _SAVED_ACTIONS_FILE_PREFIX = Application.persistentDataPath + string.Format("/actions_v3.{0}.json", StringUtils.GetMD5FromString(UserInfo.instance.uniqueIdentifier));

		// By default, server-type actions are left out of the saved file.
		if(skip_types == null)
			skip_types = new List<ActionType>(){ ActionType.server };

		zalleZo.Debug(this, String.Format("===FlushActions=== actions.Count = {0}", _actionsQueue.Count));
		
		object tmp_req = null;
		if(_actionsQueue.Count > 0)
		{
			var request = BatchActions();
			if(request.actions.Count > 0)
			{
				// Filtering needs action types from LibProcessor, so it is skipped until config
				// has loaded.
				if(Config.instance.ConfigLoaded && skip_types != null)
					request.actions = FilterActionsForType(request.actions, skip_types);
				
				tmp_req = request;
			}
		}

		// The write is started as a coroutine on this component and is not awaited.
		StartCoroutine(fxStorage.SerializeJSONToStorage(_SAVED_ACTIONS_FILE_PREFIX, tmp_req));
	}

	/// <summary>
	/// Collects first and removes afterwards, so the list is not changed while it is being walked;
	/// entries queued after the batch was built (Sent still false) stay.
	/// </summary>
	public void RemoveSentActionsFromQueue()
	{
		List<Request> toRemove = new List<Request>();
		for (int i = 0; i < _actionsQueue.Count; i++)
		{
			Request r = _actionsQueue[i];
			if (r.Sent)
			{
				toRemove.Add(r);
			}
		}
		for (int i = 0; i < toRemove.Count; i++)
		{
			_actionsQueue.Remove(toRemove[i]);
		}
	}

	public const int SAVED_ACTIONS_FILE_MAX_SIZE = 1048576;	// 1Mb

	/// <summary>
	/// setRouteSecurity appends at most this many leading characters of the user id to each route.
	/// </summary>
	private const int USER_UID_SYMBOLS_COUNT_IN_REQUEST = 6;

	//single request
	public void SendAction(SyncData.SystemRequest obj, ActionType type = ActionType.user)
	{
		// The request is queued first, so both the restart path and CheckAndSend include it.
		_actionsQueue.Add(new Request(obj, type));

		if(!ResendAllIfNeeded())
		    CheckAndSend();
	}

	/// <summary>
	/// While a world-loading sync is pending, a new action stops everything and resends the whole
	/// queue, including entries already marked Sent, because StopAll is called without clearing.
	/// </summary>
	bool ResendAllIfNeeded()
	{
		if(_syncIsInProgress && _waitingForWorld)
		{
			StopAll();
			// StopAll has just cleared _syncIsInProgress, so SendAllRequestsImmediately does not
			// return early.
			SendAllRequestsImmediately(true, false);
			return true;
		}

		return false;
	}

	void CheckAndSend()
	{
		if(SyncIsInProgress)
			return;
		
		// A forced sync kills any armed timer first; otherwise the timer is armed only for user or
		// fast actions, so a queue holding only other types waits.
		if (NeedSync())
		{
			ActionsQueueTimer.instance.KillTimer();
			SendRequests();
		}
		else if(_actionsQueue.Count > 0)
		{
			bool hasCommand = AtLeastOneUserCommand();
			bool hasFastCommand = AtLeastOneFastCommand();
			// For example, one user action arms 60 s, and any fast action shortens this to 2 s.
			if (hasCommand || hasFastCommand)
				ActionsQueueTimer.instance.ResetTimer(GetRequestTimerTime(hasFastCommand));
		}
	}

	int GetRequestTimerTime(bool fast)
	{
		if(fast)
			return RequestsFastTimerTime;

		return RequestsTimerTime;
	}

	bool AtLeastOneFastCommand()
	{
		return AtLeastOneCommandOfType(ActionType.fast);
	}

	bool AtLeastOneUserCommand()
	{
		return AtLeastOneCommandOfType(ActionType.user);
	}

	//check if there is at least one command in given type
	bool AtLeastOneCommandOfType(ActionType type)
	{
		for (int i = 0; i < _actionsQueue.Count; i++)
		{
			if (_actionsQueue[i].Type == type)
				return true;
		}
		return false;
	}

	Job _sendRequestsJob;

	void SendRequests(bool wait_for_response = true)
	{
		// Set before the job starts, so a CheckAndSend from another SendAction in the meantime
		// does not start a second send.
		_syncIsInProgress = true;
        Job.debugCheckRunning(_sendRequestsJob, "sendRequests");
        _sendRequestsJob = new Job(SendRequestsRoutine(wait_for_response), true);
	}
	
	//check if we need to sync (enough commands are present, at least one request is marked as immediate_request)
	bool NeedSync()
	{
		// True when the count reaches the limit, when any request is immediate, or when a
		// server-type request is queued and Feature.TutorialLessRequests() is false.
		if (_actionsQueue.Count >= MaxActionsInQueue())
			return true;
		
		for( int i = 0; i < _actionsQueue.Count; ++i ) 
		{
			Request request = _actionsQueue[i];
			if (request.Data.immediate_request || 
				(request.Type == ActionType.server && !Feature.TutorialLessRequests()))
			{
				return true;
			}
		}
		return false;
	}

	bool _requestWaitForResponse = true;

	private int MaxActionsInQueue()
	{
		//force commands send for tutorial
		//GWARS: this is actually not required anymore 
		//because we always send queue for tutorial
		//due to immediate_request = true
		//but we left it for extra safety
		if (LibModel.isInstantinated &&
			!LibModel.instance.TutorialCompleted())
		{
			// Int32.MaxValue means the count alone never forces a send while the tutorial is
			// incomplete.
			return Int32.MaxValue;
		}

		if (UsingTcpTransport && TcpTransport.instance.is_connected)
			return MaxCounterForTcp;

		return MaxCounter;
	}
	
	private const int MaxAttemptsBeforePromptToRestart = 5;

	/// <summary>
	/// Fills identity, session, build and locale fields, then merges each request in order; with no
	/// argument the whole queue is merged, including entries already Sent.
	/// </summary>
	SyncData.SystemRequest BatchActions(List<Request> actions = null)
	{
		SyncData.SystemRequest syncReq = new SyncData.SystemRequest();
		syncReq.user_id = UserInfo.instance.uniqueIdentifier;

		if (UserInfo.instance.userName != null)
		{
			syncReq.name = UserInfo.instance.userName;
		}

		// opponent is (can be) null
		if (LibModel.instance.OpponentUid != null)
		{
			// For squad-war opponents the uid is sent as null, while the bot flag is still set.
			syncReq.last_opponent_uid = (LibModel.instance.IsSquadWarOpponent ? null : LibModel.instance.OpponentUid);
			syncReq.last_opponent_is_bot = LibModel.instance.OpponentIsBot;
		}

		if (App.isInstantinated)
		{
			syncReq.pve = App.instance.IsPVE();
		}
		else
		{
			syncReq.pve = false;
		}

		syncReq.session_id = LibModel.instance.SessionId;

		if (!string.IsNullOrEmpty(LibModel.instance.SessionToken))
		{
			syncReq.session_token = LibModel.instance.SessionToken;
		}

		if (!string.IsNullOrEmpty(LibModel.instance.uid_token))
		{
			syncReq.uid_token = LibModel.instance.uid_token;
		}
		
		syncReq.platform = PlatformHelper.currentPlatform();
		syncReq.build = BuildSettings.VERSION_NUMBER;
		syncReq.android_adv_id = UIDHelper.ANDROID_ADV_ID;
		syncReq.game_version = BuildSettings.VERSION;
		syncReq.build_timestamp = App.BUILD_TIME;
		syncReq.ai_version = MaxTimeBetweenAttempts;

		// Falls back to "en" and lowercases the result.
		syncReq.locale = (String.IsNullOrEmpty(L10N.Localization) ? "en" : L10N.Localization).ToLower();

		syncReq.actions = new List<Dictionary<string, object>>();
		List<Request> requestsToSerialize = actions != null ? actions : _actionsQueue;

		for( int i = 0; i < requestsToSerialize.Count; ++i ) 
		{
			CreateRequest(syncReq, requestsToSerialize[i].Data);
		}

		return syncReq;
	}

	/// <summary>
	/// Merges one queued request into the batch: its boolean flags are OR-ed in, non-empty scalar
	/// values overwrite earlier ones, and its actions are appended after earlier requests' actions.
	/// </summary>
	void CreateRequest(SyncData.SystemRequest system, SyncData.SystemRequest obj) 
	{
		// для правильной обработки остальных actions на сервере
		system.min_ai_version = 17;

		if (obj.immediate_request)
		{
			system.immediate_request = true;
		}

		if (obj.streaming_defence_playing_sw)
		{
			system.streaming_defence_playing_sw = true;
		}
		if (obj.first_streaming_defence_sw_request)
		{
			system.first_streaming_defence_sw_request = true;
		}

		if (obj.streaming_defence_playing)
		{
			system.streaming_defence_playing = true;
		}

		if(obj.streaming_defence_world_id != 0)
		{
			system.streaming_defence_world_id = obj.streaming_defence_world_id;
		}

		if(!string.IsNullOrEmpty(obj.streaming_defence_playing_sw_defender_uid))
		{
			system.streaming_defence_playing_sw_defender_uid = obj.streaming_defence_playing_sw_defender_uid;
		}

		if(LibModel.isInstantinated)
		{
			// always sending current online version
			system.online_version = LibModel.instance.GetOurOnlineVersion();
		}

		if (obj.need_world == 1)
		{
			system.need_world = 1;
		}

		// add squad info only if need_world = 1
		if(system.need_world == 1 && LibModel.isInstantinated)
		{
			system.full_squad_info = LibModel.instance.RequestSquadInfo;
		}
		
		if (obj.saved_commands || LibModel.instance.SavedCommands)
		{
			system.saved_commands = true;
			// The model-level flag is consumed by the first merge, so only this batch carries it.
			LibModel.instance.SavedCommands = false;
		}
		
		if (obj.last_command)
		{
			system.last_command = true;
		}
		
		if (obj.actions != null)
		{
			foreach (Dictionary<string, object> act in obj.actions)
			{
				system.actions.Add(act);
			}
		}
	}

	static void PastToRequestReplayCheckData(SyncData.SystemRequest system)
	{
	}

	/// <summary>
	/// Reports the total action count across the whole queue, then appends the stats from
	/// getAndFlushStats to system.stats, creating the list when it is absent.
	/// </summary>
	void addCollectedStats(SyncData.SystemRequest system)
	{
		// add actions count in batch
		int batchActionsCount = 0;
		foreach(var request in _actionsQueue)
		{
			if(request.Data.actions != null)
				batchActionsCount += request.Data.actions.Count;
		}

		if(batchActionsCount > 0)
		{
			StatUtils.instance.sendBatchSent(batchActionsCount);
		}

		// add collected stats
		var list = StatUtils.instance.getAndFlushStats();
		if(list.Count > 0)
		{
			if(system.stats == null)
				system.stats = new List<Stat>(list);
			else
				system.stats.AddRange(list);
		}
	}

	//routine for sending all actions in queue
	private IEnumerator SendRequestsRoutine(bool wait_for_reponse = true)
	{
		// The wait uses realtimeSinceStartup, so a backoff of, for example, 3 failures (2 s)
		// passes on real time; requests queued during the wait are included because batching
		// happens afterwards.
		int resendTime = GetResendTime();
		float targetTime = Time.realtimeSinceStartup + resendTime;
		while (Time.realtimeSinceStartup < targetTime)
		{
			yield return null;
		}
		
		SyncData.SystemRequest system = BatchActions();
		addCollectedStats(system);

		addSystemInfo(system);

		// Only entries present now are marked, so after a good response RemoveSentActionsFromQueue
		// keeps anything queued later.
		for (int i = 0; i < _actionsQueue.Count; i++)
			_actionsQueue[i].Sent = true;

		// Saves the batch to disk before sending, so the queue survives if the app ends before a
		// response.
		FlushActions();
        Job.debugCheckRunning(_sendJob, "send");
        _sendJob = new Job(Send(new SendParams()
                                {
                                    request = system,
                                    waitForResponse = wait_for_reponse,
                                    skipResponse = false
                                }), true);
	}

	private void addSystemInfo(SyncData.SystemRequest system)
	{
		system.system_info = DeviceFeatures.GetSystemInfo();
	}

	public static readonly int PROTOCOL_VERSION = 1;

	/// <summary>
	/// For example, with Z-secure on and user id "a1b2c3d4e5", the route becomes "/v1g?a1b2c3".
	/// </summary>
	string protocolRoute()
	{
		string	route = "/v" + PROTOCOL_VERSION.ToString();

		return setRouteSecurity(route);
	}

	// route with user md5
	public string setRouteSecurity(string route)
	{
		// The suffix is "g" for Z-secure, "x" for the other secure protocol and nothing for
		// insecure, following the same flag order as fetchHttpTransport.
		if(!UseInsecureProtocol)
		{
			if (UseZSecureProtocol) 
			{
				route += "g";
			}
			else
			{
				route += "x";
			}
		}

		if(UserInfo.isInstantinated && !string.IsNullOrEmpty(UserInfo.instance.uniqueIdentifier))
		{
			string	uuid_tag = string.Format("?{0}", UserInfo.instance.uniqueIdentifier.Substring(0, Mathf.Min(SyncQueue.USER_UID_SYMBOLS_COUNT_IN_REQUEST, UserInfo.instance.uniqueIdentifier.Length)));
			route += uuid_tag;
		}

		return route;
	}

	public IHttpTransport fetchHttpTransport(bool try_tcp_transport = false)
	{
		// TCP is used only when the caller asks for it and the connection is still up; otherwise
		// the protocol flags choose the transport.
		if(UsingTcpTransport && !TcpTransport.instance.is_connected)
			UsingTcpTransport = false;
		
		IHttpTransport transport;
		if(try_tcp_transport && UsingTcpTransport)
			transport = new HttpViaTcpTransport();
		else if (UseInsecureProtocol)
			transport = new PlainHttpTransport();
		else if (UseZSecureProtocol)
			transport = new ZSecureHttpTransport();
		else
			transport = new SecureHttpTransport();

		return transport;
	}

	// last battle server time
	public double LastResponseWaitingTime {
		get {
			// Returns 0 while a sync is running or when the last response is older than the last
			// request; otherwise the gap in seconds, rounded to 3 decimals.
			if( SyncIsInProgress || _lastResponseTime < _lastRequestTime )
				return 0;
			return Math.Round( (_lastResponseTime - _lastRequestTime), 3 );
		}
	}

	// last response tiem (since game start)
	public double LastResponseTime {
		get {
			return _lastResponseTime;
		}
	}

	public bool ShouldResyncAfterPause()
	{
		// Used when config is not loaded or the constant has no value.
		const int 		default_lock_time = 190; // now it is 180s + 10sec delay special

		int 			lock_time = default_lock_time;
		if( Config.isInstantinated && Config.instance.ConfigLoaded ) {
			System.Collections.Generic.Dictionary<string, object> lockTimeConstant = LibProcessor.GetConfigConstantByCode("expected_server_lock_time_on_pause");
			object lockTime = ConfigConstants.GetConstantValue(lockTimeConstant);
			lock_time = lockTime != null ? (int)lockTime : default_lock_time;
		}

		float current_time = Time.realtimeSinceStartup;
		// For example, with the last response at 100 s and now at 300 s, 200 > 190 returns true.
		bool res = (current_time - LastResponseTime) > lock_time;
		zalleZo.Debug(this, string.Format("ShouldResyncAfterPause. res: {0}. LastResponse: {1}, Time: {2}, lock_time:{3}", res, LastResponseTime, current_time, lock_time));
		return res;
	}

	public SetDaysInRowCounterAction UpdateUserActivity()
	{
		SetDaysInRowCounterAction action = null;
		// Returns null until at least one response has arrived and config and our world exist.
		if (_lastResponseTime > 0 && Config.isInstantinated && Config.instance.ConfigLoaded && LibModel.instance.our_world != null)
		{
			LibModel.instance.ExecuteOnWorld(LibModel.instance.our_world,
				() =>
				{
					action = new SetDaysInRowCounterAction();
					// Execute runs first with a leading true, and only when that returns no error
					// string is it run again with false.
					string error = action.Execute(true, true, true, true);
					if (string.IsNullOrEmpty(error))
					{
						action.Execute(false, true, true, true);
					}
				});
		}
		return action;
	}

	/// <summary>
	/// int.MinValue is a not-yet-set marker; CheckLastSync replaces it on its first call.
	/// </summary>
	float _lastActivityCheck = int.MinValue;

	public bool LastRequestWaitResponseState
	{
		get 
		{
			return _requestWaitForResponse;
		}
	}

}
