// Stands in for the game's server, its battles: scan (another player it keeps, or a base from bases.json), the
// battles it is sent, kept in battles.json for the history and the replays, the campaign's missions, and the
// purchases of spice, credited only for what the store stand-in (Billing) charged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pathfinding.Serialization.JsonFx;

public partial class GameServer
{
	// What each player was last sent to attack: uid, world, bot, mission.
	private readonly Dictionary<string, Dictionary<string, object>> scanned = new Dictionary<string, Dictionary<string, object>>();

	private static Dictionary<string, object> Section(Dictionary<string, object> parent, string key)
	{
		if (!(parent.GetValueOrDefault(key) is Dictionary<string, object> section))
		{
			parent[key] = section = new Dictionary<string, object>();
		}
		return section;
	}

	private static int Number(object value)
	{
		return value == null ? 0 : Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	private static Dictionary<string, object> Copy(object world)
	{
		return JsonReader.Deserialize<Dictionary<string, object>>(JsonWriter.Serialize(world));
	}

	private Dictionary<string, object> Bases()
	{
		return JsonReader.Deserialize<Dictionary<string, object>>(ReadData("bases.json"));
	}

	private List<Dictionary<string, object>> Battles()
	{
		string file = Path.Combine(DataDir, "battles.json");
		return File.Exists(file) ? JsonReader.Deserialize<Dictionary<string, object>[]>(File.ReadAllText(file)).ToList() : new List<Dictionary<string, object>>();
	}

	private static string Name(string uid)
	{
		return Players.TryGetValue(uid, out Player player) ? player.Name : uid;
	}

	public void On_scan(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		var resources = Section(Section(p.World, "user"), "resources");
		var system = Section(reply, "system");
		if (Number(resources.GetValueOrDefault("minerals")) < 0)
		{
			resources["minerals"] = Number(resources["minerals"]) + Number(action.GetValueOrDefault("scan_cost"));
			reply["scan_failure"] = true;
			reply["resources"] = resources.ToDictionary(r => r.Key, r => Number(r.Value));
			reply["shield"] = Number(Section(Section(p.World, "user"), "other").GetValueOrDefault("shield"));
			return;
		}
		string uid, mission = action.GetValueOrDefault("mission")?.ToString();
		Dictionary<string, object> world;
		if (mission != null)
		{
			uid = "mission_" + mission;
			world = (Dictionary<string, object>)Section(Bases(), "missions")[mission];
			reply["mission_code"] = Number(mission);
			reply["asteroid_id"] = Number(action.GetValueOrDefault("asteroid_id"));
		}
		else
		{
			var skip = ((action.GetValueOrDefault("last_opponents_ids") as System.Collections.IEnumerable) ?? new object[0]).Cast<object>().Select(o => o.ToString());
			var revenge = Battles().FirstOrDefault(b => action.ContainsKey("revenge") && Number(b["id"]) == Number(action["revenge"]) && (string)b["defender_uid"] == p.Id);
			Player other = revenge != null ? Players.GetValueOrDefault((string)revenge["attacker_uid"])
				: Players.Values.Where(o => o.Id != p.Id && !skip.Contains(o.Id) && o.World.ContainsKey("map") && o.Get("user", "other", "shield") <= Now).OrderBy(o => o.Id).FirstOrDefault();
			uid = other?.Id ?? "bot_1";
			world = other != null ? Copy(other.World) : (Dictionary<string, object>)Bases()["bot"];
		}
		reply["opponent"] = world;
		reply["opponent_is_bot"] = !Players.ContainsKey(uid);
		// A loss takes at most the fame the attacker has, a win at most the fame the defender has.
		int fame = Math.Min(5, Number(Section(Section(p.World, "user"), "stats").GetValueOrDefault("fame")));
		int defenderFame = Number(Section(Section(world, "user"), "stats").GetValueOrDefault("fame"));
		var trophies = new Dictionary<string, int> { { "on_lose_attacker_lose", fame }, { "on_lose_opponent_gain", fame } };
		for (int stars = 1; stars <= 5; stars++)
		{
			trophies["win_" + stars] = 6 * stars;
			trophies["win_opponent_lose_" + stars] = Math.Min(3 * stars, defenderFame);
		}
		reply["battle_trophies"] = trophies;
		system["opponent_uid"] = uid;
		system["opponent_world_id"] = 1;
		system["opponent_world_created_at"] = 0;
		system["visit_username"] = Players.ContainsKey(uid) ? Name(uid) : Section(world, "user").GetValueOrDefault("name");
		system["visit_userlevel"] = Number(Section(Section(world, "user"), "stats").GetValueOrDefault("level"));
		scanned[p.Id] = new Dictionary<string, object> { { "uid", uid }, { "world", world }, { "mission", mission } };
		Log("scan: " + p.Id + " attacks " + uid);
	}

	public void On_battle(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		var opponent = scanned.GetValueOrDefault(p.Id);
		if (opponent == null || (bool)action.GetValueOrDefault("intermediate_run", false))
		{
			return;
		}
		// The loot the client worked out (apply_battle_results) goes into the attacker's world.
		var resources = Section(Section(p.World, "user"), "resources");
		foreach (string resource in new[] { "minerals", "uranium", "gold_ore" })
		{
			resources[resource] = Number(resources.GetValueOrDefault(resource)) + Number(action.GetValueOrDefault(resource + "_earned"));
		}
		var battles = Battles();
		long started = Convert.ToInt64(action.GetValueOrDefault("battle_started_at", 0));
		string defender = (string)opponent["uid"];
		var world = (Dictionary<string, object>)opponent["world"];
		// A kept defender's world takes what the battle changed in it (the client's opponent_changes: the loot it lost).
		if (Players.TryGetValue(defender, out Player lost) && action.ContainsKey("opponent_changes"))
		{
			lost.Apply(action["opponent_changes"].ToString());
			lost.Save();
		}
		// The fame the battle moved, each side's, as the client counts it from the scan's trophies: none in a mission or a squad war.
		var trophies = action.GetValueOrDefault("battle_trophies") as Dictionary<string, object> ?? new Dictionary<string, object>();
		if (opponent["mission"] != null || (bool)action.GetValueOrDefault("squadwar", false)) trophies.Clear();
		int stars = Number(action.GetValueOrDefault("stars"));
		battles.Add(new Dictionary<string, object>
		{
			{ "id", battles.Count + 1 }, { "created_at", (int)Now }, { "replay_day", 0 },
			{ "attacker_uid", p.Id }, { "attacker_name", p.Name }, { "defender_uid", defender }, { "defender_name", Name(defender) },
			{ "stars", stars }, { "damage_percent", Number(action.GetValueOrDefault("damage_percent")) },
			{ "fame_for_attacker", Number(trophies.GetValueOrDefault(stars > 0 ? "win_" + stars : "on_lose_attacker_lose")) },
			{ "fame", Number(trophies.GetValueOrDefault(stars > 0 ? "win_opponent_lose_" + stars : "on_lose_opponent_gain")) },
			{ "attacker_minerals", Number(action.GetValueOrDefault("minerals_earned")) }, { "attacker_uranium", Number(action.GetValueOrDefault("uranium_earned")) },
			{ "attacker_gold_ore", Number(action.GetValueOrDefault("gold_ore_earned")) }, { "minerals", Number(action.GetValueOrDefault("minerals_earned")) },
			{ "uranium", Number(action.GetValueOrDefault("uranium_earned")) }, { "gold_ore", Number(action.GetValueOrDefault("gold_ore_earned")) },
			{ "attacker_fame", p.Get("user", "stats", "fame") }, { "defender_fame", lost?.Get("user", "stats", "fame") ?? 0 },
			{ "replay_length", Math.Max(Number(action.GetValueOrDefault("battle_length")), (int)(Convert.ToInt64(action["at"]) * 1000 - started)) }, { "battle_started_at", (int)(started / 1000) },
			{ "deployed_units", action.GetValueOrDefault("deployed_units") }, { "battle_log", action.GetValueOrDefault("battle_log") },
			{ "mission", opponent["mission"] }, { "world", world }, { "can_revenge", Players.ContainsKey(defender) }
		});
		File.WriteAllText(Path.Combine(DataDir, "battles.json"), JsonWriter.Serialize(battles));
		if ((bool)action.GetValueOrDefault("squadwar", false))
		{
			SquadWarBattle(p, action, battles[battles.Count - 1]);
		}
		Log("battle: " + p.Id + " against " + defender + ", " + action.GetValueOrDefault("stars") + " stars");
	}

	public void On_return_from_battle(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		scanned.Remove(p.Id);
	}

	public void On_load_replays(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		bool byUs = (bool)action.GetValueOrDefault("replays_by_us", false);
		reply[byUs ? "attacks_by_us" : "attacks"] = Battles().Where(b => (string)b[byUs ? "attacker_uid" : "defender_uid"] == p.Id && b["mission"] == null)
			.Select(b => b.Where(f => f.Key != "world" && f.Key != "deployed_units" && f.Key != "battle_log").ToDictionary(f => f.Key, f => f.Value))
			.Select(b => { b["replay_available"] = true; b["ident"] = b["id"].ToString(); b["attacks_by_us"] = byUs; b["can_revenge"] = !byUs && (bool)b["can_revenge"]; b["is_bot"] = !Players.ContainsKey((string)b["attacker_uid"]); return b; })
			.Reverse().ToArray();
	}

	public void On_replay(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		var battle = Battles().FirstOrDefault(b => Number(b["id"]) == Number(action.GetValueOrDefault("replay_id")) && ((string)b["attacker_uid"] == p.Id || (string)b["defender_uid"] == p.Id));
		ReplayAnswer(battle, reply);
	}

	// A kept battle as the client reads a replay (replay, a link's process_url); replay_failure when there is none.
	void ReplayAnswer(Dictionary<string, object> battle, Dictionary<string, object> reply)
	{
		if (battle == null)
		{
			reply["replay_failure"] = true;
			return;
		}
		var system = Section(reply, "system");
		system["has_replay"] = 1;
		system["replay_length"] = battle["replay_length"];
		system["opponent_uid"] = battle["defender_uid"];
		system["opponent_world_id"] = 1;
		reply["opponent"] = battle["world"];
		reply["deployed_units"] = battle["deployed_units"];
		reply["battle_log"] = battle["battle_log"];
		reply["replay_id"] = battle["id"];
		reply["replay_ident"] = battle["id"].ToString();
		foreach (string field in new[] { "attacker_uid", "defender_uid", "attacker_name", "defender_name", "stars", "damage_percent", "day" })
		{
			reply["replay_" + field] = battle.GetValueOrDefault(field == "day" ? "replay_day" : field);
		}
	}

	public void On_buy_spice(Player p, Dictionary<string, object> action, Dictionary<string, object> reply)
	{
		var item = (Dictionary<string, object>)Section(Config, "items")[action["item_code"].ToString()];
		string product = (string)item["IapItemCode"];
		if (!Billing.Consume(product))
		{
			// Not charged: the spice the client added is taken back.
			var resources = Section(Section(p.World, "user"), "resources");
			resources["spice"] = Number(resources.GetValueOrDefault("spice")) - Number(item["spice_amount"]);
			Log("buy_spice: " + product + " was not paid");
			return;
		}
		reply["products_to_consume"] = new[] { product };
		reply["last_transaction_id"] = p.Id + "_" + Now;
		Log("buy_spice: " + product + " paid, " + item["spice_amount"] + " spice");
	}
}
