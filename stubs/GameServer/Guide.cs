// Stands in for the game's server: the part behind the jobs that guide the player. It keeps, in DataDir/guide.json,
// each player's inbox (the messages and delayed actions the client gets in actions_to_execute) and the popups and
// errors waiting for the player's next reply; it lists the replays of the battles the server keeps (/tvg) and ends
// the tutorial on skip_tutorial.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pathfinding.Serialization.JsonFx;

public partial class GameServer
{
	private Dictionary<string, object> guide;

	/// <summary>The kept guide state: inbox, popups, errors (each by uid) and the last action id given.</summary>
	private Dictionary<string, object> Guide
	{
		get
		{
			if (guide == null)
			{
				string file = Path.Combine(DataDir, "guide.json");
				guide = File.Exists(file) ? JsonReader.Deserialize<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
				foreach (string key in new[] { "inbox", "popups", "errors" })
				{
					if (!guide.ContainsKey(key)) guide[key] = new Dictionary<string, object>();
				}
			}
			return guide;
		}
	}

	private void SaveGuide()
	{
		File.WriteAllText(Path.Combine(DataDir, "guide.json"), JsonWriter.Serialize(Guide));
	}

	private List<object> Queue(string kind, string uid)
	{
		var byUid = (Dictionary<string, object>)Guide[kind];
		if (!(byUid.GetValueOrDefault(uid) is object[] items)) items = new object[0];
		return items.ToList();
	}

	private void SetQueue(string kind, string uid, List<object> items)
	{
		((Dictionary<string, object>)Guide[kind])[uid] = items.ToArray();
		SaveGuide();
	}

	/// <summary>
	/// Puts a message (or a delayed action, without "inbox") in a player's inbox, with the next action id and the time.
	/// </summary>
	public void SendToInbox(string uid, Dictionary<string, object> message)
	{
		int id = (int)Guide.GetValueOrDefault("last_action_id", 0) + 1;
		Guide["last_action_id"] = id;
		message["action_id"] = id;
		message["apply_at"] = (long)Now * 1000;
		List<object> inbox = Queue("inbox", uid);
		inbox.Add(message);
		SetQueue("inbox", uid, inbox);
	}

	/// <summary>
	/// A popup (PopupParameters' fields) or an error ({code, message_code, ...}) for the player's next reply.
	/// </summary>
	public void SendNotice(string kind, string uid, Dictionary<string, object> notice)
	{
		List<object> items = Queue(kind, uid);
		items.Add(notice);
		SetQueue(kind, uid, items);
	}

	/// <summary>
	/// What the guide adds to every reply to a sync: the inbox not yet executed, and the popups and errors waiting (once).
	/// </summary>
	public void AddGuide(Player p, Dictionary<string, object> reply)
	{
		reply["actions_to_execute"] = Queue("inbox", p.Id).ToArray();
		var system = (Dictionary<string, object>)reply["system"];
		foreach (string kind in new[] { "popups", "errors" })
		{
			List<object> items = Queue(kind, p.Id);
			if (items.Count > 0)
			{
				system[kind] = items.ToArray();
				SetQueue(kind, p.Id, new List<object>());
			}
		}
	}

	/// <summary>
	/// An inbox message's button ran its command: the message with that action id leaves the inbox.
	/// </summary>
	private void Executed(Player p, Dictionary<string, object> action)
	{
		List<object> inbox = Queue("inbox", p.Id);
		string id = action.GetValueOrDefault("action_id", 0).ToString();
		if (inbox.RemoveAll(m => ((Dictionary<string, object>)m)["action_id"].ToString() == id) > 0)
		{
			SetQueue("inbox", p.Id, inbox);
		}
	}

	void On_invoke_tool_method_no_prms(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		Executed(p, action);
	}

	void On_update_inbox(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		AddGuide(p, reply);
	}

	/// <summary>
	/// The player leaves the tutorial: what its last step sets, the server sets.
	/// </summary>
	void On_skip_tutorial(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		var user = (Dictionary<string, object>)p.World["user"];
		user["tutor"] = new Dictionary<string, object> { { "completed", 1 } };
		user.Remove("execute_quest_on_start");
		p.Save();
	}
}
