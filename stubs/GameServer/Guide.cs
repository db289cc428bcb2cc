// Stands in for the game's server: the part behind the jobs that guide the player. It keeps, in DataDir/guide.json,
// each player's inbox (the messages and delayed actions the client gets in actions_to_execute) and the popups and
// errors waiting for the player's next reply; it lists the replays of the battles the server keeps (/tvg), plays
// one by the link the client makes (process_url) and ends the tutorial on skip_tutorial.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pathfinding.Serialization.JsonFx;

public partial class GameServer
{
	private Dictionary<string, object> guide;

	/// <summary>The kept guide state: inbox, popups, errors, the last battle told of (each by uid) and the last action id given.</summary>
	private Dictionary<string, object> Guide
	{
		get
		{
			if (guide == null)
			{
				string file = Path.Combine(DataDir, "guide.json");
				guide = File.Exists(file) ? JsonReader.Deserialize<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
				foreach (string key in new[] { "inbox", "popups", "errors", "told" })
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
	/// What the guide adds to every reply to a sync: the inbox not yet executed (with the attacks on the player since the
	/// last reply), and the popups and errors waiting (once).
	/// </summary>
	public void AddGuide(Player p, Dictionary<string, object> reply)
	{
		var told = (Dictionary<string, object>)Guide["told"];
		int last = Number(told.GetValueOrDefault(p.Id, 0));
		foreach (var battle in Battles().Where(b => (string)b["defender_uid"] == p.Id && Number(b["id"]) > last))
		{
			// An attack on the player: the button opens the defence history.
			told[p.Id] = battle["id"];
			SendToInbox(p.Id, new Dictionary<string, object>
			{
				{ "inbox", true }, { "cmd", "invoke_tool_method_no_prms" }, { "method", "OnBattleDefence" }, { "object_code", 40101 }, { "object_id", 1 },
				{ "inbox_params", new Dictionary<string, object>
					{
						{ "title", "inbox_attack_title" }, { "text", "inbox_attack_text" }, { "text_params", new[] { battle["attacker_name"].ToString() } },
						{ "sender_name", battle["attacker_name"] }, { "show_button", true }, { "button_text", "inbox_attack_button" }, { "image_id", _url + "/images/inbox_attack.png" }
					} }
			});
		}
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
	/// The server under maintenance, as the debug panel's SIMULATE MAINTENANCE reaches it (the client's server address with
	/// /ping): it takes no action. Every reply has the warning popup, whose button restarts the client (which drops /ping);
	/// actions sent are refused with an error.
	/// </summary>
	object Maintenance(Dictionary<string, object> request)
	{
		Player p = GetPlayer(request["user_id"].ToString(), null);
		bool sent = request.GetValueOrDefault("actions") is System.Collections.IEnumerable actions && actions.Cast<object>().Any();
		Log("maintenance: " + p.Id + (sent ? ", its actions refused" : ""));
		if (sent)
		{
			SendNotice("errors", p.Id, new Dictionary<string, object> { { "code", "maintenance" } });
		}
		SendNotice("popups", p.Id, new Dictionary<string, object>
		{
			{ "popup_type", "warning" }, { "title", "maintenance_title" }, { "description", "maintenance_text" },
			{ "warning_param", new Dictionary<string, object> { { "total_time", 600 }, { "current_time", 0 }, { "action", "restart" } } },
			{ "buttons", new[] { new Dictionary<string, object> { { "text", "maintenance_button" }, { "action", "restart" } } } }
		});
		request.Remove("actions");
		return Sync(request);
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

	/// <summary>
	/// The command center's level of a world, as the client reads it (its item's level, 1 without one).
	/// </summary>
	private int CcLevel(Dictionary<string, object> world)
	{
		var user = (world.GetValueOrDefault("user") as Dictionary<string, object>) ?? new Dictionary<string, object>();
		object code = ((user.GetValueOrDefault("upgrades") as Dictionary<string, object>) ?? new Dictionary<string, object>()).GetValueOrDefault("40100");
		var items = (Dictionary<string, object>)Config["items"];
		return code != null && items.GetValueOrDefault(code.ToString()) is Dictionary<string, object> item ? Number(item.GetValueOrDefault("level", 1)) : 1;
	}

	/// <summary>
	/// The TV: the players' battles the server keeps whose defender's command center is of the level asked, newest first, each with the count of units deployed by code (attack_info).
	/// </summary>
	object Route_tv(Player p, Dictionary<string, object> body)
	{
		int level = Number(body.GetValueOrDefault("cc_level", 1));
		var result = Battles().Where(b => b["mission"] == null && CcLevel((Dictionary<string, object>)b["world"]) == level).Reverse()
			.Select(b => new Dictionary<string, object>
			{
				{ "ident", b["id"].ToString() }, { "attacker_uid", b["attacker_uid"] }, { "defender_uid", b["defender_uid"] },
				{ "attacker_name", b["attacker_name"] }, { "defender_name", b["defender_name"] }, { "battle_started_at", b["battle_started_at"] },
				{ "stars", b["stars"] }, { "damage_percent", b["damage_percent"] }, { "minerals", b["attacker_minerals"] },
				{ "uranium", b["attacker_uranium"] }, { "defender_cc_level", level }, { "heroes", new int[0] },
				{ "attack_info", ((b["deployed_units"] as Dictionary<string, object>) ?? new Dictionary<string, object>()).Where(u => int.TryParse(u.Key, out _)).ToDictionary(u => u.Key, u => (u.Value as object[] ?? new object[0]).Length) }
			}).ToArray();
		return new Dictionary<string, object> { { "result", result }, { "next", (int)Now + 60 }, { "cc_level", level } };
	}

	/// <summary>
	/// A link the client made (TV, shared replay): the query is the cipher's {"replay_ident"}; the reply is that replay.
	/// </summary>
	void On_process_url(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		string json = null;
		ProtocolCipher.get.Decrypt(System.Convert.FromBase64String(CryptoUtils.ConvertBase64FromUrlFriendly(action["query"].ToString())), (string text) => json = text);
		var link = json == null ? null : JsonReader.Deserialize<Dictionary<string, object>>(json);
		var battle = link == null ? null : Battles().FirstOrDefault(b => b["id"].ToString() == link.GetValueOrDefault("replay_ident", "").ToString());
		ReplayAnswer(battle, reply);
	}
}
