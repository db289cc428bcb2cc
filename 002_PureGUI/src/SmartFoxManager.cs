/*
 * Keeps one SmartFox realtime connection for the game. It connects and retries with a growing
 * delay, logs in, and joins the squad and global chat rooms one request at a time. It keeps both
 * rooms' chat lists with paged history, and re-raises server extension commands (squad changes,
 * unit donations, squad war and battle sync) as static C# events. Because the client runs in
 * thread-safe mode and Update pumps ProcessEvents, every SmartFox callback runs on Unity's main
 * thread. Control goes from Connect through ConnectionToSmartfoxRoutine, ConnectToSmarfox,
 * OnConnection, Login and OnLogin. After that, JoinRoom requests rooms, and replies arrive in
 * OnRoomJoin, OnPublicMessage and OnExtensionResponse. The message lists, room lookups and
 * de-duplication share messagesLocker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X.Entities.Variables;
using Pathfinding.Serialization.JsonFx;
using Prime31;

/// <summary>
/// Other code reaches the instance through MonoSingleton&lt;SmartFoxManager&gt;.get, as
/// SimulateNewMessagesLoading does.
/// </summary>
public class SmartFoxManager : MonoSingleton<SmartFoxManager>
{
	/// <summary>
	/// Squad room chat list; SortMessages puts it oldest first. SquadMessages returns this same
	/// list, so callers see later additions and clears. Writes here take messagesLocker.
	/// </summary>
	private List<SyncData.ChatMessage> squad_messages = new List<SyncData.ChatMessage>();
	private List<SyncData.ChatMessage> global_chat_messages = new List<SyncData.ChatMessage>();
	/// <summary>
	/// Guards both chat lists and the joined-room lookups. The monitor is re-entrant, so
	/// addChatMessageUniq can call messageIdentInMessages while it already holds the lock.
	/// </summary>
	private object messagesLocker = new object();
	private SmartFox smartFox;
	/// <summary>
	/// Name of the squad room requested or joined. It is set before the join is sent and cleared on
	/// a kick, which makes currentSquadRoom return null even while the room is still joined.
	/// </summary>
	private string currentSquadRoomId;
	private string globalChatRoomId;
	/// <summary>
	/// Only OnLogin sets this to true. Connect, release, connection loss, login error and logout
	/// reset it. The ConnectToSFOrX methods use it to decide whether a room can be joined right
	/// away.
	/// </summary>
	private bool isLoggedIn = false;
	/// <summary>
	/// When true, HijackSyncronizaion asks SmartFox to send battle sync requests over UDP.
	/// </summary>
	private bool UdpInitialized = false;
	/// <summary>
	/// Per-instance counters; fetch_message_id and fetch_donate_id hand them out starting from 0.
	/// </summary>
	private int _message_id = 0;
	private int _donate_id = 0;
	private int sumLag = 0;
	private int lagMeasureCount = 0;
	/// <summary>
	/// Started when a join is requested and stopped by the first room_history reply, whose elapsed
	/// milliseconds are then logged.
	/// </summary>
	private Stopwatch connection_to_squad_history_stopWatch = new Stopwatch();
	private Stopwatch connection_to_global_chat_history_stopWatch = new Stopwatch();

	/// <summary>
	/// Holds the connect coroutine so that a new Connect or a Disconnect can kill it before another
	/// one starts.
	/// </summary>
	private Job _connectToSmarfoxJob = null;
	private Job _loadNextPosJobSimulationJob = null;

	/// <summary>
	/// Sequence number put on every sync_battle and async_battle request. Both commands share it,
	/// and it only ever increases in this class.
	/// </summary>
	private Int32 hijack_sync_num = 0;

	// used to increase error wait timer (in case of many continial errors)
	// timer starts with ConfigConstants.smartfox_reconnect_interval_seconds
	// and multiplies by ConfigConstants.smartfox_reconnect_multiplication_coef each time until
	// it gets to ConfigConstants.smartfox_reconnect_max_interval_seconds
	private int? _errorReconnectIntervalSeconds = null;

	/// <summary>
	/// Rooms waiting to be joined. The head is the room whose join request is in flight, so at most
	/// one JoinRoomRequest is pending at a time.
	/// </summary>
	private List<string> _roomsJoinQueue = new List<string>();

	/// <summary>
	/// Starts at construction, so the first lag report can come no earlier than
	/// LOG_LAG_REPORTING_INTERVAL_SECONDS after that.
	/// </summary>
	private DateTime _lastLogLagReporting = DateTime.UtcNow;
	private readonly int LOG_LAG_REPORTING_INTERVAL_SECONDS = 30;

	#region update_messages_events
	/// <summary>
	/// These events are static, so subscriptions do not depend on a particular instance and stay
	/// attached until the subscriber removes them.
	/// </summary>
	public static event Action onLoggedIn;
	public static event Action<SyncData.ChatMessage> onNewPublicMessage;
	public static event Action<SyncData.ChatMessage> onNewGlobalChatPublicMessage;
	public static event Action onHistoryLoaded;
	public static event Action onKickedFromSquad;
	public static event Action onSquadChanged;
	public static event Action<OnSquadSquadWarBattleData> onSquadSquadWarBattle;
	public static event Action<SyncData.SquadWarState> onSquadSquadWarStateChanged;
	public static event Action<User> onUserEnter;
	public static event Action<User> onUserLeave;
	public static event Action<string,string,string> onDonateLimitReached;
	public static event Action<string,string,string> onSquadWarDonateLimitReached;
	public static event Action<onUnitDonatedStruct> onUnitDonated;
	public static event Action<onUnitDonatedStruct> onUnitDonatedToSquadWar;
	public static event Action<string,string,string> onDonateUnit;
	public static event Action<string,string,string> onSquadWarDonateUnit;
	public static event Action<string,string,string> onInfoUnitDonated;
	public static event Action<string,string,string> onInfoUnitDonatedToSquadWar;
	public static event Action onDisconnect;
	public static event Action<string,string,int,string> onOnlineUpdated;
	public static event Action<onBattleChangedStruct> onBattleChanged;
	public static event Action<onBattleUpdatedStruct> onBattleUpdated;
	public static event Action<onBattleOkStruct> onBattleOk;
	public static event Action<bool> onUDPInit;
	#endregion

	/// <summary>
	/// Disconnecting first removes the listeners and closes the socket before the singleton's own
	/// teardown runs.
	/// </summary>
	protected void OnDestroy()
	{
		Disconnect();
		base.OnDestroy();
	}

	/// <summary>
	/// Post-increment: the first call returns 0, the next returns 1, and so on.
	/// </summary>
	private Int32 fetch_message_id()
	{
		_message_id++;
		return _message_id - 1;
	}

	private Int32 fetch_donate_id()
	{
		_donate_id++;
		return _donate_id - 1;
	}

	/// <summary>
	/// Returns the smoothed value that OnLag keeps in sumLag, not a plain average of the samples.
	/// </summary>
	public float AverageLag
	{
		get
		{
			return sumLag;
		}
	}

	/// <summary>
	/// Writes JSON with JsonFx, leaving out null fields and any value that fails to serialize. A
	/// plain text chat message therefore carries no empty replay fields.
	/// </summary>
	public static string SerializeNoNulls(object value)
	{
		StringBuilder output = new StringBuilder();
		JsonWriterSettings settings = new JsonWriterSettings();
		settings.SkipNulls = true;
		settings.SkipAllFailedValues = true;
		using (JsonWriter writer = new JsonWriter(output, settings)) {
			writer.Write(value);
		}
		return output.ToString();
	}
		
	/// <summary>
	/// With ThreadSafeMode on, SmartFox queues its events and runs their handlers only inside
	/// ProcessEvents, here on the main thread. An exception from a handler is logged instead of
	/// leaving Update.
	/// </summary>
	private void Update()
	{
		if (smartFox != null) {
			try {
				smartFox.ProcessEvents();
			} catch (Exception ex) {
				zalleZo.Error(ex);
			}
		}
	}

	/// <summary>
	/// True only when the squad room is among the joined rooms, not merely requested.
	/// </summary>
	public bool isSquadChatAvailable()
	{
		return smartFox != null && smartFox.IsConnected && currentSquadRoom() != null;
	}

	public bool isGlobalChatAvailable()
	{
		return smartFox != null && smartFox.IsConnected && currentGlobalChatRoom() != null;
	}

	public bool Connected()
	{
		return smartFox != null && smartFox.IsConnected;
	}

	/// <summary>
	/// Killing the previous routine first keeps a single connect loop running. An interval of 0
	/// means the attempt starts on the next frame.
	/// </summary>
	public void Connect(Int32 reconnectIndervalSec = 0)
	{
		ReleaseConnectToSmartfoxJob();
		_connectToSmarfoxJob = Job.make(ConnectionToSmartfoxRoutine(reconnectIndervalSec), true);
	}

	/// <summary>
	/// Waits one frame, or reconnectIndervalSec seconds of real time (unaffected by
	/// Time.timeScale). For example, 10 waits about 10 seconds before the first attempt.
	/// </summary>
	private IEnumerator ConnectionToSmartfoxRoutine(Int32 reconnectIndervalSec)
	{
		if (reconnectIndervalSec == 0) {
			yield return null;
		} else {
			float time = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - time < reconnectIndervalSec) {
				yield return null;
			}
		}

		// ConnectToSmarfox returns true once the connect call is issued. The outcome arrives later
		// in OnConnection, which schedules its own retry, so this loop only repeats when setup
		// threw or the App is not ready or is quitting.
		while (!ConnectToSmarfox()) {
			float time = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - time < ConfigConstants.smartfox_reconnect_interval_seconds) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// Discards any old client, builds a new one and registers the listeners before Connect, so the
	/// CONNECTION event has a handler. It then resets login, UDP and join-queue state and connects
	/// using the config section.
	/// </summary>
	private bool ConnectToSmarfox()
	{
		if (!App.isInstantinated || App.get.isQuit) {
			return false;
		}

		try {
			zalleZo.Debug(this, "Removing stale smartfox instance");
			DisconnectAndReleaseSmartFox();

			CreateSmartFoxInstance();
			RegisterSmartfoxCallbacks();

			isLoggedIn = false;
			UdpInitialized = false;
			_roomsJoinQueue.Clear();

			// Each key that is missing from the section falls back to a built-in default. A port
			// value that is not numeric makes Int32.Parse throw, which the catch turns into false.
			Dictionary<string, object> sf_connection_data = Config.get.Value<Dictionary<string, object>>("realtime", configSection());

			String host = DictionaryUtils.GetValueOrDefault(sf_connection_data, "host", "prod.smartfox.example").ToString();
			Int32 port = Int32.Parse(DictionaryUtils.GetValueOrDefault(sf_connection_data, "port", "443").ToString());
			Int32 http_port = Int32.Parse(DictionaryUtils.GetValueOrDefault(sf_connection_data, "http_port", "80").ToString());
			String zone = DictionaryUtils.GetValueOrDefault(sf_connection_data, "zone", "GalaxyControl").ToString();
			zalleZo.Internal(this, String.Format("SF Connecting to {0}:{1}", host, port));
			ConfigData cfg = new ConfigData();
			cfg.Host = host;
			cfg.Port = port;
			// BlueBox lets the client fall back to HTTP tunnelling on HttpPort when the socket
			// connection fails; OnConnectionAttemptHttp reports when that happens.
			cfg.UseBlueBox = true;
			cfg.HttpPort = http_port;
			cfg.Zone = zone;
			smartFox.Connect(cfg);
		} catch (Exception e) {
			zalleZo.Error(e);
			return false;
		}
		return true;
	}

	private void ReleaseConnectToSmartfoxJob()
	{
		if (_connectToSmarfoxJob != null && _connectToSmarfoxJob.running) {
			_connectToSmarfoxJob.kill();
		}
	}

	/// <summary>
	/// Three cases. Logged in: join now. Connecting, or connected but not yet logged in: do
	/// nothing. Otherwise: start connecting. In the last two cases squad_id is not stored, so the
	/// squad is joined only if this is called again after login.
	/// </summary>
	public void ConnectToSFOrChangeSquadRoom(int squad_id)
	{
		if (!App.isInstantinated || App.get.isQuit) {
			return;
		}

		zalleZo.Debug(this, "ConnectToSFOrChangeSquadRoom: " + squad_id);
		if (smartFox != null && smartFox.IsConnected && isLoggedIn) {
			ConnectToSquad(squad_id);
		} else {
			if (smartFox != null && (smartFox.IsConnecting || (smartFox.IsConnected && !isLoggedIn))) {
				zalleZo.Debug(this, "Wait until smartFox in connected and logged in");
			} else {
				Connect();
			}
		}
	}

	/// <summary>
	/// Builds the room name from the id, for example 42 gives "squad_42", or "stage_squad_42" on
	/// stage. The join goes through the queue.
	/// </summary>
	public void ConnectToSquad(int squad_id)
	{
		zalleZo.Info(this, "Connecting to squad " + squad_id);
		currentSquadRoomId = "squad_" + squad_id;
		if (Feature.IsItStage() || (!String.IsNullOrEmpty(DeviceFeatures.SFEnv) &&  DeviceFeatures.SFEnv == "stage")) {
			currentSquadRoomId = "stage_squad_" + squad_id;
		}

		// Sends a leave for every other joined room, including the global chat and any battle
		// room. If the squad room itself is already joined it is returned and nothing more
		// happens.
		Sfs2X.Entities.SFSRoom currentRoom = leaveAllRoomsExcept(currentSquadRoomId);
		if (currentRoom != null) {
			zalleZo.Debug(this, "Already joined to room: " + currentSquadRoomId + ". Doing nothing");
			return;
		}
		connection_to_squad_history_stopWatch.Start();

		zalleZo.Internal(this, "Connecting to squad: " + squad_id);
		JoinRoom(currentSquadRoomId);
	}

	public void ConnectToSFOrJoinGlobalChat()
	{
		if (!App.isInstantinated || App.get.isQuit) {
			return;
		}

		zalleZo.Debug(this, "ConnectToSFOrJoinGlobalChat");
		if (smartFox != null && smartFox.IsConnected && isLoggedIn) {
			ConnectToGlobalChat();
		} else {
			if (smartFox != null && (smartFox.IsConnecting || (smartFox.IsConnected && !isLoggedIn))) {
				zalleZo.Debug(this, "Wait until smartFox in connected and logged in");
			} else {
				Connect();
			}
		}
	}

	/// <summary>
	/// The id is recomputed on every call, so a change of locale picks the mapped room. A room that
	/// is already joined is not requested again.
	/// </summary>
	public void ConnectToGlobalChat()
	{
		globalChatRoomId = GetGlobalChatRoomIdByMap("global_chat");
		if (currentGlobalChatRoom() != null) {
			zalleZo.Debug(this, "Already connected to global chat. Doing nothing");
			return;
		}
		connection_to_global_chat_history_stopWatch.Start();

		zalleZo.Internal(this, "Connecting to global chat: " + globalChatRoomId);
		JoinRoom(globalChatRoomId);
	}

	/// <summary>
	/// Looks up the lowercased current locale in the "global_chat_map" config, then the "other"
	/// entry, then defaultRoomId. For example, locale "DE" tries "de" first. Without the map,
	/// defaultRoomId is returned unchanged.
	/// </summary>
	string GetGlobalChatRoomIdByMap(string defaultRoomId)
	{
		string tmp_id = defaultRoomId;

		Dictionary<string, object> locale_map = Config.get.Value<Dictionary<string, object>>("realtime", "global_chat_map");
		if (locale_map != null) {
			tmp_id = DictionaryUtils.GetValueOrDefault(locale_map, Config.get.CurrentLocale.ToLower(), String.Empty).ToString();
			var tmp_other_id = DictionaryUtils.GetValueOrDefault(locale_map, "other", String.Empty).ToString();
			tmp_id = String.IsNullOrEmpty(tmp_id) ? (String.IsNullOrEmpty(tmp_other_id) ? defaultRoomId : tmp_other_id) : tmp_id;
		}

		return tmp_id; 
	}

	/// <summary>
	/// globalChatRoomId stays set, so a later ConnectToGlobalChat asks for the same room again.
	/// </summary>
	public void LeaveGlobalChat()
	{
		if (!isGlobalChatAvailable()) {
			zalleZo.Warn(this, "Trying to leave global chat but it not available!");
			return;
		}
		smartFox.Send(new Sfs2X.Requests.LeaveRoomRequest(currentGlobalChatRoom()));
	}

	/// <summary>
	/// Kills the connect routine as well, so no reconnect follows this call. onDisconnect is raised
	/// even when there was no client.
	/// </summary>
	public void Disconnect()
	{
		ReleaseConnectToSmartfoxJob();
		zalleZo.Internal(this, "Disconnecting");
		DisconnectAndReleaseSmartFox();
		onDisconnect.fire();
	}

	/// <summary>
	/// The lists and paging state are cleared even when smartFox is null. Listeners are removed
	/// before Disconnect, so the connection-lost event this causes does not reach OnConnectionLost,
	/// which would reconnect. Any exception is logged and swallowed.
	/// </summary>
	private void DisconnectAndReleaseSmartFox()
	{
		zalleZo.Info(this, "Releasing smartfox");
		try {
			// reset chat history positions
			ResetChatsHistoryDownloadInfoData();

			// clear all messages
			ClearSquadMessages();
			ClearGlobalChatMessages();

			if (smartFox == null) {
				zalleZo.Internal(this, "Smarfox is null. Doing nothing");
				return;
			}

			_roomsJoinQueue.Clear();

			// reset connection flags
			isLoggedIn = false;
			UdpInitialized = false;

			smartFox.RemoveAllEventListeners();
			if (smartFox.IsConnected) {
				smartFox.Disconnect();
			}
			smartFox = null;
		} catch (Exception e) {
			zalleZo.Error(this, e.ToString());
		}
	}

	/// <summary>
	/// Returns a new empty list while the squad room is not joined; otherwise it returns the room's
	/// own UserList.
	/// </summary>
	public List<User> SquadRoomUsers()
	{
		if (!isSquadChatAvailable()) {
			zalleZo.Internal(this, "[WARN] Someone asking users before it initialized. Returning empty list.\n ");
			return new List<User>();
		}
		return currentSquadRoom().UserList;
	}

	public List<SyncData.ChatMessage> SquadMessages()
	{
		return squad_messages;
	}

	public List<SyncData.ChatMessage> GlobalChatMessages()
	{
		return global_chat_messages;
	}

	/// <summary>
	/// If the squad room is not joined, sendPublicMessageToRoom logs and drops the message.
	/// </summary>
	public void SendChatMessageToSquad(string message)
	{
		sendPublicMessageToRoom(message, currentSquadRoom());
	}

	/// <summary>
	/// The lambda runs after the default fields are filled, so it overrides the Message type set
	/// there.
	/// </summary>
	public void SendChatMessageToGlobalChat(string message_string)
	{
		sendPublicMessageToRoom(message_string, currentGlobalChatRoom(), (message) => {
			message.type = ChatMessageMode.GlobalChatMessage;
		});
	}

	/// <summary>
	/// Precondition: the room must be joined. With no squad room, reading Name throws
	/// NullReferenceException. AskForGlobalChatFullHistory has the same precondition.
	/// </summary>
	public void AskForSquadFullHistory()
	{
		AskForRoomFullHistory(currentSquadRoom().Name);
	}

	public void AskForGlobalChatFullHistory()
	{
		AskForRoomFullHistory(currentGlobalChatRoom().Name);
	}

	/// <summary>
	/// Sends the all_history extension command for the named room; any reply arrives through
	/// OnExtensionResponse.
	/// </summary>
	public void AskForRoomFullHistory(string roomName)
	{
		zalleZo.Info(this, "Asking for full history of room " + roomName);
		SFSObject sendParams = new SFSObject();
		sendParams.PutUtfString("room_name", roomName);
		ExtensionRequest request = new ExtensionRequest("all_history", sendParams);
		smartFox.Send(request);
	}

	/// <summary>
	/// Uses the position saved from the last room_history reply for this room. A missing entry
	/// means the end was reached or no history arrived, and nothing is sent. A saved 40 sends
	/// history_for_pos with pos 40.
	/// </summary>
	public void LoadNextPos(string roomName)
	{
		bool loadPosIsNotAvailable = string.IsNullOrEmpty(roomName) || !_chatsPos.ContainsKey(roomName);
		if (loadPosIsNotAvailable) {
			zalleZo.Info(this, "LoadNextPos -> room " + roomName + "  : nothing to load ...");
			return;
		}

		int nextPos = _chatsPos[roomName];
		zalleZo.Info(this, "Asking for part of history of room " + roomName + "     for pos = " + nextPos);

		SFSObject sendParams = new SFSObject();
		sendParams.PutUtfString("room_name", roomName);
		sendParams.PutInt("pos", nextPos);

		ExtensionRequest request = new ExtensionRequest("history_for_pos", sendParams);
		smartFox.Send(request);
	}

	IEnumerator SimulateNewMessagesLoading(string roomName)
	{
		yield return null;

		bool gloabalChatRoom = MonoSingleton<SmartFoxManager>.get.CurrentGlobalChatRoomName == roomName;
		var fm = !gloabalChatRoom ? squad_messages[0] : global_chat_messages[0];

		List<SyncData.ChatMessage> messages = new List<SyncData.ChatMessage>();

		for (int i = 0; i < 10; i++) {
			var m = new SyncData.ChatMessage();
			m.type = !gloabalChatRoom ? ChatMessageMode.Message : ChatMessageMode.GlobalChatMessage;
			m.sender_name = "FakeUser";
			m.sender_uid = "bjskxbskjxkbjsxkbsxsx";
			m.timestamp = fm.timestamp - (i + 1) * 1;
			m.sf_timestamp = fm.sf_timestamp - (i + 1) * 1;
			m.message = "Time : " + DateTime.Now.ToString() + "\n This a fake message ganerated dynamically!!!!\nOk!!!";

			messages.Add(m);

			yield return null;
		}

		try {
			foreach (SyncData.ChatMessage message in messages) {
				addChatMessageUniq(!gloabalChatRoom ? squad_messages : global_chat_messages, message, true);
			}
		} catch (Exception e) {
			zalleZo.Error(e);
		}

		onHistoryLoaded.fire();
	}

	/// <summary>
	/// An empty token stops the request before anything is sent. The squad room name is attached
	/// only while the squad chat is joined.
	/// </summary>
	public void SendUnitDonated(string requester_uid, string requester_name, string unit_code, int unit_limit, string token, bool squad_war = false)
	{
		zalleZo.Internal(this, String.Format("SendDonateRequest. requester_uid: {0}, requester_name: {1}, unit_code: {2}, unit_limit: {3} token: {4} squad war: {5}",
			requester_uid, requester_name, unit_code, unit_limit, token, squad_war));
		if (String.IsNullOrEmpty(token)) {
			zalleZo.Warn(this, "Token is empty");
			return;
		}
		SFSObject sendParams = new SFSObject();
		sendParams.PutUtfString("requester_uid", requester_uid);
		sendParams.PutUtfString("requester_name", requester_name);
		sendParams.PutUtfString("unit_code", unit_code);
		sendParams.PutInt("unit_limit", unit_limit);
		sendParams.PutUtfString("token", token);

		addSquadRoomNameToParams(sendParams);

		// The same parameters go to one of two extension commands, depending on whether the
		// donation is for squad war.
		if (squad_war == false) {
			ExtensionRequest request = new ExtensionRequest("squad_donate_units", sendParams);
			smartFox.Send(request);
		} else {
			ExtensionRequest request = new ExtensionRequest("squad_war_donate_units", sendParams);
			smartFox.Send(request);		
		}
	}

	public void ChangeRequestMessage(string message, bool squad_war)
	{
	}

	/// <summary>
	/// When the squad room is not joined this only logs the error and carries on.
	/// sendPublicMessageToRoom then receives a null room and drops the message.
	/// </summary>
	public void ShareReplay(string attacker, string defender, string replay_ident, string attacker_name="", string attacker_squad = "", SyncData.Badge attacker_squad_badge = null, int percent = 0, int stars = 0, int trophy_count = 0, bool is_attack = true, int damage_percent = 0, bool is_squad_war_replay = false)
	{
		zalleZo.Debug(this, "Starting sharing replay in squad");
		if (!isSquadChatAvailable()) {
			zalleZo.Error(this, "Not in squad room. Doing nothing");
		}
			
		var msg_str = ShareUtils.generateReplayShareString(attacker, defender);

		// The lambda fills the replay fields on top of the defaults. A null badge is replaced by
		// the default badge, and the replay id is converted to the URL-friendly Base64 form.
		sendPublicMessageToRoom(msg_str, currentSquadRoom(), (message) => {
			message.type = ChatMessageMode.ShareReplayMessage;
			message.replay_ident = CryptoUtils.ConvertBase64ToUrlFriendly(replay_ident);
			if (!String.IsNullOrEmpty(attacker_squad)) {
				message.attacker_squad = attacker_squad;
			}
			if (attacker_squad_badge == null) {
				attacker_squad_badge = SyncData.Badge.GetDefaultBage();
			}
			message.attacker_squad_badge = attacker_squad_badge;

			message.attacker_name = attacker_name;
			message.defender_name = defender;

			message.percent = percent;
			message.stars = stars;
			message.trophy_count = trophy_count;
			message.ai_version = 20;
			message.is_attack = is_attack;
			message.damage_percent = damage_percent;
			message.is_squad_war_replay = is_squad_war_replay;
		});
	}

	/// <summary>
	/// Joins through an extension command, not JoinRoomRequest, so the battle room does not use
	/// _roomsJoinQueue. A failure comes back as battle_room_error_joining.
	/// </summary>
	public void HijackModeJoinRoom(int battle_id)
	{
		zalleZo.Info(this, "Joining battle room" + battle_id);
		SFSObject sendParams = new SFSObject();
		sendParams.PutInt("battle_id", battle_id);
		ExtensionRequest request = new ExtensionRequest("join_battle_room", sendParams);
		smartFox.Send(request);
	}

	/// <summary>
	/// Sends a leave for each joined room whose group is "battle".
	/// </summary>
	public void HijackModeLeave()
	{
		List<Room> rooms = smartFox.JoinedRooms;
		foreach (Room room in rooms) {
			if (room.GroupId == "battle") {
				zalleZo.Info(this, "Leaving battle room " + room.Name);
				smartFox.Send(new LeaveRoomRequest(room));
			}
		}
	}

	/// <summary>
	/// Builds the battle sync payload: battle id, both timestamps widened to long, the current
	/// sequence number, and the actions only when the list is not null. After sending, the counter
	/// moves on, so successive calls carry 0, 1, 2… across both commands.
	/// </summary>
	protected void HijackSyncronizaion(string cmd, int battle_id, int last_ts, int actions_ts, List<string> actions)
	{
		Room room = currentBattleRoom();
		SFSObject sendParams = new SFSObject();

		sendParams.PutInt("battle_id", battle_id);
		sendParams.PutLong("last_ts", last_ts);
		sendParams.PutLong("actions_ts", actions_ts);

		sendParams.PutInt("__sync_num", hijack_sync_num);

		if (actions != null) {
			SFSArray arr = new SFSArray();
			foreach (string action in actions) {
				arr.AddUtfString(action);
			}

			sendParams.PutSFSArray("actions", arr);
		}

		// The fourth argument asks SmartFox to send over UDP, which happens only after OnUDPInit
		// reported success.
		ExtensionRequest request = new ExtensionRequest(cmd, sendParams, null, UdpInitialized);

		smartFox.Send(request);

		hijack_sync_num++;
	}

	public void HijackSync(int battle_id, int last_ts, int actions_ts, List<string> actions)
	{
		HijackSyncronizaion("sync_battle", battle_id, last_ts, actions_ts, actions);
	}

	public void HijackAsync(int battle_id, int last_ts, int actions_ts, List<string> actions)
	{
		HijackSyncronizaion("async_battle", battle_id, last_ts, actions_ts, actions);
	}

	/// <summary>
	/// Filled from each item of an update_battle "actions" array; n stays 0 when the item has no
	/// "n".
	/// </summary>
	public struct BattleActionStruct
	{
		public long ts;
		public int n;
		public string s;
		public string action;
	}

	public class onUnitDonatedStruct 
	{
		public string donor_uid;
		public string donor_name;
		public string unit_code;
	}

	/// <summary>
	/// Filled from a squad_squadwar_battle command and passed to onSquadSquadWarBattle.
	/// </summary>
	public struct OnSquadSquadWarBattleData
	{
		// battle info
		public string attacker_uid;
		public string attacker_name;
		public string attacker_squad_name;
		public string defender_uid;
		public string defender_name;
		public string defender_squad_name;
		public bool battle_over;
		public int defender_locked_till;
		public bool can_show_live_replay;
	}

	/// <summary>
	/// Red and blue worlds hold the decoded JSON of the matching "worlds" entries; the uids come
	/// from the "data" object.
	/// </summary>
	public struct onBattleChangedStruct
	{
		public string red_uid;
		public string blue_uid;
		public Dictionary<string, object> battle_json;
		public Dictionary<string, object> blue_world;
		public Dictionary<string, object> red_world;
	}

	public struct onBattleOkStruct
	{
		public long ts;
		public int n;
	}

	/// <summary>
	/// __sync_num and ts are 0, and actions is null, when the server omits them.
	/// </summary>
	public struct onBattleUpdatedStruct
	{
		public List<BattleActionStruct> actions;
		public long ts;
		public Int32 __sync_num;
	}

	private void InitUDP()
	{
		onUDPInit.fire(false);
	}

	// return null if no rooms have been joined
	private SFSRoom currentSquadRoom()
	{
		// Finds the joined room by name under the shared lock. It returns null when there is no
		// client, no room id, or the room is not joined yet.
		lock (messagesLocker) {
			if (smartFox == null || String.IsNullOrEmpty(currentSquadRoomId) || smartFox.JoinedRooms == null) {
				return null;
			}
			var room = smartFox.JoinedRooms.Find(room_ => room_.Name == currentSquadRoomId);
			return room != null ? (SFSRoom)room : null;
		}
	}

	// return null if no rooms have been joined
	private SFSRoom currentGlobalChatRoom()
	{
		lock (messagesLocker) {
			if (smartFox == null || String.IsNullOrEmpty(globalChatRoomId) || smartFox.JoinedRooms == null) {
				return null;
			}
			var room = smartFox.JoinedRooms.Find(room_ => room_.Name == globalChatRoomId);
			return room != null ? (SFSRoom)room : null;
		}
	}

	/// <summary>
	/// Null until the squad room is actually joined.
	/// </summary>
	public string CurrentSquadRoomName
	{
		get {
			var room = currentSquadRoom();
			return room == null ? null : room.Name;
		}
	}

	public string CurrentGlobalChatRoomName
	{
		get {
			var room = currentGlobalChatRoom();
			return room == null ? null : room.Name;
		}
	}

	// return null if no rooms have been joined
	private SFSRoom currentBattleRoom()
	{
		// Returns the first joined room in the "battle" group, found under the same lock as the
		// other room lookups.
		lock (messagesLocker) {
			if (smartFox == null || smartFox.JoinedRooms == null) {
				return null;
			}
			var room = smartFox.JoinedRooms.Find(room_ => room_.GroupId == "battle");
			return room != null ? (SFSRoom)room : null;
		}
	}

	/// <summary>
	/// Builds a ChatMessage, fills the default sender fields, lets params_processor adjust it,
	/// serializes it without nulls and sends it as a public message. It then adds the message to
	/// the local list at once, so the sender sees it without waiting for the server.
	/// </summary>
	private void sendPublicMessageToRoom(string message, SFSRoom room, Action<SyncData.ChatMessage> params_processor = null)
	{
		if (smartFox == null) {
			zalleZo.Error(this, "smartFox is null, but trying to sendPublicMessageToRoom");
			return;
		}
		zalleZo.Internal(this, "Sending chat message: " + message);

		if (room == null) {
			zalleZo.Debug(this, "Can't send message - not in room");
			return;
		}

		SyncData.ChatMessage message_struct = new SyncData.ChatMessage();
		message_struct.message = message;
		message_struct.type = ChatMessageMode.Message;

		addDefaultFieldsForMessage(message_struct);
		if (params_processor != null) {
			params_processor(message_struct);
		}

		string serialized_message = SerializeNoNulls(message_struct);
		
		PublicMessageRequest request = new PublicMessageRequest(serialized_message, null, room);
		smartFox.Send(request);

		// Any room other than the current squad room goes to the global list. If the server sends
		// the message back, addChatMessageUniq drops the copy when its getIdent matches.
		var messages_queue = (room != currentSquadRoom()) ? global_chat_messages : squad_messages;
		var m = addChatMessageUniq(messages_queue, message_struct);
		if (m != null) {
			if (room == currentSquadRoom()) {
				onNewPublicMessage.fire(m);
			} else {
				onNewGlobalChatPublicMessage.fire(m);
			}
		}
	}

	/// <summary>
	/// Later checks override earlier ones, so stage beats beta and beta beats SFEnv. For example,
	/// SFEnv "qa" on a beta build gives "sf_connection_beta".
	/// </summary>
	private string configSection()
	{
		string section = "sf_connection";
		if (!String.IsNullOrEmpty(DeviceFeatures.SFEnv)) {
			section = "sf_connection_" + DeviceFeatures.SFEnv;
		}
		if (Feature.IsItBeta()) {
			section = "sf_connection_beta";
		}
		if (Feature.IsItStage()) {
			section = "sf_connection_stage";
		}
		zalleZo.Info(this, "Selected sf config section: " + section);
		return section;
	}

	/// <summary>
	/// Fills id, server time and the user's identity. Squad role, id and name are added only when
	/// the player is in a squad whose name is not empty.
	/// </summary>
	private void addDefaultFieldsForMessage(SyncData.ChatMessage message)
	{
		message.id = fetch_message_id();
		message.timestamp = SyncQueue.get.serverTimeSec;
		message.sender_uid = UserInfo.get.uniqueIdentifier;
		message.sender_name = UserInfo.get.userName;
		message.sender_level = UserInfo.get.level;
		if (ClassSingleton<LibModel>.get.IsInSquad && ClassSingleton<LibModel>.get.OurSquadBasicInfo != null) {
			if (String.IsNullOrEmpty(ClassSingleton<LibModel>.get.OurSquadBasicInfo.name)) {
				zalleZo.Error(this, "Error adding default fields: squad name is empty!");
			} else {
				message.sender_squad_role = ClassSingleton<LibModel>.get.OurSquadBasicInfo.role;
				message.squad_id = ClassSingleton<LibModel>.get.squadId;
				message.sender_squad_name = ClassSingleton<LibModel>.get.OurSquadBasicInfo.name;
			}
		}
	}

	/// <summary>
	/// Adds the squad room name only while the squad chat is joined; otherwise the request goes
	/// without it.
	/// </summary>
	private void addSquadRoomNameToParams(SFSObject req_params)
	{
		if (isSquadChatAvailable()) {
			if (String.IsNullOrEmpty(currentSquadRoom().Name)) {
				zalleZo.Error(this, "Error adding default fields: squad room name is empty!");
			} else {
				req_params.PutUtfString("squad_room_name", currentSquadRoom().Name);
			}
		}
	}

	/// <summary>
	/// On success, Login runs and the back-off resets. On failure, the delay grows and Connect is
	/// scheduled with it, while the failed client stays until ConnectToSmarfox replaces it.
	/// </summary>
	private void OnConnection(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnConnection: Empty event");
			return;
		}
		bool success = (bool)evt.Params ["success"];
		string errorMessage =  (string)evt.Params ["errorMessage"];

		zalleZo.Internal(this, "On Connection callback got: " + success + " (error : <" + errorMessage + ">)");

		if (success) {
			Login();

			_errorReconnectIntervalSeconds = null;
		} else {
			// With, say, an interval of 5, a coefficient of 2 and a maximum of 60, repeated
			// failures wait 5, 10, 20, 40, 60, 60… seconds. Mathf.Clamp keeps every value between
			// the interval and the maximum.
			_errorReconnectIntervalSeconds = _errorReconnectIntervalSeconds == null ?
				ConfigConstants.smartfox_reconnect_interval_seconds :
				Mathf.Clamp(_errorReconnectIntervalSeconds.Value * ConfigConstants.smartfox_reconnect_multiplication_coef,
					ConfigConstants.smartfox_reconnect_interval_seconds,
					ConfigConstants.smartfox_reconnect_max_interval_seconds);

			zalleZo.Warn(this, "OnConnection -> _errorReconnectIntervalSeconds = " + _errorReconnectIntervalSeconds);
			Connect(_errorReconnectIntervalSeconds.Value);
		}
	}

	/// <summary>
	/// A missing password is only logged; the request is still sent with a null "pass".
	/// </summary>
	private void Login()
	{
		if (smartFox == null) {
			zalleZo.Error(this, "smartFox is null, but trying to Login");
			return;
		}
		if (ClassSingleton<LibModel>.get.SFLoginPassword == null) {
			zalleZo.Error(this, "Logging before recieved password! This is undefined behaviour!");
		}

		Dictionary<string, object> sf_connection_data = Config.get.Value<Dictionary<string, object>>("realtime", configSection());
		String zone = DictionaryUtils.GetValueOrDefault(sf_connection_data, "zone", "GalaxyControl").ToString();

		SFSObject sendParams = new SFSObject();
		sendParams.PutUtfString("pass", ClassSingleton<LibModel>.get.SFLoginPassword);
		sendParams.PutUtfString("name", UserInfo.get.uniqueIdentifier);

		// User name is the unique id, the password argument is the current Unix timestamp as text,
		// and the zone comes from the same config section used to connect.
		LoginRequest request = new LoginRequest(UserInfo.get.uniqueIdentifier,
			DateTimeUtils.GetCurrentUNIXTimestamp().ToString(),
			zone,
			sendParams);
		smartFox.Send(request);
		zalleZo.Internal(this, "LoginRequest sent");
	}

	/// <summary>
	/// Clears chat state and flags and raises onDisconnect. It then reconnects on the next frame
	/// unless the reason was manual, ban or kick. A kick also releases the client and shows a popup
	/// that can only restart.
	/// </summary>
	private void OnConnectionLost(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnConnectionLost: Empty event");
			return;
		}

		string reason = evt.Params["reason"].ToString();
		zalleZo.Internal(this, "OnConnectionLost: reason: " + reason);

		// reset chat history positions
		ResetChatsHistoryDownloadInfoData();

		// clear all messages
		ClearSquadMessages();
		ClearGlobalChatMessages();

		isLoggedIn = false;
		UdpInitialized = false;
		onDisconnect.fire();

		var valid_disconnection_reasons = new List<string>() {
			ClientDisconnectionReason.MANUAL,
			ClientDisconnectionReason.BAN,
			ClientDisconnectionReason.KICK
		};

		// IndexOf is -1 for any reason outside the three listed, and that is the case that
		// reconnects.
		if (valid_disconnection_reasons.IndexOf(reason) == -1) {
			zalleZo.Internal(this, "OnConnectionLost -> Not found valid disconnection reasons -> reconnecting ...");
			Connect();
		} else if (reason == ClientDisconnectionReason.KICK) {
			zalleZo.Error(this, "Already logged in from another device!");
			Disconnect();
			ShowGameIsRunningOnAnotherDevicePopup();
		}
	}

	private void ShowGameIsRunningOnAnotherDevicePopup()
	{
		App.get.ShowPopups(new PopupParameters[] {
			new PopupParameters {
				popup_type = "info",
				no_close = true,
				description = "server_popup_game_is_running_on_another_device_desc",
				title = "server_popup_game_is_running_on_another_device_title",
				buttons = new PopupButton[] {
					new PopupButton {
						text = "ds_restart",
						action = "restart"
					}
				}
			}
		});
	}

	/// <summary>
	/// Raised when the client falls back to BlueBox HTTP tunnelling; the fallback is reported to
	/// StatUtils.
	/// </summary>
	private void OnConnectionAttemptHttp(BaseEvent evt)
	{
		zalleZo.Internal(this, "[WARN] SF Connecting through http");
		MonoSingleton<StatUtils>.get.sendSFConnectionHttp();
	}

	private void OnConnectionResume(BaseEvent evt)
	{
		zalleZo.Internal(this, "OnConnectionResume");
	}

	private void OnConnectionRetry(BaseEvent evt)
	{
		zalleZo.Internal(this, "OnConnectionRetry");
	}

	/// <summary>
	/// Stores the outcome in UdpInitialized, which decides the transport for later battle sync
	/// requests, and passes it on through onUDPInit.
	/// </summary>
	private void OnUDPInit(BaseEvent evt)
	{
		if ((bool)evt.Params["success"]) {
			zalleZo.Info(this, "UDP initialized");
			UdpInitialized = true;
			onUDPInit.fire(true);
		} else {
			zalleZo.Error(this, "UDP failed to initialize");
			UdpInitialized = false;
			onUDPInit.fire(false);
		}
	}

	private void OnSocketError(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnSocketError: Empty event");
			return;
		}
		zalleZo.Internal(this, "OnSocketError: " + evt.Params["errorMessage"].ToString() + "; code: " + evt.Params["errorCode"].ToString());
	}

	/// <summary>
	/// Marks the login, reports UDP state, turns on lag monitoring when configured, and publishes
	/// client version user variables. onLoggedIn is raised last, so subscribers that join rooms
	/// find isLoggedIn already true.
	/// </summary>
	private void OnLogin(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnLogin: Empty event");
			return;
		}

		zalleZo.Internal(this, "Logged in successfully");
		isLoggedIn = true;

		if (DeviceFeatures.UseUDP) {
			InitUDP();
		} else {
			onUDPInit.fire(false);
		}

		// Monitoring is on whenever the lag_monitor_enabled constant has any non-null value. The
		// interval falls back to 4 when its constant is missing.
		var lag_monitor_enabled_dict = LibProcessor.GetConfigConstantByCode("lag_monitor_enabled");
		bool lag_monitor_enabled = ConfigConstants.GetConstantValue(lag_monitor_enabled_dict) != null;
		var lag_monitor_interval_dict = LibProcessor.GetConfigConstantByCode("lag_monitor_interval");
		int lag_monitor_interval = ConfigConstants.GetConstantValue(lag_monitor_interval_dict) != null ?
			(int)ConfigConstants.GetConstantValue(lag_monitor_interval_dict) : 4;
		if (lag_monitor_enabled) {
			zalleZo.Internal(this, "Enabling lag monitoring with interval: " + lag_monitor_interval);
			try {
				smartFox.EnableLagMonitor(true, lag_monitor_interval);
			} catch (UnauthorizedAccessException e) {
				zalleZo.Error(e);
			}
		}

		List<UserVariable> sfsVariables = new List<UserVariable>();

		sfsVariables.Add(new SFSUserVariable("build_number", BuildSettings.VERSION_NUMBER));
		sfsVariables.Add(new SFSUserVariable("ai_version", 20));
		sfsVariables.Add(new SFSUserVariable("min_ai_version", 17));
		sfsVariables.Add(new SFSUserVariable("develop_build", BuildSettings.DEVELOP_BUILD));

		smartFox.Send(new SetUserVariablesRequest(sfsVariables));

		try {
			onLoggedIn.fire();
		} catch (UnauthorizedAccessException e) {
			zalleZo.Error(e);
		}
	}

	private void OnLoginError(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnLoginError: Empty event");
			return;
		}
		zalleZo.Internal(this, "Login error: " + evt.Params["errorMessage"].ToString() + "; code: " + evt.Params["errorCode"].ToString());
		isLoggedIn = false;
	}

	private void OnLogout(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnLogout: Empty event");
			return;
		}
		zalleZo.Internal(this, "OnLogout");
		if (currentSquadRoom() != null) {
			ClearSquadMessages();
		}
		if (currentGlobalChatRoom() != null) {
			ClearGlobalChatMessages();
		}
		isLoggedIn = false;
	}

	private void OnRoomAdd(BaseEvent evt)
	{
	}

	private void OnRoomCreationError(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnRoomCreationError: Empty event");
			return;
		}
		zalleZo.Internal(this, "OnRoomCreationError: " + evt.Params["errorMessage"].ToString() + "; code: " + evt.Params["errorCode"].ToString());
	}

	public bool ShouldRunInDebugMode()
	{
		return Feature.IsItStage() && Feature.SFDebug();
	}

	/// <summary>
	/// ThreadSafeMode makes SmartFox queue events for ProcessEvents in Update instead of calling
	/// handlers on its network thread.
	/// </summary>
	private void CreateSmartFoxInstance()
	{
		smartFox = new SmartFox();
		smartFox.ThreadSafeMode = true;
		smartFox.Debug = ShouldRunInDebugMode();

		zalleZo.Internal(this, "Smartfox created");
	}

	/// <summary>
	/// Every handler added here is removed as a group by RemoveAllEventListeners in
	/// DisconnectAndReleaseSmartFox.
	/// </summary>
	private void RegisterSmartfoxCallbacks()
	{
		if (smartFox == null) {
			zalleZo.Error(this, "smartFox is null, but trying to RegisterSmartfoxCallbacks");
			return;
		}
		smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		smartFox.AddEventListener(SFSEvent.CONNECTION_ATTEMPT_HTTP, OnConnectionAttemptHttp);
		smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		smartFox.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
		smartFox.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
		smartFox.AddEventListener(SFSEvent.SOCKET_ERROR, OnSocketError);
		smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
		smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		smartFox.AddEventListener(SFSEvent.LOGOUT, OnLogout);
		smartFox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
		smartFox.AddEventListener(SFSEvent.ROOM_ADD, OnRoomAdd);
		smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
		smartFox.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, OnRoomCreationError);
		smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
		smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
		smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);

		// PING_PONG arrives only after OnLogin has enabled the lag monitor.
		smartFox.AddEventListener(SFSEvent.PING_PONG, OnLag);

		smartFox.AddLogListener(LogLevel.DEBUG, OnDebugMessage);
		smartFox.AddLogListener(LogLevel.INFO, OnInfoMessage);
		smartFox.AddLogListener(LogLevel.WARN, OnWarnMessage);
		smartFox.AddLogListener(LogLevel.ERROR, OnErrorMessage);

		zalleZo.Internal(this, "Callbacks registered");
	}

	// returns the excepted room, or null if it was not joined
	private SFSRoom leaveAllRoomsExcept(string room_name_to_except)
	{
		// Sends a leave for each joined room except the named one and returns that one if it is
		// joined. The leaves take effect later, when the server answers.
		SFSRoom current_room = null;
		if (smartFox != null && smartFox.JoinedRooms != null) {
			lock (messagesLocker) {
				foreach (var room in smartFox.JoinedRooms) {
					if (room.Name != room_name_to_except) {
						smartFox.Send(new Sfs2X.Requests.LeaveRoomRequest(room));
					} else {
						current_room = (SFSRoom)room;
					}
				}
			}
		}
		return current_room;
	}

	private void ClearSquadMessages()
	{
		if (squad_messages != null) {
			lock (messagesLocker) {
				squad_messages.Clear();
			}
		}
	}

	private void ClearGlobalChatMessages()
	{
		if (global_chat_messages != null) {
			lock (messagesLocker) {
				global_chat_messages.Clear();
			}
		}
	}

	#region Global Chat Methods

	/// <summary>
	/// Static per-room paging state: the next history position and the number of history replies
	/// received. It is shared by all instances and survives destruction until a reset clears it.
	/// </summary>
	private static Dictionary<string, int> _chatsPos = new Dictionary<string, int>();
	private static Dictionary<string, int> _historyDownloadedPagesCount = new Dictionary<string, int>();

	/// <summary>
	/// Dispatches server extension commands by their "cmd" string. Chat commands use the event
	/// context to find the source room and its list; other commands are turned into the matching
	/// static events.
	/// </summary>
	private void OnExtensionResponse(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnExtensionResponse: Empty event");
			return;
		}

		string cmd = evt.Params["cmd"].ToString();
		if (String.IsNullOrEmpty(cmd)) {
			zalleZo.Error(this, "Got extension response without cmd");
			return;
		}

		SFSObject ext_data = (SFSObject)evt.Params["params"];
		if (cmd == "room_history") {
			zalleZo.Internal(this, "Got history");
		}

		// The context receives both rooms and both lists. Its is_error, sourceRoom and
		// current_messages_queue are what the chat branches below rely on.
		CurrentContextForEvent currentContextForEvent = new CurrentContextForEvent(
			evt,
			currentSquadRoom(),
			currentGlobalChatRoom(),
			squad_messages,
			global_chat_messages
		);

		// Handles one page of history. New messages are added, the list is sorted, and the paging
		// position is saved. An empty page with more history left requests the next page;
		// otherwise onHistoryLoaded is raised.
		if (cmd == "room_history") {
			bool first_batch = ext_data.GetBool("first_batch");
			int? pos = GetHistoryPosValue(ext_data);

			if (currentContextForEvent.is_error) {
				zalleZo.Debug(this, "Can't evaluate current context for this event");
				return;
			}

			if (connection_to_squad_history_stopWatch.IsRunning) {
				connection_to_squad_history_stopWatch.Stop();
				zalleZo.Internal(this, "Time from connection to squad history: " + connection_to_squad_history_stopWatch.ElapsedMilliseconds);
			}

			if (connection_to_global_chat_history_stopWatch.IsRunning) {
				connection_to_global_chat_history_stopWatch.Stop();
				zalleZo.Internal(this, "Time from connection to global chat history: " + connection_to_global_chat_history_stopWatch.ElapsedMilliseconds);
			}

			string historyString = ext_data.GetUtfString("history");

			int added_message_count = 0;
			int total_message_count = 0;

			// Treats null, empty, "[]" and "[{}]" as a page with no messages, without
			// deserializing.
			bool noMessages = String.IsNullOrEmpty(historyString) || string.Equals(historyString, "[]") || string.Equals(historyString, "[{}]");
			if (!noMessages) {
				try {
					List<SyncData.ChatMessage> messages = JsonReader.Deserialize<List<SyncData.ChatMessage>>(historyString);
					total_message_count = messages.Count;

					foreach (SyncData.ChatMessage message in messages) {
						if (IsEmptyMessage(message)) {
							continue;
						}

						// Pages after the first are older history, so they go to the top;
						// SortMessages orders the whole list afterwards anyway.
						var m = addChatMessageUniq(currentContextForEvent.current_messages_queue, message, !first_batch);
						if (m != null) {
							added_message_count++;
						}
					}
					SortMessages(currentContextForEvent);
				} catch (Exception e) {
					zalleZo.Error(e);
				}
			} else {
				zalleZo.Warn(this, "History is empty");
			}

			zalleZo.Internal(this, "Loaded history. Total recv: " + total_message_count + ". Added: " + added_message_count);

			RememberLoadingHistorySupportInfo(currentContextForEvent, pos);

			// if Total == 0 and pos != null
			if (noMessages && pos != null) {
				// Skips over empty pages. If pos 40 returns nothing, history_for_pos is sent with
				// 40, and this repeats until a page has messages or the position runs out.
				LoadNextPos(currentContextForEvent.sourceRoom.Name);
			} else {
				onHistoryLoaded.fire();
			}
		} else if (cmd == "kicked_from_squad") {
			// Acts only when the kick names the current squad room. The id is cleared, that room's
			// paging and the squad list are dropped, and onKickedFromSquad is raised.
			String squadRoomName = ext_data.GetUtfString("squad_room_name");

			if (currentSquadRoomId == squadRoomName) {
				currentSquadRoomId = null;
				ClearChatHistoryDownloadInfoData(squadRoomName);
				ClearSquadMessages();
				onKickedFromSquad.fire();
			}
		} else if (cmd == "message_to_room") {

			if (currentContextForEvent.is_error) {
				zalleZo.Debug(this, "Can't evaluate current context for this event");
				return;
			}

			// A chat message pushed as an extension command; it goes through the same
			// de-duplication and events as OnPublicMessage.
			string messageString = ext_data.GetUtfString("message");
			if (!String.IsNullOrEmpty(messageString)) {
				try {
					SyncData.ChatMessage message = JsonReader.Deserialize<SyncData.ChatMessage>(messageString);
					var m = addChatMessageUniq(currentContextForEvent.current_messages_queue, message);
					if (m != null) {
						if (currentContextForEvent.sourceRoom == currentSquadRoom()) {
							onNewPublicMessage.fire(m);
						} else {
							onNewGlobalChatPublicMessage.fire(m);
						}
					}
				} catch (Exception e) {
					zalleZo.Error(e);
				}
			} else {
				zalleZo.Warn(this, "message is empty");
			}
		} else if (cmd == "squad_updated") {
			onSquadChanged.fire();
		} else if (cmd == "squad_squadwar_battle") {
			OnSquadSquadWarBattleData  dat;
			dat.attacker_uid = ext_data.GetUtfString("attacker_uid");
			dat.attacker_name = ext_data.GetUtfString("attacker_name");
			dat.attacker_squad_name = ext_data.GetUtfString("attacker_squad_name");

			dat.defender_uid = ext_data.GetUtfString("defender_uid");
			dat.defender_name = ext_data.GetUtfString("defender_name");
			dat.defender_squad_name = ext_data.GetUtfString("defender_squad_name");
			dat.battle_over = ext_data.GetBool("battle_over");
			dat.defender_locked_till = ext_data.GetInt("defender_locked_till");
			dat.can_show_live_replay = ext_data.GetBool("can_show_live_replay");

			onSquadSquadWarBattle.fire(dat);
		} else if (cmd == "squad_squadwar_state_changed") {
			// Integers that are not defined in SquadWarState are logged and dropped, so
			// subscribers receive only valid enum values.
			int newState = ext_data.GetInt("state");
			if (Enum.IsDefined(typeof(SyncData.SquadWarState), newState)) {
				onSquadSquadWarStateChanged.fire((SyncData.SquadWarState)newState);
			} else {
				zalleZo.Error(this, "Can't cast new squadwar state " + newState + " to SquadWarState enum! Doing nothing.");
			}
		} else if (cmd == "donate_unit") {
			// These donation branches read the same three fields but raise different events, in
			// the order recipient, unit, token.
			string unit_code = ext_data.GetUtfString("unit_code");
			string recipient_uid = ext_data.GetUtfString("recipient_uid");
			string token = ext_data.GetUtfString("token");
			onDonateUnit.fire(recipient_uid, unit_code, token);
		} else if (cmd == "squad_war_donate_unit") {
			string unit_code = ext_data.GetUtfString("unit_code");
			string recipient_uid = ext_data.GetUtfString("recipient_uid");
			string token = ext_data.GetUtfString("token");
			onSquadWarDonateUnit.fire(recipient_uid, unit_code, token);
		} else if (cmd == "squad_donate_limit_reached") {
			string unit_code = ext_data.GetUtfString("unit_code");
			string recipient_uid = ext_data.GetUtfString("recipient_uid");
			string token = ext_data.GetUtfString("token");
			onDonateLimitReached.fire(recipient_uid, unit_code, token);
		} else if (cmd == "squad_war_donate_limit_reached") {
			string unit_code = ext_data.GetUtfString("unit_code");
			string recipient_uid = ext_data.GetUtfString("recipient_uid");
			string token = ext_data.GetUtfString("token");
			onSquadWarDonateLimitReached.fire(recipient_uid, unit_code, token);
		} else if (cmd == "squad_unit_donated") {
			string donor_uid = ext_data.GetUtfString("donor_uid");
			string donor_name = ext_data.GetUtfString("donor_name");
			string unit_code = ext_data.GetUtfString("unit_code");
			onUnitDonatedStruct st = new onUnitDonatedStruct();
			st.donor_uid = donor_uid;
			st.donor_name = donor_name;
			st.unit_code = unit_code;
			onUnitDonated.fire(st);
		} else if (cmd == "squad_unit_donated_to_squad_war") {
			string donor_uid = ext_data.GetUtfString("donor_uid");
			string donor_name = ext_data.GetUtfString("donor_name");
			string unit_code = ext_data.GetUtfString("unit_code");
			onUnitDonatedStruct st = new onUnitDonatedStruct();
			st.donor_uid = donor_uid;
			st.donor_name = donor_name;
			st.unit_code = unit_code;
			onUnitDonatedToSquadWar.fire(st);
		} else if (cmd == "info_unit_donated_by_someone_in_squad") {
			string donor_uid = ext_data.GetUtfString("donor_uid");
			string recipient_uid = ext_data.GetUtfString("recipient_uid");
			string unit_code = ext_data.GetUtfString("unit_code");
			onInfoUnitDonated.fire(donor_uid, recipient_uid, unit_code);
		} else if (cmd == "info_unit_donated_by_someone_in_squad_war") {
			string donor_uid = ext_data.GetUtfString("donor_uid");
			string recipient_uid = ext_data.GetUtfString("recipient_uid");
			string unit_code = ext_data.GetUtfString("unit_code");
			onInfoUnitDonatedToSquadWar.fire(donor_uid, recipient_uid, unit_code);
		} else if (cmd == "onlines") {
			var uid = ext_data.GetUtfString("uid");
			var data_str = ext_data.GetUtfString("onlines_data");
			var version = ext_data.GetInt("version");
			var token = ext_data.GetUtfString("token");

			// This event is checked for null and invoked directly, unlike the others, which go
			// through fire.
			if (onOnlineUpdated != null) {
				onOnlineUpdated(uid, data_str, version, token);
			}
		} else if (cmd == "battle_changed") {
			zalleZo.Info(this, "Got battle_changed");
			processBattleChanged(ext_data);
		} else if (cmd == "update_battle") {
			zalleZo.Info(this, "Got update_battle");
			processBattleUpdated(ext_data);
		} else if (cmd == "battle_ok") {
			processBattleOk(ext_data);
		} else if (cmd == "battle_room_error_joining") {
			zalleZo.Info(this, "Error joining to room " + ext_data.GetInt("battle_id") + ": " + ext_data.GetUtfString("error"));
		} else {
			zalleZo.Internal(this, "[WARN] Unknown command: " + cmd);
		}
	}

	/// <summary>
	/// Saves the page position for the source room, or removes it at the end of history, and counts
	/// one more downloaded page. For example, the first reply with pos 40 stores 40 and sets the
	/// count to 1.
	/// </summary>
	private static void RememberLoadingHistorySupportInfo(CurrentContextForEvent currentContextForEvent, int? pos)
	{
		bool needToRememberRoomHistoryInfo = currentContextForEvent.sourceRoom != null && !string.IsNullOrEmpty(currentContextForEvent.sourceRoom.Name);
		if (needToRememberRoomHistoryInfo) {
			if (pos != null) {
				_chatsPos[currentContextForEvent.sourceRoom.Name] = pos.Value;
			} else {
				_chatsPos.Remove(currentContextForEvent.sourceRoom.Name);
			}
			var pagesCount = _historyDownloadedPagesCount.ContainsKey(currentContextForEvent.sourceRoom.Name) ? _historyDownloadedPagesCount[currentContextForEvent.sourceRoom.Name] : 0;
			_historyDownloadedPagesCount[currentContextForEvent.sourceRoom.Name] = pagesCount + 1;
		}
	}

	/// <summary>
	/// Returns 0 for an empty name or a room with no recorded pages.
	/// </summary>
	public static int GetDownloadedHistoryPagesCount(string roomName)
	{
		int result = 0;
		if (string.IsNullOrEmpty(roomName)) {
			return result;
		}
		return _historyDownloadedPagesCount.ContainsKey(roomName) ? _historyDownloadedPagesCount[roomName] : 0;
	}

	/// <summary>
	/// A message counts as empty only when it has no sender name and no positive timestamp; such
	/// entries in a history page are skipped.
	/// </summary>
	private static bool IsEmptyMessage(SyncData.ChatMessage message)
	{
		return string.IsNullOrEmpty(message.sender_name) && message.timestamp <= 0;
	}

	/// <summary>
	/// A missing or negative "pos" gives null, meaning no more history: pos -1 gives null, pos 40
	/// gives 40.
	/// </summary>
	private static int? GetHistoryPosValue(SFSObject ext_data)
	{
		int? result = null;

		if (ext_data == null) {
			return result;
		}

		if (ext_data.ContainsKey("pos")) {
			result = ext_data.GetInt("pos");
		}

		// if end of history
		if (result != null && result < 0) {
			result = null;
		}
		return result;
	}

	private static void SortMessages(CurrentContextForEvent currentContextForEvent)
	{
		if (currentContextForEvent == null || currentContextForEvent.current_messages_queue == null) {
			return;
		}
		var messagesQueue = currentContextForEvent.current_messages_queue;
		// Sorts in place into ascending order, oldest first.
		messagesQueue.Sort(delegate(SyncData.ChatMessage p1, SyncData.ChatMessage p2) {
			// The sort key is timestamp then id, so two messages with equal timestamps are ordered
			// by their local id.
			if (p1.timestamp != p2.timestamp) { return p1.timestamp > p2.timestamp ? 1 : -1; }
			if (p1.id == p2.id) { return 0; }
			return p1.id > p2.id ? 1 : -1;
		});
	}

	/// <summary>
	/// Clears the paging state for every room; it runs on release and on connection loss.
	/// </summary>
	private void ResetChatsHistoryDownloadInfoData()
	{
		_chatsPos.Clear();
		_historyDownloadedPagesCount.Clear();
	}

	private void ClearChatHistoryDownloadInfoData(string roomName)
	{
		if (string.IsNullOrEmpty(roomName)) {
			return;
		}
		_chatsPos.Remove(roomName);
		_historyDownloadedPagesCount.Remove(roomName);
	}

	/// <summary>
	/// True while a next history position is stored for the room, that is, until a reply marked the
	/// end.
	/// </summary>
	public static bool AreThereMessagesToDownload(string roomName)
	{
		if (string.IsNullOrEmpty(roomName)) {
			return false;
		}
		return _chatsPos.ContainsKey(roomName);
	}

	/// <summary>
	/// Passes the server's ts and n on unchanged through onBattleOk.
	/// </summary>
	private void processBattleOk(SFSObject ext_data)
	{
		onBattleOkStruct m;
		m.ts = ext_data.GetLong("ts");
		m.n = ext_data.GetInt("n");
		onBattleOk.fire(m);
	}

	/// <summary>
	/// Copies the fields the server sent and leaves the rest at their defaults. An exception while
	/// reading is logged and onBattleUpdated is not raised for that message.
	/// </summary>
	private void processBattleUpdated(SFSObject ext_data)
	{
		try {
			onBattleUpdatedStruct m;
			m.actions = null;
			m.ts = 0;
			m.__sync_num = 0;

			if (ext_data.ContainsKey("ts")) {
				m.ts = ext_data.GetLong("ts");
			}
			if (ext_data.ContainsKey("__sync_num")) {
				m.__sync_num = ext_data.GetInt("__sync_num");
			}
			if (ext_data.ContainsKey("actions")) {
				var actionsList = new List<BattleActionStruct>();
				var jsonArray = ext_data.GetSFSArray("actions");
				for (int i = 0; i < jsonArray.Size(); ++i) {
					var item = (SFSObject)jsonArray.GetSFSObject(i);

					BattleActionStruct action = new BattleActionStruct();

					action.ts = item.GetLong("ts");
					action.s = item.GetUtfString("s");
					action.action = item.GetUtfString("action");

					if (item.ContainsKey("n")) {
						action.n = item.GetInt("n");
					}

					actionsList.Add(action);
				}
				m.actions = actionsList;
			}
			onBattleUpdated.fire(m);
		} catch (Exception e) {
			zalleZo.Error(e);
		}
	}

	/// <summary>
	/// Reads both player uids from "data" and decodes each world's JSON. A bad payload is logged
	/// and the event is skipped.
	/// </summary>
	private void processBattleChanged(SFSObject ext_data)
	{
		try {
			onBattleChangedStruct m;
			m.red_uid = null;
			m.blue_uid = null;
			m.blue_world = null;
			m.red_world = null;
			m.battle_json = null;

			if (ext_data.ContainsKey("data")) {
				var data = ext_data.GetSFSObject("data");
				if (data.ContainsKey("red_uid")) {
					m.red_uid = data.GetUtfString("red_uid");
				}
				if (data.ContainsKey("blue_uid")) {
					m.blue_uid = data.GetUtfString("blue_uid");
				}
			}

			if (ext_data.ContainsKey("worlds")) {
				var worlds = ext_data.GetSFSArray("worlds");
				foreach (SFSObject world in (IEnumerable)worlds) {
					// A world tagged "r" becomes the red world and any other tag the blue; if two
					// entries share a side, the later one wins.
					if (world.GetUtfString("s") == "r") {
						m.red_world = JsonReader.Deserialize<Dictionary<string, object>>(world.GetUtfString("data"));
					} else {
						m.blue_world = JsonReader.Deserialize<Dictionary<string, object>>(world.GetUtfString("data"));
					}
				}
			}
			onBattleChanged.fire(m);
		} catch (Exception e) {
			zalleZo.Error(e);
		}
	}

	/// <summary>
	/// Deserializes the room's public message and adds it to the list for its room. The message is
	/// raised as new only when it was not already in that list, so the sender's own message, added
	/// when it was sent, is not raised a second time.
	/// </summary>
	private void OnPublicMessage(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnPublicMessage: Empty event");
			return;
		}

		string messageString = (string)evt.Params["message"];
		User sender = (User)evt.Params["sender"];
		Room room = (Room)evt.Params["room"];

		CurrentContextForEvent curContextForEvent = new CurrentContextForEvent(evt,
			currentSquadRoom(),
			currentGlobalChatRoom(),
			squad_messages,
			global_chat_messages
		);

		if (curContextForEvent.is_error) {
			return;
		}

		try {
			SyncData.ChatMessage message = JsonReader.Deserialize<SyncData.ChatMessage>(messageString);
			var m = addChatMessageUniq(curContextForEvent.current_messages_queue, message);
			if (m != null) {
				if (curContextForEvent.sourceRoom == currentSquadRoom()) {
					onNewPublicMessage.fire(m);
				} else {
					onNewGlobalChatPublicMessage.fire(m);
				}
			}
		} catch (Exception e) {
			zalleZo.Error(e);
		}
	}

	/// <summary>
	/// Raises onUserEnter only for users entering the current squad room; arrivals in the global
	/// chat are ignored.
	/// </summary>
	private void OnUserEnterRoom(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnUserEnterRoom: Empty event");
			return;
		}

		User user = (User)evt.Params ["user"];
		if (user != null) {
			CurrentContextForEvent curContextForEvent = new CurrentContextForEvent(evt,
				currentSquadRoom(),
				currentGlobalChatRoom(),
				squad_messages,
				global_chat_messages
			);

			if (curContextForEvent.is_error) {
				return;
			}

			if (curContextForEvent.sourceRoom == currentSquadRoom()) {
				zalleZo.Internal(this, "OnUserEnterRoom: " + user.Name);
				onUserEnter.fire(user);
			}
		} else {
			zalleZo.Internal(this, "[WARN] Unknown user enter");
		}
	}

	/// <summary>
	/// Same filter as OnUserEnterRoom: only departures from the squad room reach onUserLeave.
	/// </summary>
	private void OnUserExitRoom(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnUserExitRoom: Empty event");
			return;
		}

		User user = (User)evt.Params ["user"];
		if (user != null) {
			CurrentContextForEvent curContextForEvent = new CurrentContextForEvent(evt,
				currentSquadRoom(),
				currentGlobalChatRoom(),
				squad_messages,
				global_chat_messages
			);

			if (curContextForEvent.is_error) {
				return;
			}

			if (curContextForEvent.sourceRoom == currentSquadRoom()) {
				zalleZo.Internal(this, "OnUserExitRoom: " + user.Name);
				onUserLeave.fire(user);
			}
		} else {
			zalleZo.Internal(this, "[WARN] Unknown user leave");
		}
	}

	private void OnDebugMessage(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnDebugMessage: Empty event");
			return;
		}
		string message = (string)evt.Params ["message"];
		zalleZo.Internal(this, "[SFS DEBUG] " + message);
	}

	private void OnInfoMessage(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnInfoMessage: Empty event");
			return;
		}

		string message = (string)evt.Params ["message"];
		zalleZo.Internal(this, "[SFS INFO] " + message);
	}

	private void OnWarnMessage(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnWarnMessage: Empty event");
			return;
		}

		string message = (string)evt.Params ["message"];
		zalleZo.Internal(this, "[SFS WARN] " + message);
	}

	private void OnErrorMessage(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnErrorMessage: Empty event");
			return;
		}

		string message = (string)evt.Params ["message"];
		zalleZo.Internal(this, "[SFS ERROR] " + message);
	}
	#endregion

	#region squad methods
	private bool deleteUserUnitsRequestFromMessages(string uid)
	{
		if (String.IsNullOrEmpty(uid)) {
			return false;
		}

		lock (messagesLocker) {
			var message = squad_messages.Find(m => m.type == ChatMessageMode.DonateMessage && m.sender_uid == uid);
			if (message != null) {
				squad_messages.Remove(message);
				return true;
			}
		}
		return false;
	}
	#endregion

	#region Utility methods
	/// <summary>
	/// Adds the message unless another with the same getIdent is already in the list; id -1 skips
	/// that check. It returns the added message, or null for a duplicate, which the callers use to
	/// decide whether to raise an event.
	/// </summary>
	private SyncData.ChatMessage addChatMessageUniq(List<SyncData.ChatMessage> messages, SyncData.ChatMessage chat_message, bool addToTop = false)
	{
		lock (messagesLocker) {
			var needToAdd = chat_message.id == -1 || !messageIdentInMessages(messages, chat_message);
			if (needToAdd) {
				if (addToTop) {
					messages.Insert(0, chat_message);
				} else {
					messages.Add(chat_message);
				}
				return chat_message;
			}
		}
		return null;
	}

	/// <summary>
	/// Linear scan comparing getIdent strings, so its cost grows with the list length.
	/// </summary>
	private bool messageIdentInMessages(List<SyncData.ChatMessage> messages, SyncData.ChatMessage message)
	{
		bool result = false;
		lock (messagesLocker) {
			string ident = message.getIdent();
			foreach (SyncData.ChatMessage m in messages) {
				if (m.getIdent() == ident) {
					result = true;
					break;
				}
			}
		}
		return result;
	}

	#endregion

	#region Connection and error processing
	/// <summary>
	/// Adds the room to the queue once, then sends the queue head if no join is in progress. Asking
	/// for A and then B sends A now; B is sent from OnRoomJoin or OnRoomJoinError once A finishes.
	/// </summary>
	private void JoinRoom(string roomName)
	{
		zalleZo.Internal(this, "Joining room: " + roomName);
		if (_roomsJoinQueue.FindIndex(rn => rn == roomName) == -1) {
			_roomsJoinQueue.Add(roomName);
		} else {
			zalleZo.Debug(this, "Already trying to connect to this room");
		}

		if (smartFox == null) {
			zalleZo.Error(this, "smartFox is null, but trying to JoinRoom");
			return;
		}
		// if we are not joining we should start joining the room. Otherwise do nothing - we will end with the joining rooms in the queue
		if (!smartFox.IsJoining) {
			sendJoinRoomRequest(_roomsJoinQueue[0]);
		} else {
			zalleZo.Debug(this, "Awating other join request to complete: " + _roomsJoinQueue[0]);
		}
	}

	private void sendJoinRoomRequest(string room_name)
	{
		if (smartFox == null) {
			zalleZo.Error(this, "smartFox is null, but trying to sendJoinRoomRequest");
			return;
		}
		zalleZo.Internal(this, "Sending join room request: " + room_name);
		smartFox.Send(new JoinRoomRequest(room_name));
	}

	/// <summary>
	/// Drops the failed head and moves on to the next queued room, so one failed room does not
	/// block the others.
	/// </summary>
	private void OnRoomJoinError(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnRoomJoinError: Empty event");
			return;
		}
		zalleZo.Internal(this, "OnRoomJoinError: " + evt.Params["errorMessage"].ToString() + "; code: " + evt.Params["errorCode"].ToString());
		if (_roomsJoinQueue.Count > 0) {
			_roomsJoinQueue.RemoveAt(0);
		}

		if (smartFox == null) {
			zalleZo.Error(this, "smartFox is null -> OnRoomJoinError");
			return;
		}

		// try to join next rooms if they are in the queue
		if (!smartFox.IsJoining && _roomsJoinQueue.Count > 0) {
			sendJoinRoomRequest(_roomsJoinQueue[0]);
		}
	}

	/// <summary>
	/// Since the room is joined at this point, currentGlobalChatRoom matches only the global chat
	/// room, and any other room, including a battle room, clears the squad list. The room's paging
	/// state is reset, then the next queued join is sent.
	/// </summary>
	private void OnRoomJoin(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnRoomJoin: Empty event");
			return;
		}
		Room room = (Room)evt.Params ["room"];
		zalleZo.Internal(this, "Room " + room.Name + " joined successfully");

		// We don't know what room we joined - squad or global chat
		if (room == currentGlobalChatRoom()) {
			ClearGlobalChatMessages();
		} else {
			ClearSquadMessages();
		}

		ClearChatHistoryDownloadInfoData(room.Name);

		if (_roomsJoinQueue.Count > 0) {
			_roomsJoinQueue.RemoveAt(0);
		}
		if (_roomsJoinQueue.Count > 0) {
			sendJoinRoomRequest(_roomsJoinQueue[0]);
		}
	}

	/// <summary>
	/// Keeps a moving value weighted 3:1 toward the new sample: 100 and then 200 give (100 + 600)
	/// &gt;&gt; 2 = 175. It is logged and sent to stats at most once every
	/// LOG_LAG_REPORTING_INTERVAL_SECONDS.
	/// </summary>
	private void OnLag(BaseEvent evt)
	{
		if (evt == null || evt.Params == null) {
			zalleZo.Error(this, "OnLag: Empty event");
			return;
		}

		int lagValue = (int)evt.Params["lagValue"];
		sumLag = (sumLag + lagValue * 3) >> 2;

		if (_lastLogLagReporting.AddSeconds(LOG_LAG_REPORTING_INTERVAL_SECONDS) < DateTime.UtcNow) {
			_lastLogLagReporting = DateTime.UtcNow;
			zalleZo.Internal(this, "Current lag: " + lagValue);
			MonoSingleton<StatUtils>.get.sendSFLag(AverageLag);
		}
	}

	#endregion
}
