// Stands in for the game's server: the top lists (/topg, /top_squadsg) computed from the players and squads it keeps,
// a visit to another player's base (visit → visit_world), and the name check (/choose_nameg), which takes a free name
// for the player and refuses one already taken; the friends' binding (/bind_friendsg): the social stand-ins are signed
// out and no kept player has a social id, so no id binds.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	private Dictionary<string, object> TopSquadsInfo(IEnumerable<Squad> squads)
	{
		return squads.ToDictionary(s => s.id.ToString(), s => (object)new Dictionary<string, object> { { "name", s.name }, { "lvl", s.lvl }, { "badge", s.badge } });
	}

	public object Route_top(Player p, Dictionary<string, object> body)
	{
		List<Player> ranked = Players.Values.Where(x => !string.IsNullOrEmpty(NameOf(x))).OrderByDescending(x => Stat(x, "fame")).ToList();
		Func<Player, int, Dictionary<string, object>> row = (x, i) => new Dictionary<string, object> { { "name", NameOf(x) }, { "fame", Stat(x, "fame") },
			{ "old_fame", Stat(x, "fame") }, { "lvl", Stat(x, "level") }, { "place", i + 1 }, { "old_place", i + 1 }, { "squad_id", SquadOf(x.Id)?.id ?? 0 } };
		int mine = ranked.IndexOf(p);
		return new Dictionary<string, object> {
			{ "top100", ranked.Take(100).Select(row).ToList() },
			{ "top_excerpt", mine < 100 ? new List<Dictionary<string, object>>() : ranked.Skip(mine - 2).Take(5).Select((x, i) => row(x, mine - 2 + i)).ToList() },
			{ "squads", TopSquadsInfo(Squads.squads) } };
	}

	public object Route_top_squads(Player p, Dictionary<string, object> body)
	{
		List<Squad> ranked = Squads.squads.OrderByDescending(s => s.members.Sum(m => Stat(Players[m.uid], "fame"))).Take(500).ToList();
		return new Dictionary<string, object> {
			{ "top500", ranked.Select((s, i) => new Dictionary<string, object> { { "squad_id", s.id }, { "members_count", s.members.Count },
				{ "total_fame", s.members.Sum(m => Stat(Players[m.uid], "fame")) }, { "place", i + 1 }, { "old_place", i + 1 } }).ToList() },
			{ "squads", TopSquadsInfo(ranked) }, { "started_at", Now * 1000 }, { "squad_challenge_current_time", 0 }, { "squad_challenge_total_time", 0 } };
	}

	public object Route_choose_name(Player p, Dictionary<string, object> body)
	{
		string name = Convert.ToString(body.GetValueOrDefault("name"))?.Trim();
		bool free = !string.IsNullOrEmpty(name) && name.Length >= 3
			&& !Players.Values.Any(x => x != p && string.Equals(NameOf(x), name, StringComparison.OrdinalIgnoreCase));
		if (free) {
			SetName(p, name);
		}
		return new Dictionary<string, object> { { "result", free ? "true" : "false" } };
	}

	public void On_visit(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		string uid = Convert.ToString(a.GetValueOrDefault("visit_uid"));
		string name = Convert.ToString(a.GetValueOrDefault("visit_name"));
		Player v = Players.Values.FirstOrDefault(x => x.Id == uid) ?? Players.Values.FirstOrDefault(x => !string.IsNullOrEmpty(name) && NameOf(x) == name);
		if (v == null) {
			return;
		}
		reply["visit_world"] = v.World;
		var system = (Dictionary<string, object>)reply["system"];
		system["visit_username"] = NameOf(v);
		system["visit_userlevel"] = Stat(v, "level");
		Squad s = SquadOf(v.Id);
		if (s != null) {
			system["visit_squad_name"] = s.name;
			system["visit_squad_badge"] = s.badge;
			system["visit_squad_lvl"] = s.lvl;
		}
	}

	public object Route_bind_friends(Player p, Dictionary<string, object> body)
	{
		return new Dictionary<string, object> { { "records", new object[0] }, { "favorite_squads", new object[0] } };
	}
}
