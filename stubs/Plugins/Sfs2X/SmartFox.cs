// Stands in for SmartFoxServer's client Sfs2X: a plain client that speaks newline-delimited JSON over TCP.
//
// Wire format (for the server's author). One TCP connection to the host and port of the ConfigData given to
// Connect. Each message is one JSON object on one line, UTF-8, ended by "\n"; "t" names the message.
// SFSObject values go as JSON objects (an SFSArray as a JSON array); "room" is a room id unless said otherwise;
// a user is {"id": int, "name": string}; a room is {"id": int, "name": string, "groupId": string, "users": [user, ...]}.
//
// Client to server:
//   {"t":"login", "userName", "password", "zoneName", "params": {...}}
//   {"t":"joinRoom", "room": name or id}
//   {"t":"leaveRoom", "room"}
//   {"t":"publicMessage", "room", "message": string, "params": {...} or null}
//   {"t":"extension", "cmd": string, "params": {...}, "room": id or null}
//   {"t":"setUserVariables", "variables": {"name": value, ...}}
//   {"t":"ping"}                                   every interval seconds once EnableLagMonitor(true, interval)
// Server to client (each raises the SFSEvent named in brackets):
//   {"t":"login", "user", "zone", "params": {...}}                  [LOGIN; the user is this client's own]
//   {"t":"loginError", "errorMessage", "errorCode"}                 [LOGIN_ERROR]
//   {"t":"logout"}                                                  [LOGOUT; the joined rooms are dropped]
//   {"t":"roomJoin", "room": room}                                  [ROOM_JOIN; the room is added to JoinedRooms]
//   {"t":"roomJoinError", "errorMessage", "errorCode"}              [ROOM_JOIN_ERROR]
//   {"t":"userEnterRoom", "room", "user"}                           [USER_ENTER_ROOM]
//   {"t":"userExitRoom", "room", "user"}                            [USER_EXIT_ROOM; for the own user, also the
//                                                                    answer to leaveRoom: the room is dropped]
//   {"t":"publicMessage", "room", "sender": user, "message", "params": {...} or null}   [PUBLIC_MESSAGE]
//   {"t":"extensionResponse", "cmd", "params": {...}, "room": id (optional)}          [EXTENSION_RESPONSE]
//   {"t":"pingPong"}                                                [PING_PONG; the answer to ping]
//   {"t":"disconnect", "reason": "kick" | "ban" | ...}              the reason of the CONNECTION_LOST when the
//                                                                    server then closes (else "unknown")
// Opening the connection raises CONNECTION; its end raises CONNECTION_LOST ("manual" after Disconnect).
// Messages naming a room that the client has not joined, and unknown "t"s, are dropped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
	public class SmartFox
	{
		private readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
		private readonly Dictionary<LogLevel, EventListenerDelegate> logListeners = new Dictionary<LogLevel, EventListenerDelegate>();
		private readonly Queue<Action> pending = new Queue<Action>();
		private readonly object sendLock = new object();
		private TcpClient client;
		private StreamWriter writer;
		private volatile bool manualDisconnect;
		private string lostReason;
		private User me;
		private Timer lagTimer;
		private long pingSentAt;

		/// <summary>When true, events wait in a queue for ProcessEvents; else they are raised on the socket's thread.</summary>
		public bool ThreadSafeMode { get; set; }

		/// <summary>When true, DEBUG log messages (each line sent and received) go to the DEBUG log listeners.</summary>
		public bool Debug { get; set; }

		public bool IsConnected { get; private set; }

		public bool IsConnecting { get; private set; }

		/// <summary>True from a JoinRoomRequest until its roomJoin or roomJoinError.</summary>
		public bool IsJoining { get; private set; }

		public List<Room> JoinedRooms { get; private set; }

		public SmartFox()
		{
			JoinedRooms = new List<Room>();
		}

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			EventListenerDelegate current;
			listeners.TryGetValue(eventType, out current);
			listeners[eventType] = current + listener;
		}

		public void AddLogListener(LogLevel level, EventListenerDelegate listener)
		{
			EventListenerDelegate current;
			logListeners.TryGetValue(level, out current);
			logListeners[level] = current + listener;
		}

		public void RemoveAllEventListeners()
		{
			listeners.Clear();
			logListeners.Clear();
		}

		/// <summary>Opens the connection on a thread of its own; CONNECTION tells how it went.</summary>
		public void Connect(ConfigData cfg)
		{
			if (IsConnected || IsConnecting) {
				Log(LogLevel.WARN, "Already connected or connecting");
				return;
			}
			IsConnecting = true;
			manualDisconnect = false;
			lostReason = ClientDisconnectionReason.UNKNOWN;
			TcpClient tcp = client = new TcpClient();
			Log(LogLevel.INFO, "Connecting to " + cfg.Host + ":" + cfg.Port);
			Thread thread = new Thread(() => Run(tcp, cfg.Host, cfg.Port));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Disconnect()
		{
			manualDisconnect = true;
			EnableLagMonitor(false, 0);
			if (client != null) {
				client.Close();
			}
		}

		public void Send(BaseRequest request)
		{
			if (request is JoinRoomRequest) {
				IsJoining = true;
			}
			Write(request.ToMessage());
		}

		/// <summary>Raises the events that came since the last call, on the caller's thread.</summary>
		public void ProcessEvents()
		{
			while (true) {
				Action next;
				lock (pending) {
					if (pending.Count == 0) {
						return;
					}
					next = pending.Dequeue();
				}
				next();
			}
		}

		/// <summary>Pings the server every interval seconds; each answer raises PING_PONG.</summary>
		public void EnableLagMonitor(bool enabled, int interval)
		{
			if (lagTimer != null) {
				lagTimer.Dispose();
				lagTimer = null;
			}
			if (enabled) {
				lagTimer = new Timer(state => {
					Interlocked.Exchange(ref pingSentAt, Stopwatch.GetTimestamp());
					Write(new JObject { { "t", "ping" } });
				}, null, 0, interval * 1000);
			}
		}

		private void Run(TcpClient tcp, string host, int port)
		{
			StreamReader reader;
			try {
				tcp.Connect(host, port);
				NetworkStream stream = tcp.GetStream();
				reader = new StreamReader(stream, new UTF8Encoding(false));
				writer = new StreamWriter(stream, new UTF8Encoding(false));
				writer.NewLine = "\n";
			} catch (Exception e) {
				tcp.Close();
				Post(() => {
					IsConnecting = false;
					Raise(SFSEvent.CONNECTION, "success", false, "errorMessage", e.Message);
				});
				return;
			}
			Post(() => {
				IsConnecting = false;
				IsConnected = true;
				Raise(SFSEvent.CONNECTION, "success", true, "errorMessage", "");
			});
			try {
				string line;
				while ((line = reader.ReadLine()) != null) {
					Log(LogLevel.DEBUG, "Received: " + line);
					JObject message = JObject.Parse(line);
					Post(() => Handle(message));
				}
			} catch (Exception e) {
				Log(manualDisconnect ? LogLevel.DEBUG : LogLevel.ERROR, "Connection failed: " + e.Message);
			}
			tcp.Close();
			Post(() => {
				if (client != tcp) {
					return;
				}
				EnableLagMonitor(false, 0);
				writer = null;
				IsConnected = false;
				IsJoining = false;
				JoinedRooms.Clear();
				Raise(SFSEvent.CONNECTION_LOST, "reason", manualDisconnect ? ClientDisconnectionReason.MANUAL : lostReason);
			});
		}

		private void Handle(JObject message)
		{
			bool roomId = message["room"] != null && message["room"].Type == JTokenType.Integer;
			SFSRoom room = roomId ? FindRoom((int)message["room"]) : null;
			switch ((string)message["t"]) {
			case "login":
				me = User.FromJson(message["user"]);
				Raise(SFSEvent.LOGIN, "user", me, "zone", (string)message["zone"], "data", Data(message));
				break;
			case "loginError":
				Raise(SFSEvent.LOGIN_ERROR, "errorMessage", (string)message["errorMessage"], "errorCode", (short)message["errorCode"]);
				break;
			case "logout":
				me = null;
				JoinedRooms.Clear();
				Raise(SFSEvent.LOGOUT);
				break;
			case "roomJoin":
				IsJoining = false;
				room = SFSRoom.FromJson(message["room"]);
				JoinedRooms.RemoveAll(joined => joined.Id == room.Id);
				JoinedRooms.Add(room);
				Raise(SFSEvent.ROOM_JOIN, "room", room);
				break;
			case "roomJoinError":
				IsJoining = false;
				Raise(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", (string)message["errorMessage"], "errorCode", (short)message["errorCode"]);
				break;
			case "userEnterRoom":
				if (room != null) {
					User user = User.FromJson(message["user"]);
					room.UserList.RemoveAll(other => other.Id == user.Id);
					room.UserList.Add(user);
					Raise(SFSEvent.USER_ENTER_ROOM, "user", user, "room", room);
				}
				break;
			case "userExitRoom":
				if (room != null) {
					User user = User.FromJson(message["user"]);
					room.UserList.RemoveAll(other => other.Id == user.Id);
					if (me != null && user.Id == me.Id) {
						JoinedRooms.Remove(room);
					}
					Raise(SFSEvent.USER_EXIT_ROOM, "user", user, "room", room);
				}
				break;
			case "publicMessage":
				if (room != null) {
					Raise(SFSEvent.PUBLIC_MESSAGE, "room", room, "sender", User.FromJson(message["sender"]), "message", (string)message["message"], "data", Data(message));
				}
				break;
			case "extensionResponse":
				if (roomId) {
					Raise(SFSEvent.EXTENSION_RESPONSE, "cmd", (string)message["cmd"], "params", Data(message) ?? new SFSObject(), "sourceRoom", (int)message["room"]);
				} else {
					Raise(SFSEvent.EXTENSION_RESPONSE, "cmd", (string)message["cmd"], "params", Data(message) ?? new SFSObject());
				}
				break;
			case "pingPong":
				long elapsed = Stopwatch.GetTimestamp() - Interlocked.Read(ref pingSentAt);
				Raise(SFSEvent.PING_PONG, "lagValue", (int)(elapsed * 1000 / Stopwatch.Frequency / 2));
				break;
			case "disconnect":
				lostReason = (string)message["reason"] ?? ClientDisconnectionReason.UNKNOWN;
				break;
			}
		}

		private SFSRoom FindRoom(int id)
		{
			return (SFSRoom)JoinedRooms.Find(joined => joined.Id == id);
		}

		private static SFSObject Data(JObject message)
		{
			JObject data = message["params"] as JObject;
			return data == null ? null : SFSObject.FromJson(data);
		}

		private void Write(JObject message)
		{
			string line = message.ToString(Formatting.None);
			lock (sendLock) {
				if (writer == null) {
					Log(LogLevel.WARN, "Not connected, dropped: " + line);
					return;
				}
				try {
					writer.WriteLine(line);
					writer.Flush();
				} catch (Exception e) {
					Log(LogLevel.ERROR, "Send failed: " + e.Message);
					return;
				}
			}
			Log(LogLevel.DEBUG, "Sent: " + line);
		}

		/// <summary>Runs the action now, or (in ThreadSafeMode) on the next ProcessEvents.</summary>
		private void Post(Action action)
		{
			if (!ThreadSafeMode) {
				action();
				return;
			}
			lock (pending) {
				pending.Enqueue(action);
			}
		}

		/// <summary>Raises an event whose params come as name, value, name, value...</summary>
		private void Raise(string eventType, params object[] namesAndValues)
		{
			EventListenerDelegate listener;
			if (listeners.TryGetValue(eventType, out listener) && listener != null) {
				listener(new BaseEvent(Params(namesAndValues)));
			}
		}

		private void Log(LogLevel level, string text)
		{
			if (level == LogLevel.DEBUG && !Debug) {
				return;
			}
			Post(() => {
				EventListenerDelegate listener;
				if (logListeners.TryGetValue(level, out listener) && listener != null) {
					listener(new BaseEvent(Params(new object[] { "message", text })));
				}
			});
		}

		private static Hashtable Params(object[] namesAndValues)
		{
			Hashtable result = new Hashtable();
			for (int i = 0; i < namesAndValues.Length; i += 2) {
				result[namesAndValues[i]] = namesAndValues[i + 1];
			}
			return result;
		}
	}
}
