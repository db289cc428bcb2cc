// Stands in for SmartFoxServer 2X, the squad chat's server: a small TCP server on 127.0.0.1 in the wire format of the
// Sfs2X client stand-in (newline-delimited JSON, see the top of stubs/Plugins/Sfs2X/SmartFox.cs). It keeps the users,
// the rooms (made on first join), each room's history, and relays messages and extension pushes; the game's server
// stand-in pushes through Push and Publish.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class SmartFoxServer
{
	public class Conn
	{
		public int Id;
		public string Name;
		public TcpClient Tcp;
		public StreamWriter Writer;
	}

	public class Room
	{
		public int Id;
		public string Name;
		public string Group;
		public List<Conn> Users = new List<Conn>();
		public List<string> History = new List<string>();
	}

	public int Port { get; private set; }
	/// <summary>(uid, pass) → true when the game's server gave this uid that password.</summary>
	public Func<string, string, bool> CheckLogin = (uid, pass) => true;
	/// <summary>(donor uid, extension params) → the cmd answered to the donor (donate_unit or *_limit_reached).</summary>
	public Func<string, JObject, string> OnDonate;
	public int MaxHistory = 100;

	private readonly object gate = new object();
	private readonly List<Conn> conns = new List<Conn>();
	private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
	private TcpListener listener;
	private int nextId;

	public void Start(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		new Thread(Accept) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		listener.Stop();
		lock (gate) {
			foreach (Conn c in conns.ToList()) {
				c.Tcp.Close();
			}
		}
	}

	public Room FindRoom(string name)
	{
		lock (gate) {
			Room room;
			return rooms.TryGetValue(name, out room) ? room : null;
		}
	}

	/// <summary>The joined room whose name ends with the given suffix (a squad room has a stage prefix).</summary>
	public Room FindRoomBySuffix(string suffix)
	{
		lock (gate) {
			return rooms.Values.FirstOrDefault(r => r.Name == suffix || r.Name.EndsWith("_" + suffix));
		}
	}

	/// <summary>An extension push to every user in the room.</summary>
	public void Push(Room room, string cmd, JObject data)
	{
		if (room == null) {
			return;
		}
		lock (gate) {
			foreach (Conn c in room.Users) {
				Send(c, new JObject { { "t", "extensionResponse" }, { "cmd", cmd }, { "params", data }, { "room", room.Id } });
			}
		}
	}

	/// <summary>An extension push to the user logged in under that name.</summary>
	public void PushTo(string name, string cmd, JObject data)
	{
		lock (gate) {
			foreach (Conn c in conns.Where(c => c.Name == name)) {
				Send(c, new JObject { { "t", "extensionResponse" }, { "cmd", cmd }, { "params", data } });
			}
		}
	}

	/// <summary>A chat message (a serialized ChatMessage) kept in the room's history and sent to everyone in it.</summary>
	public void Publish(Room room, string message, Conn sender)
	{
		if (room == null) {
			return;
		}
		lock (gate) {
			room.History.Add(message);
			if (room.History.Count > MaxHistory) {
				room.History.RemoveAt(0);
			}
			JObject user = sender == null ? new JObject { { "id", 0 }, { "name", "server" } } : User(sender);
			foreach (Conn c in room.Users) {
				Send(c, new JObject { { "t", "publicMessage" }, { "room", room.Id }, { "sender", user }, { "message", message }, { "params", null } });
			}
		}
	}

	private void Accept()
	{
		while (true) {
			TcpClient tcp;
			try {
				tcp = listener.AcceptTcpClient();
			} catch (Exception) {
				return;
			}
			new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
		}
	}

	private void Serve(TcpClient tcp)
	{
		NetworkStream stream = tcp.GetStream();
		Conn conn = new Conn { Tcp = tcp, Writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" } };
		lock (gate) {
			conn.Id = ++nextId;
			conns.Add(conn);
		}
		try {
			StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
			string line;
			while ((line = reader.ReadLine()) != null) {
				lock (gate) {
					Handle(conn, JObject.Parse(line));
				}
			}
		} catch (Exception) {
		}
		lock (gate) {
			conns.Remove(conn);
			foreach (Room room in rooms.Values.Where(r => r.Users.Contains(conn)).ToList()) {
				Leave(conn, room);
			}
		}
		tcp.Close();
	}

	private void Handle(Conn conn, JObject m)
	{
		switch ((string)m["t"]) {
		case "login":
			string name = (string)m["params"]?["name"] ?? (string)m["userName"];
			if (!CheckLogin(name, (string)m["params"]?["pass"])) {
				Send(conn, new JObject { { "t", "loginError" }, { "errorMessage", "Wrong password" }, { "errorCode", 2 } });
				return;
			}
			conn.Name = name;
			Send(conn, new JObject { { "t", "login" }, { "user", User(conn) }, { "zone", (string)m["zoneName"] }, { "params", new JObject() } });
			break;
		case "joinRoom":
			string roomName = (string)m["room"];
			if (conn.Name == null || string.IsNullOrEmpty(roomName)) {
				Send(conn, new JObject { { "t", "roomJoinError" }, { "errorMessage", "Not logged in" }, { "errorCode", 20 } });
				return;
			}
			Room joined;
			// A join to a room that is not there makes that room here, with an id one past the
			// count of rooms and the group "battle" for names that start with it. The real server
			// instead refuses a join to a room that was never created, and a room's group is
			// whatever its creator set.
			if (!rooms.TryGetValue(roomName, out joined)) {
				joined = rooms[roomName] = new Room { Id = rooms.Count + 1, Name = roomName, Group = roomName.StartsWith("battle") ? "battle" : "default" };
			}
			if (!joined.Users.Contains(conn)) {
				joined.Users.Add(conn);
			}
			Send(conn, new JObject { { "t", "roomJoin" }, { "room", RoomJson(joined) } });
			foreach (Conn other in joined.Users.Where(u => u != conn)) {
				Send(other, new JObject { { "t", "userEnterRoom" }, { "room", joined.Id }, { "user", User(conn) } });
			}
			SendHistory(conn, joined);
			break;
		case "leaveRoom":
			Room left = rooms.Values.FirstOrDefault(r => r.Id == (int)m["room"]);
			if (left != null) {
				Leave(conn, left);
			}
			break;
		case "publicMessage":
			Room target = rooms.Values.FirstOrDefault(r => r.Id == (int)m["room"] && r.Users.Contains(conn));
			Publish(target, (string)m["message"], conn);
			break;
		case "extension":
			JObject p = m["params"] as JObject ?? new JObject();
			string cmd = (string)m["cmd"];
			Room named = (string)p["room_name"] != null ? FindRoom((string)p["room_name"]) : null;
			if (cmd == "all_history" || cmd == "history_for_pos") {
				SendHistory(conn, named);
			} else if ((cmd == "squad_donate_units" || cmd == "squad_war_donate_units") && OnDonate != null) {
				string answer = OnDonate(conn.Name, p);
				Send(conn, new JObject { { "t", "extensionResponse" }, { "cmd", answer }, { "params", new JObject {
					{ "unit_code", p["unit_code"] }, { "recipient_uid", p["requester_uid"] }, { "token", p["token"] } } } });
			}
			break;
		case "ping":
			Send(conn, new JObject { { "t", "pingPong" } });
			break;
		}
	}

	private void SendHistory(Conn conn, Room room)
	{
		if (room == null || !room.Users.Contains(conn)) {
			return;
		}
		Send(conn, new JObject { { "t", "extensionResponse" }, { "cmd", "room_history" }, { "room", room.Id }, { "params", new JObject {
			{ "first_batch", true }, { "history", "[" + string.Join(",", room.History) + "]" } } } });
	}

	private void Leave(Conn conn, Room room)
	{
		foreach (Conn c in room.Users) {
			Send(c, new JObject { { "t", "userExitRoom" }, { "room", room.Id }, { "user", User(conn) } });
		}
		room.Users.Remove(conn);
	}

	private static JObject User(Conn c)
	{
		return new JObject { { "id", c.Id }, { "name", c.Name } };
	}

	private static JObject RoomJson(Room r)
	{
		return new JObject { { "id", r.Id }, { "name", r.Name }, { "groupId", r.Group }, { "users", new JArray(r.Users.Select(User)) } };
	}

	private static void Send(Conn c, JObject message)
	{
		try {
			c.Writer.WriteLine(message.ToString(Formatting.None));
			c.Writer.Flush();
		} catch (Exception) {
		}
	}
}
