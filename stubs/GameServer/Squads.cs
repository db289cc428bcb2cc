// Stands in for the game's server: squads (create, search, join, requests, roles, kick, leave), donation requests and
// donated units (the players' "online" state, pushed through the SmartFox stand-in), and the squad war, whose state
// moves from searching to preparing, active and results by the times in configs.squad_war_times.
// Kept state: squads.json in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class GameServer
{
	public class Squad
	{
		public int id;
		public string name;
		public string description;
		public int type;
		public int min_fame;
		public int lvl = 1;
		public int exp;
		public Dictionary<string, object> badge;
		public List<Member> members = new List<Member>();
		public List<string> requests = new List<string>();
		public int war_state;
		public long war_until;
		public int war_id;
		public int enemy_id;
		public List<string> war_members = new List<string>();
	}

	public class Member
	{
		public string uid;
		public int role;
		public int attacks;
		public List<string> attacked = new List<string>();
		public List<int> stars = new List<int>();
		public List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
	}

	public class SquadStore
	{
		public int next_id = 1;
		public List<Squad> squads = new List<Squad>();
	}

	public SmartFoxServer Sfs;
	private SquadStore squadStore;

	public SquadStore Squads
	{
		get {
			if (squadStore == null) {
				string path = Path.Combine(DataDir, "squads.json");
				squadStore = File.Exists(path) ? JsonConvert.DeserializeObject<SquadStore>(File.ReadAllText(path)) : new SquadStore();
			}
			return squadStore;
		}
	}

	public void SaveSquads()
	{
		File.WriteAllText(Path.Combine(DataDir, "squads.json"), JsonConvert.SerializeObject(Squads, Formatting.Indented));
	}

	/// <summary>
	/// Starts the SmartFox stand-in at the port of realtime.sf_connection_stage; when that port is taken (another server
	/// runs), at a free one, which the served config part then names.
	/// </summary>
	public void StartSmartFox()
	{
		int port = Convert.ToInt32(ConfigValue("realtime", "sf_connection_stage", "port") ?? 9933);
		Sfs = new SmartFoxServer();
		Sfs.CheckLogin = (uid, pass) => Players.ContainsKey(uid) && LoginPassword(Players[uid]) == pass;
		Sfs.OnDonate = SfsDonate;
		try {
			Sfs.Start(port);
		} catch (System.Net.Sockets.SocketException) {
			Sfs.Start(0);
			foreach (string name in _texts.Keys.Where(n => n.StartsWith("config_")).ToList()) {
				var part = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary<string, object>>(_texts[name]);
				object connection = ConfigValue("realtime", "sf_connection_stage");
				if (((Dictionary<string, object>)part["configs"]).ContainsKey("realtime")) {
					Section(part, "configs", "realtime", "sf_connection_stage")["port"] = ((Dictionary<string, object>)connection)["port"] = Sfs.Port;
					_texts[name] = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(part);
				}
			}
		}
		Log("SmartFox stand-in on port " + Sfs.Port);
	}

	public Squad SquadOf(string uid)
	{
		return Squads.squads.FirstOrDefault(s => s.members.Any(m => m.uid == uid));
	}

	/// <summary>What every reply tells of the player's squad: system.squad_id, squad, and the SmartFox password.</summary>
	public void AddSquadFields(Player p, Dictionary<string, object> reply)
	{
		Squad squad = SquadOf(p.Id);
		if (squad != null) {
			TickWar(squad);
		}
		((Dictionary<string, object>)reply["system"])["squad_id"] = squad == null ? 0 : squad.id;
		reply["squad"] = squad == null ? null : (object)new Dictionary<string, object> {
			{ "id", squad.id }, { "name", squad.name }, { "badge", squad.badge }, { "role", squad.members.First(m => m.uid == p.Id).role },
			{ "lvl", squad.lvl }, { "exp", squad.exp }, { "squad_war_state", squad.war_state } };
		reply["login_password"] = LoginPassword(p);
	}

	private static string LoginPassword(Player p)
	{
		return "sf" + p.Id.GetHashCode().ToString("x");
	}

	private static int Stat(Player p, string name)
	{
		return Convert.ToInt32(Section(p.World, "user", "stats").GetValueOrDefault(name, 0));
	}

	private static Dictionary<string, object> Section(Dictionary<string, object> world, params string[] path)
	{
		Dictionary<string, object> node = world;
		foreach (string key in path) {
			object next;
			if (!node.TryGetValue(key, out next) || !(next is Dictionary<string, object>)) {
				next = node[key] = new Dictionary<string, object>();
			}
			node = (Dictionary<string, object>)next;
		}
		return node;
	}

	/// <summary>A value of the merged config by its path, or null.</summary>
	private static object ConfigValue(params string[] path)
	{
		object node = Config;
		foreach (string key in path) {
			node = node is Dictionary<string, object> d ? d.GetValueOrDefault(key) : null;
		}
		return node;
	}

	private static int Constant(string code, int fallback)
	{
		return Convert.ToInt32(ConfigValue("constants", code, "value") ?? fallback);
	}

	private static string NameOf(Player p)
	{
		return p.Name;
	}

	private static void SetName(Player p, string name)
	{
		p.Name = name;
		p.Save();
	}

	private Dictionary<string, object> MemberInfo(string uid, int role)
	{
		Player p = Players[uid];
		return new Dictionary<string, object> { { "uid", uid }, { "name", NameOf(p) }, { "type", role }, { "level", Stat(p, "level") },
			{ "fame", Stat(p, "fame") }, { "online_status", Sfs != null && Sfs.FindRoomBySuffix("squad_" + SquadOf(uid)?.id) != null } };
	}

	public Dictionary<string, object> SquadInfo(Squad s, bool full)
	{
		TickWar(s);
		var info = new Dictionary<string, object> { { "id", s.id }, { "name", s.name }, { "description", s.description }, { "type", s.type },
			{ "members_count", s.members.Count }, { "badge", s.badge }, { "lvl", s.lvl }, { "exp", s.exp }, { "min_fame", s.min_fame },
			{ "total_fame", s.members.Sum(m => Stat(Players[m.uid], "fame")) }, { "squad_war_state", s.war_state }, { "squad_war_id", s.war_id } };
		if (full) {
			info["members"] = s.members.Select(m => MemberInfo(m.uid, m.role)).ToList();
			info["onlines"] = s.members.ToDictionary(m => m.uid, m => (object)new Dictionary<string, object> {
				{ "online", Section(Players[m.uid].World, "online") }, { "version", OnlineVersion(Players[m.uid]) } });
			info["squad_war_cooldown"] = (int)s.war_until;
			Squad enemy = Squads.squads.FirstOrDefault(e => e.id == s.enemy_id);
			if (s.war_state > 1 && enemy != null) {
				info["squad_war"] = WarMembers(s, enemy);
				info["squad_war_enemy"] = WarMembers(enemy, s);
				info["enemy_squad"] = SquadInfo(enemy, false);
			}
		}
		return info;
	}

	private List<Dictionary<string, object>> WarMembers(Squad s, Squad enemy)
	{
		int sort = 0;
		return s.war_members.Select(uid => {
			Member m = s.members.FirstOrDefault(x => x.uid == uid) ?? new Member { uid = uid };
			var row = new Dictionary<string, object> { { "uid", uid }, { "name", NameOf(Players[uid]) }, { "squad_id", s.id }, { "enemy_squad_id", enemy.id },
				{ "fame", Stat(Players[uid], "fame") }, { "level", Stat(Players[uid], "level") }, { "sort_id", ++sort }, { "in_squad", s.members.Contains(m) },
				{ "attacks_count", m.attacks }, { "cc_level", 1 },
				{ "defence_status", enemy.members.SelectMany(x => x.attacked.Select((t, i) => t == uid && i < x.stars.Count ? x.stars[i] : 0)).DefaultIfEmpty(0).Max() } };
			for (int i = 0; i < m.attacked.Count; i++) {
				row["opponent_" + (i + 1) + "_uid"] = m.attacked[i];
				row["opponent_" + (i + 1) + "_stars"] = i < m.stars.Count ? m.stars[i] : 0;
				foreach (var field in m.results.ElementAtOrDefault(i) ?? new Dictionary<string, object>()) {
					row["opponent_" + (i + 1) + "_" + field.Key] = field.Value;
				}
			}
			return row;
		}).ToList();
	}

	private Dictionary<string, object> Reply_squads(Squad s)
	{
		return new Dictionary<string, object> { { s.id.ToString(), SquadInfo(s, true) } };
	}

	/// <summary>A member's change of the squad: everyone in the room reloads it.</summary>
	private void SquadUpdated(Squad s)
	{
		SaveSquads();
		if (Sfs != null) {
			Sfs.Push(Sfs.FindRoomBySuffix("squad_" + s.id), "squad_updated", new JObject());
		}
	}

	private int Role(Squad s, string uid)
	{
		Member m = s == null ? null : s.members.FirstOrDefault(x => x.uid == uid);
		return m == null ? -1 : m.role;
	}

	/// <summary>Joining: an open squad (or one that accepted the request), not full, with the fame it asks.</summary>
	public bool CanJoin(Player p, Squad s, bool accepted)
	{
		return s != null && SquadOf(p.Id) == null && (accepted || s.type == 0) && s.members.Count < Constant("squad_max_members", 50)
			&& Stat(p, "fame") >= s.min_fame;
	}

	public void On_squad_create(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		string name = Convert.ToString(a.GetValueOrDefault("name"));
		if (SquadOf(p.Id) != null || string.IsNullOrEmpty(name) || Squads.squads.Any(s => s.name.Equals(name, StringComparison.OrdinalIgnoreCase))) {
			reply["squad_create_failure"] = true;
			return;
		}
		Squad squad = new Squad { id = Squads.next_id++, name = name, description = Convert.ToString(a.GetValueOrDefault("description")),
			type = Convert.ToInt32(a.GetValueOrDefault("type", 0)), min_fame = Convert.ToInt32(a.GetValueOrDefault("min_fame", 0)), badge = a.GetValueOrDefault("badge") as Dictionary<string, object> };
		squad.members.Add(new Member { uid = p.Id, role = 0 });
		Squads.squads.Add(squad);
		SaveSquads();
		AddSquadFields(p, reply);
		reply["squads"] = Reply_squads(squad);
	}

	public void On_squad_search(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		string text = Convert.ToString(a.GetValueOrDefault("name_search")) ?? "";
		reply["squad_search_results"] = Squads.squads.Where(s => s.name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
			.Select(s => SquadInfo(s, false)).ToList();
	}

	public void On_squad_find_to_join(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		reply["squad_search_results_random"] = Squads.squads.Where(s => CanJoin(p, s, false)).Select(s => SquadInfo(s, false)).ToList();
	}

	public void On_squad_get_info(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = Squads.squads.FirstOrDefault(x => x.id == Convert.ToInt32(a.GetValueOrDefault("squad_id", 0)));
		if (s != null) {
			reply["squads"] = Reply_squads(s);
		}
	}

	public void On_squad_join_open(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = Squads.squads.FirstOrDefault(x => x.id == Convert.ToInt32(a.GetValueOrDefault("squad_id", 0)));
		if (CanJoin(p, s, false)) {
			s.members.Add(new Member { uid = p.Id, role = 2 });
			SquadUpdated(s);
			reply["squads"] = Reply_squads(s);
		}
		AddSquadFields(p, reply);
	}

	public void On_squad_send_request(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = Squads.squads.FirstOrDefault(x => x.id == Convert.ToInt32(a.GetValueOrDefault("squad_id", 0)));
		if (s != null && s.type == 1 && SquadOf(p.Id) == null && !s.requests.Contains(p.Id)) {
			s.requests.Add(p.Id);
			SquadUpdated(s);
		}
	}

	public void On_squad_accept_invite(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = SquadOf(p.Id);
		foreach (string uid in Uids(a)) {
			if (Role(s, p.Id) <= 1 && s.requests.Remove(uid) && CanJoin(Players[uid], s, true)) {
				s.members.Add(new Member { uid = uid, role = 2 });
			}
		}
		if (s != null) {
			SquadUpdated(s);
		}
	}

	public void On_squad_reject_invite(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = SquadOf(p.Id);
		if (Role(s, p.Id) >= 0 && Role(s, p.Id) <= 1) {
			s.requests.RemoveAll(Uids(a).Contains);
			SquadUpdated(s);
		}
	}

	private static List<string> Uids(Dictionary<string, object> a)
	{
		return (a.GetValueOrDefault("uids") as System.Collections.IEnumerable)?.Cast<object>().Select(Convert.ToString).ToList() ?? new List<string>();
	}

	public void On_squad_leave(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = SquadOf(p.Id);
		if (s == null) {
			return;
		}
		s.members.RemoveAll(m => m.uid == p.Id);
		if (s.members.Count == 0) {
			Squads.squads.Remove(s);
		} else if (!s.members.Any(m => m.role == 0)) {
			s.members.OrderBy(m => m.role).First().role = 0;
		}
		SquadUpdated(s);
		AddSquadFields(p, reply);
	}

	public void On_squad_kick(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = SquadOf(p.Id);
		string uid = Convert.ToString(a.GetValueOrDefault("uid"));
		if (s == null || uid == p.Id || Role(s, p.Id) < 0 || Role(s, p.Id) > 1 || Role(s, uid) <= Role(s, p.Id)) {
			return;
		}
		s.members.RemoveAll(m => m.uid == uid);
		SquadUpdated(s);
		if (Sfs != null) {
			SmartFoxServer.Room room = Sfs.FindRoomBySuffix("squad_" + s.id);
			Sfs.PushTo(uid, "kicked_from_squad", new JObject { { "squad_room_name", room?.Name } });
		}
		reply["squads"] = Reply_squads(s);
	}

	private void SetRole(Player p, Dictionary<string, object> a, Dictionary<string, object> reply, int role)
	{
		Squad s = SquadOf(p.Id);
		string uid = Convert.ToString(a.GetValueOrDefault("uid"));
		if (Role(s, p.Id) != 0 || Role(s, uid) < 0 || uid == p.Id) {
			return;
		}
		s.members.First(m => m.uid == uid).role = role;
		if (role == 0) {
			s.members.First(m => m.uid == p.Id).role = 1;
		}
		SquadUpdated(s);
		AddSquadFields(p, reply);
		reply["squads"] = Reply_squads(s);
	}

	public void On_squad_make_commander(Player p, Dictionary<string, object> a, Dictionary<string, object> reply) { SetRole(p, a, reply, 0); }

	public void On_squad_make_sergeant(Player p, Dictionary<string, object> a, Dictionary<string, object> reply) { SetRole(p, a, reply, 1); }

	public void On_squad_make_recruit(Player p, Dictionary<string, object> a, Dictionary<string, object> reply) { SetRole(p, a, reply, 2); }

	// ---- donations: the requester's "online" state (dnts limits, dntu units, dntus donors) ----

	private static int OnlineVersion(Player p)
	{
		return Convert.ToInt32(Section(p.World, "online").GetValueOrDefault("version", 0));
	}

	private void PushOnline(Player p, string token)
	{
		Dictionary<string, object> online = Section(p.World, "online");
		online["version"] = OnlineVersion(p) + 1;
		p.Save();
		Squad s = SquadOf(p.Id);
		if (Sfs != null && s != null) {
			Sfs.Push(Sfs.FindRoomBySuffix("squad_" + s.id), "onlines", new JObject { { "uid", p.Id }, { "onlines_data", JsonConvert.SerializeObject(online) },
				{ "version", (int)online["version"] }, { "token", token } });
		}
	}

	public void On_send_request(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = SquadOf(p.Id);
		if (s == null) {
			return;
		}
		int limit = Convert.ToInt32(Section(p.World, "user", "squad").GetValueOrDefault("donate_limit", 0));
		int held = Section(p.World, "online", "dntu").Sum(u => Convert.ToInt32(u.Value) * Housing(u.Key));
		Section(p.World, "online")["dnts"] = new Dictionary<string, object> { { "l", limit }, { "ll", limit - held }, { "pl", 0 }, { "pt", 0 }, { "sid", s.id } };
		Section(p.World, "online")["dntus"] = new Dictionary<string, object>();
		Section(p.World, "user", "squad")["request_at"] = Now;
		PushOnline(p, Convert.ToString(a.GetValueOrDefault("online_token")));
		if (Sfs != null) {
			var message = new Dictionary<string, object> { { "id", (int)(Now % 100000) }, { "tp", 4 }, { "msg", Convert.ToString(a.GetValueOrDefault("message")) },
				{ "s_u", p.Id }, { "s_n", NameOf(p) }, { "s_l", Stat(p, "level") }, { "s_q_r", Role(s, p.Id) }, { "s_q_n", s.name }, { "ts", (int)Now },
				{ "s_id", s.id }, { "isw", false } };
			Sfs.Publish(Sfs.FindRoomBySuffix("squad_" + s.id), JsonConvert.SerializeObject(message), null);
		}
	}

	private int Housing(string unitCode)
	{
		return Convert.ToInt32(ConfigValue("units", unitCode, "HousingSpace") ?? 1);
	}

	/// <summary>The SmartFox side of a donation: the requester must be in the donor's squad with room left.</summary>
	private string SfsDonate(string donorUid, JObject p)
	{
		lock (this) {
			string recipient = (string)p["requester_uid"];
			Squad s = SquadOf(donorUid);
			Player r;
			if (s == null || !Players.TryGetValue(recipient, out r) || SquadOf(recipient) != s || donorUid == recipient) {
				return "squad_donate_limit_reached";
			}
			int left = Convert.ToInt32(Section(r.World, "online", "dnts").GetValueOrDefault("ll", 0));
			return left >= Housing((string)p["unit_code"]) ? "donate_unit" : "squad_donate_limit_reached";
		}
	}

	public void On_donate_unit(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Player r;
		string unit = Convert.ToString(a.GetValueOrDefault("unit_code"));
		Squad s = SquadOf(p.Id);
		if (s == null || !Players.TryGetValue(Convert.ToString(a.GetValueOrDefault("recipient_uid")), out r) || SquadOf(r.Id) != s) {
			return;
		}
		Dictionary<string, object> units = Section(r.World, "online", "dntu");
		units[unit] = Convert.ToInt32(units.GetValueOrDefault(unit, 0)) + 1;
		Dictionary<string, object> limits = Section(r.World, "online", "dnts");
		limits["ll"] = Convert.ToInt32(limits.GetValueOrDefault("ll", 0)) - Housing(unit);
		Dictionary<string, object> donors = Section(r.World, "online", "dntus");
		donors[NameOf(p)] = Convert.ToInt32(donors.GetValueOrDefault(NameOf(p), 0)) + 1;
		PushOnline(r, Convert.ToString(a.GetValueOrDefault("online_token")));
		if (Sfs != null) {
			Sfs.PushTo(r.Id, "squad_unit_donated", new JObject { { "donor_uid", p.Id }, { "donor_name", NameOf(p) }, { "unit_code", unit } });
			Sfs.Push(Sfs.FindRoomBySuffix("squad_" + s.id), "info_unit_donated_by_someone_in_squad", new JObject {
				{ "donor_uid", p.Id }, { "recipient_uid", r.Id }, { "unit_code", unit } });
		}
	}

	// ---- squad war ----

	private int WarTime(string state)
	{
		return Convert.ToInt32(ConfigValue("squad_war_times", state) ?? 60);
	}

	public void On_squad_start_war(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = SquadOf(p.Id);
		if (Role(s, p.Id) != 0 || s.war_state != 0) {
			return;
		}
		List<string> selected = Uids(new Dictionary<string, object> { { "uids", a.GetValueOrDefault("selected_uids") } });
		s.war_members = selected.Count > 0 ? selected : s.members.Select(m => m.uid).ToList();
		s.war_state = 1;
		s.war_until = Now + WarTime("searching");
		s.members.ForEach(m => { m.attacks = 0; m.attacked.Clear(); m.stars.Clear(); m.results.Clear(); });
		SaveSquads();
		AddSquadFields(p, reply);
	}

	private long warClock;

	/// <summary>The wars move on by the clock while no request comes: once a second, from the server's frame.</summary>
	public void TickWars()
	{
		if (Now != warClock) {
			warClock = Now;
			Squads.squads.Where(s => s.war_state != 0).ToList().ForEach(TickWar);
		}
	}

	/// <summary>Moves the war on by the clock: searching → (an enemy squad is matched) preparing → active → results → idle.</summary>
	public void TickWar(Squad s)
	{
		bool changed = false;
		while (s.war_state != 0 && Now >= s.war_until) {
			if (s.war_state == 1) {
				Squads.squads.Where(e => e != s && e.war_state > 1).ToList().ForEach(TickWar);   // a war that ended by the clock frees its squads
				Squad enemy = Squads.squads.FirstOrDefault(e => e != s && (e.war_state == 0 || e.war_state == 1 && e.enemy_id == 0) && e.members.Count > 0);
				if (enemy == null) {
					s.war_until = Now + WarTime("searching");
					break;
				}
				int warId = Squads.next_id++;
				foreach (Squad side in new[] { s, enemy }) {
					side.war_state = 2;
					side.war_until = Now + WarTime("preparing");
					side.war_id = warId;
					if (side.war_members.Count == 0 || side == enemy) {
						side.war_members = side.members.Select(m => m.uid).ToList();
					}
				}
				s.enemy_id = enemy.id;
				enemy.enemy_id = s.id;
			} else if (s.war_state == 4) {
				s.war_state = 0;
				s.enemy_id = 0;
			} else {
				s.war_state++;
				s.war_until += WarTime(s.war_state == 3 ? "active" : "results");
			}
			changed = true;
		}
		if (changed) {
			SaveSquads();
			if (Sfs != null) {
				Sfs.Push(Sfs.FindRoomBySuffix("squad_" + s.id), "squad_squadwar_state_changed", new JObject { { "state", s.war_state } });
			}
		}
	}

	public void On_squadwar_attack(Player p, Dictionary<string, object> a, Dictionary<string, object> reply)
	{
		Squad s = SquadOf(p.Id);
		string target = Convert.ToString(a.GetValueOrDefault("squadwar_opponent"));
		Member me = s?.members.FirstOrDefault(m => m.uid == p.Id);
		Squad enemy = s == null ? null : Squads.squads.FirstOrDefault(e => e.id == s.enemy_id);
		if (s == null || s.war_state != 3 || enemy == null || !enemy.war_members.Contains(target) || me.attacks >= Constant("squad_war_max_attacks_count", 2)) {
			reply["scan_failure"] = true;
			return;
		}
		me.attacks++;
		me.attacked.Add(target);
		SaveSquads();
		Player opponent = Players[target];
		reply["opponent"] = opponent.World;
		var system = (Dictionary<string, object>)reply["system"];
		system["opponent_uid"] = target;
		system["opponent_world_id"] = 1;
		system["opponent_name"] = NameOf(opponent);
		system["visit_username"] = NameOf(opponent);
		system["visit_userlevel"] = opponent.Get("user", "stats", "level");
		system["squadwar_opponent"] = true;
		scanned[p.Id] = new Dictionary<string, object> { { "uid", target }, { "world", opponent.World }, { "mission", null } };
	}

	/// <summary>A war battle's stars, damage and loot, and the kept battle's ident and time, for the attack the member made last.</summary>
	private void SquadWarBattle(Player p, Dictionary<string, object> action, Dictionary<string, object> battle)
	{
		Member me = SquadOf(p.Id)?.members.FirstOrDefault(m => m.uid == p.Id);
		if (me != null && me.stars.Count < me.attacked.Count) {
			me.stars.Add(Number(action.GetValueOrDefault("stars")));
			me.results.Add(new Dictionary<string, object> { { "dmg_percent", Number(action.GetValueOrDefault("damage_percent")) },
				{ "minerals", Number(action.GetValueOrDefault("minerals_earned")) }, { "uranium", Number(action.GetValueOrDefault("uranium_earned")) },
				{ "gold_ore", Number(action.GetValueOrDefault("gold_ore_earned")) }, { "ident", battle["id"].ToString() }, { "replay_created_at", battle["created_at"] } });
			SaveSquads();
		}
	}
}
