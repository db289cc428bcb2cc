/*
 * Builds the "battle" action from the BattleLogBuilder singleton's unit log, the caller's damage
 * and loss counts, and the attacker's loadout, storing everything as entries of the action's
 * Parameters. The public constructor fills Parameters once. Unless it runs in dry mode, it calls
 * GetDeployedUnits, GetAttackInfo and GetDestroyedInfo. GetDeployedUnits merges the per-unit
 * records from GetDeployAction with squad, limits, buffs, ship, heroes and retreat entries. The
 * read-only properties unbox values back out of the same Parameters dictionary.
 * PrepareSerializedParamsForBattleModifier goes the other way and rebuilds typed collections from
 * a JSON-shaped copy of such parameters.
 */
using System;
using System.Collections.Generic;

public class BattleAction : ActionBase
{
	public const string BATTLE_ACTION_NAME = "battle";

	public const int UNITS_RETURNED_VERSION = 2;

	public const string TUTORIAL_BATTLE_PARAM = "tutorial_battle";

	public static string ATTACKER_LIMITS_KEY = "attacker_limits";

	public static string ATTACKER_BUFFS_KEY = "attacker_buffs";

	public static string ATTACKER_BUFFS_BOOST_KEY = "attacker_buffs_boost";

	public static string SHIP_KEY = "ship";

	public static string HEROES_KEY = "heroes";

	public static string SAVE_BATTLE_KEY = "save_battle";

	public static string RETREAT_AT_KEY = "retreat";

	/// <summary>
	/// Each int getter here unboxes the value stored under its key, with 0 as the default. A value
	/// boxed as any other type, such as a long or double, makes the (int) cast throw
	/// InvalidCastException.
	/// </summary>
	public int BuffLoot
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "loot_buff", (object)0);
		}
	}

	public int MineralsBuff2
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "_minerals_loot_buff", (object)0);
		}
	}

	public int UraniumBuff2
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "_uranium_loot_buff", (object)0);
		}
	}

	public int GoldOreBuff2
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "_gold_ore_loot_buff", (object)0);
		}
	}

	public int DropChance
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "drop_chance", (object)0);
		}
	}

	public int UraniumBuff
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "uranium_buff", (object)0);
		}
	}

	public int MineralsBuff
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "minerals_buff", (object)0);
		}
	}

	public int GoldOreBuff
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "gold_ore_buff", (object)0);
		}
	}

	/// <summary>
	/// True when the int under "buff" is nonzero: a stored 2 gives true, and a missing key gives
	/// false.
	/// </summary>
	public bool CrystalBuff
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "buff", (object)0) != 0;
		}
	}

	public int MineralsAvailable
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "minerals_available", (object)0);
		}
	}

	public int UraniumAvailable
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "uranium_available", (object)0);
		}
	}

	public int GoldOreAvailable
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "gold_ore_available", (object)0);
		}
	}

	public int MineralsEarned
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "minerals_earned", (object)0);
		}
	}

	public int UraniumEarned
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "uranium_earned", (object)0);
		}
	}

	public int GoldOreEarned
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "gold_ore_earned", (object)0);
		}
	}

	public int DamagePercent
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "damage_percent", (object)0);
		}
	}

	public int Fame
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "fame", (object)0);
		}
	}

	public int Stars
	{
		get
		{
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "stars", (object)0);
		}
	}

	/// <summary>
	/// Unlike the int getters, this one unboxes a bool, so the stored value must be boxed as bool.
	/// </summary>
	public bool OneStar
	{
		get
		{
			return (bool)DictionaryUtils.GetValueOrDefault(Parameters, "one_star", (object)false);
		}
	}

	public CrystalType Crystal
	{
		get
		{
			CrystalType result;
			// Parses whatever is stored under "crystal_type", with CrystalType.none as the
			// default, and falls back to none when EnumUtils.TryParse reports failure.
			if (EnumUtils.TryParse<CrystalType>(DictionaryUtils.GetValueOrDefault(Parameters, "crystal_type", (object)CrystalType.none), out result))
			{
				return result;
			}
			return CrystalType.none;
		}
	}

	/// <summary>
	/// Set only by the public constructor, and true exactly when missionCode is 0.
	/// </summary>
	public bool PVP { get; private set; }

	internal BattleAction()
		: base(40101, -1, 1, 0)
	{
	}

	/// <summary>
	/// PVP is assigned before the mission block and the battle_log check, because both read it.
	/// Nullable inputs (lost defenders, hero damage, tower shots, camera waypoints, revenge) are
	/// left out of Parameters when null rather than sent as empty.
	/// </summary>
	public BattleAction(string opponentUid, int opponentWorldId, double opponentWorldCreatedAt, Dictionary<string, int> damageDone, Dictionary<int, int> lostDefenders, Dictionary<int, int> lostUnits, Dictionary<int, int> attackerHeroesDamage, Dictionary<int, int> defenderHeroesDamage, List<SyncData.DeployAction> attackerResources, List<SyncData.DeployAction> attackerBuffs, int attackerShipCode, List<SyncData.DeployAction> attackerHeroes, bool forDryMode, int collectAt, RevengeT revenge = null, Dictionary<long, Waypoint> cameraWaypoints = null, bool intermediate_run = false, long battleLength = 0L, bool opponent_is_bot = false, List<TowerWithLimitedShots> towersWithLimitedShots = null, bool gpgs_increment = true, int action_id = 0, bool checkBattleLog = true, int asteroidId = 0, int missionCode = 0, bool squadwar = false, bool oneStar = false, long retreatAt = 0L)
		: base(40101, -1, 1, 0)
	{
		if (intermediate_run)
		{
			AddParameter("intermediate_run", (object)true);
		}
		if (lostDefenders != null)
		{
			AddParameter("lost_defenders", lostDefenders);
		}
		if (attackerHeroesDamage != null)
		{
			AddParameter("attacker_heroes_damage", attackerHeroesDamage);
		}
		if (defenderHeroesDamage != null)
		{
			AddParameter("defender_heroes_damage", defenderHeroesDamage);
		}
		// The tutorial flag is added only while LibModel reports the tutorial as not completed.
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			AddParameter(TUTORIAL_BATTLE_PARAM, (object)true);
		}
		AddParameter("no_limit_collect", (object)ConfigConstants.battle_collect_no_limit);
		AddParameter("damage_done", damageDone);
		AddParameter("opponent_uid", opponentUid);
		AddParameter("opponent_world_id", (object)opponentWorldId);
		AddParameter("opponent_world_created_at", (object)opponentWorldCreatedAt);
		AddParameter("config_sha", MonoSingleton<Config>.get.ConfigHash);
		AddParameter("opponent_is_bot", (object)opponent_is_bot);
		AddParameter("battle_started_at", (object)BattleLogBuilder.Instance().BattleStartedTime);
		AddParameter("battle_length", (object)battleLength);
		AddParameter("loot_fix", (object)2);
		AddParameter("pve_stars_fix", (object)1);
		AddParameter("fixed_collect", (object)collectAt);
		AddParameter("new_factories", (object)1);
		AddParameter("new_perks", (object)1);
		AddParameter("loot_version", (object)ConfigConstants.loot_version);
		AddParameter("smooth_units_distribution", (object)ConfigConstants.smooth_units_distribution);
		AddParameter("squadwar", (object)squadwar);
		AddParameter("one_star", (object)oneStar);
		// Copies each tower's ObjectId to its AttacksCounterProp. Towers 14 with 3 shots and 22
		// with 1 shot give {14: 3, 22: 1}. Dictionary.Add throws ArgumentException if two towers
		// share an ObjectId.
		if (towersWithLimitedShots != null)
		{
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			for (int i = 0; i < towersWithLimitedShots.Count; i++)
			{
				dictionary.Add(towersWithLimitedShots[i].ObjectId, towersWithLimitedShots[i].AttacksCounterProp);
			}
			AddParameter("prismatics_shots", dictionary);
		}
		// With missionCode 7, PVP is false, mission 7 and asteroid_id are added, and battle_log is
		// later ruled out. With missionCode 0, neither mission key is sent.
		PVP = missionCode == 0;
		if (!PVP)
		{
			AddParameter("mission", (object)missionCode);
			AddParameter("asteroid_id", (object)asteroidId);
		}
		// Dry mode leaves out deployed_units, attack_info, attack_info_destroyed and
		// camera_waypoints. Outside dry mode, lostUnits must be non-null because GetDestroyedInfo
		// enumerates it.
		if (!forDryMode)
		{
			AddParameter("deployed_units", GetDeployedUnits(attackerResources, attackerBuffs, attackerShipCode, attackerHeroes, retreatAt));
			AddParameter("attack_info", GetAttackInfo());
			AddParameter("attack_info_destroyed", GetDestroyedInfo(lostUnits));
			if (cameraWaypoints != null)
			{
				AddParameter("camera_waypoints", cameraWaypoints);
			}
		}
		if (revenge != null)
		{
			AddParameter("revenge_day", (object)revenge.replay_day);
			AddParameter("revenge_id", (object)revenge.replay_id);
		}
		AddParameter("loot_if_stars", (object)1);
		AddParameter("action_id", (object)action_id);
		AddParameter("battle_trophies", ClassSingleton<LibModel>.get.battle_trophies);
		// The serialized battle log is attached only when checkBattleLog is set, the battle is
		// PVP, and either Feature.IsItStage() or DeviceFeatures.SendFullBattleLog is true.
		if (checkBattleLog && PVP && (Feature.IsItStage() || DeviceFeatures.SendFullBattleLog))
		{
			AddParameter("battle_log", BattleLogBuilder.Instance().ToString());
		}
		AddParameter("gpgs_increment", (object)gpgs_increment);
	}

	/// <summary>
	/// Works on the copy returned by ObjectCopy.DeepCloneJSON and assigns only into that copy. Each
	/// key handled below must hold a Dictionary&lt;string, object&gt;; any other shape makes the
	/// `as` cast yield null, and enumerating null throws. Keys go through int.Parse and values are
	/// unboxed as int, so key "5" becomes 5 but a non-numeric key throws FormatException.
	/// </summary>
	public static Dictionary<string, object> PrepareSerializedParamsForBattleModifier(Dictionary<string, object> params_)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary = ObjectCopy.DeepCloneJSON<Dictionary<string, object>>(params_);
		if (dictionary.ContainsKey("damage_done"))
		{
			Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
			foreach (KeyValuePair<string, object> item in dictionary["damage_done"] as Dictionary<string, object>)
			{
				dictionary2.Add(item.Key, (int)item.Value);
			}
			dictionary["damage_done"] = dictionary2;
		}
		// SetBattleTrophies receives the clone after damage_done is retyped but before the hero,
		// defender and tower entries are.
		ClassSingleton<LibModel>.get.SetBattleTrophies(dictionary);
		if (dictionary.ContainsKey("attacker_heroes_damage"))
		{
			Dictionary<int, int> dictionary3 = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> item2 in dictionary["attacker_heroes_damage"] as Dictionary<string, object>)
			{
				dictionary3.Add(int.Parse(item2.Key), (int)item2.Value);
			}
			dictionary["attacker_heroes_damage"] = dictionary3;
		}
		if (dictionary.ContainsKey("defender_heroes_damage"))
		{
			Dictionary<int, int> dictionary4 = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> item3 in dictionary["defender_heroes_damage"] as Dictionary<string, object>)
			{
				dictionary4.Add(int.Parse(item3.Key), (int)item3.Value);
			}
			dictionary["defender_heroes_damage"] = dictionary4;
		}
		if (dictionary.ContainsKey("lost_defenders"))
		{
			Dictionary<int, int> dictionary5 = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> item4 in dictionary["lost_defenders"] as Dictionary<string, object>)
			{
				dictionary5.Add(int.Parse(item4.Key), (int)item4.Value);
			}
			dictionary["lost_defenders"] = dictionary5;
		}
		if (dictionary.ContainsKey("prismatics_shots"))
		{
			Dictionary<int, int> dictionary6 = new Dictionary<int, int>();
			foreach (KeyValuePair<string, object> item5 in dictionary["prismatics_shots"] as Dictionary<string, object>)
			{
				dictionary6.Add(int.Parse(item5.Key), (int)item5.Value);
			}
			dictionary["prismatics_shots"] = dictionary6;
		}
		// deployed_units values must be arrays of Dictionary<string, object>; a List fails the
		// `as` cast. Each field is retyped by parsing its text. "12" or a boxed 12 becomes int 12.
		// "1.5", "abc" or 3000000000 (beyond int range) fail TryParse and keep their original
		// object.
		if (dictionary.ContainsKey("deployed_units"))
		{
			Dictionary<string, List<SyncData.DeployAction>> dictionary7 = new Dictionary<string, List<SyncData.DeployAction>>();
			foreach (KeyValuePair<string, object> item6 in dictionary["deployed_units"] as Dictionary<string, object>)
			{
				dictionary7.Add(item6.Key, new List<SyncData.DeployAction>());
				Dictionary<string, object>[] array = item6.Value as Dictionary<string, object>[];
				foreach (Dictionary<string, object> item7 in array)
				{
					SyncData.DeployAction deployAction = new SyncData.DeployAction();
					foreach (KeyValuePair<string, object> item8 in item7)
					{
						int result = 0;
						if (int.TryParse(item8.Value.ToString(), out result))
						{
							deployAction.Add(item8.Key, result);
						}
						else
						{
							deployAction.Add(item8.Key, item8.Value);
						}
					}
					dictionary7[item6.Key].Add(deployAction);
				}
			}
			dictionary["deployed_units"] = dictionary7;
		}
		return dictionary;
	}

	protected override int CommandVersion()
	{
		return 2;
	}

	/// <summary>
	/// Groups the log's per-unit entries by the part of each key before the first 'i', so "3i0" and
	/// "3i1" both land under "3". A key with no 'i' is used whole, and keys containing "g" or "p"
	/// are skipped.
	/// </summary>
	public static Dictionary<string, List<SyncData.DeployAction>> GetDeployedUnits(List<SyncData.DeployAction> attackerResources, List<SyncData.DeployAction> attackerBuffs, int attackerShipCode, List<SyncData.DeployAction> attackerHeroes, long retreatAt)
	{
		Dictionary<string, List<SyncData.DeployAction>> dictionary = new Dictionary<string, List<SyncData.DeployAction>>();
		foreach (KeyValuePair<string, List<LogEntry>> item in BattleLogBuilder.Instance().UnitsLog)
		{
			if (item.Key.Contains("g") || item.Key.Contains("p"))
			{
				continue;
			}
			string key = item.Key.Split('i')[0];
			if (!dictionary.ContainsKey(key))
			{
				dictionary.Add(key, new List<SyncData.DeployAction>());
			}
			SyncData.DeployAction deployAction = GetDeployAction(item.Value);
			// A unit whose log has no D or De entry still leaves its key, holding an empty list,
			// because the list is created before the null check.
			if (deployAction != null)
			{
				dictionary[key].Add(deployAction);
			}
		}
		// The squad step merges into existing lists, but the later helpers use Dictionary.Add.
		// Each of them can run only once per dictionary and throws ArgumentException if its key is
		// already present.
		AddSquadDeploy(dictionary);
		AddAttackerLimitsAndResources(dictionary, attackerResources);
		AddAttackerBuffs(dictionary, attackerBuffs);
		// The ship entry is always added, even for code 0. Limits, buffs and heroes are added only
		// when their lists are non-empty, and retreat only when retreatAt is non-zero.
		AddAttackerShipCode(dictionary, attackerShipCode);
		AddAttackerHeroes(dictionary, attackerHeroes);
		AddRetreatAt(dictionary, retreatAt);
		return dictionary;
	}

	private static void AddAttackerShipCode(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, int attackerShipCode)
	{
		List<SyncData.DeployAction> list = new List<SyncData.DeployAction>();
		SyncData.DeployAction deployAction = new SyncData.DeployAction();
		deployAction.Add("code", attackerShipCode);
		list.Add(deployAction);
		deployedUnits.Add(SHIP_KEY, list);
	}

	private static void AddRetreatAt(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, long retreatAt)
	{
		if (retreatAt != 0L)
		{
			List<SyncData.DeployAction> list = new List<SyncData.DeployAction>();
			SyncData.DeployAction deployAction = new SyncData.DeployAction();
			deployAction.Add("at", retreatAt);
			list.Add(deployAction);
			deployedUnits.Add(RETREAT_AT_KEY, list);
		}
	}

	private static void AddAttackerHeroes(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, List<SyncData.DeployAction> attackerHeroes)
	{
		if (attackerHeroes != null && attackerHeroes.Count != 0)
		{
			// The caller's list object itself is stored, so later changes to it show up in
			// deployed_units.
			deployedUnits.Add(HEROES_KEY, attackerHeroes);
		}
	}

	private static void AddAttackerLimitsAndResources(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, List<SyncData.DeployAction> attackerResources)
	{
		if (attackerResources != null && attackerResources.Count != 0)
		{
			deployedUnits.Add(ATTACKER_LIMITS_KEY, attackerResources);
		}
	}

	private static void AddAttackerBuffs(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, List<SyncData.DeployAction> attackerBuffs)
	{
		if (attackerBuffs != null && attackerBuffs.Count != 0)
		{
			deployedUnits.Add(ATTACKER_BUFFS_KEY, attackerBuffs);
		}
	}

	/// <summary>
	/// Counts log keys per prefix, leaving out any unit whose entries include a
	/// LogEntryUnitMoveDeploy with Ignore set. Keys "5i1", "5i2" and "7i1", with only "5i2"
	/// ignored, give {"5": 1, "7": 1}. A prefix whose units are all ignored is absent rather than
	/// 0.
	/// </summary>
	public static Dictionary<string, int> GetAttackInfo()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (KeyValuePair<string, List<LogEntry>> item in BattleLogBuilder.Instance().UnitsLog)
		{
			if (item.Key.Contains("g") || item.Key.Contains("p"))
			{
				continue;
			}
			string text = item.Key.Split('i')[0];
			LogEntry logEntry = item.Value.Find((LogEntry e) => e is LogEntryUnitMoveDeploy && (e as LogEntryUnitMoveDeploy).Ignore);
			if (logEntry == null)
			{
				if (!dictionary.ContainsKey(text))
				{
					dictionary.Add(text, 0);
				}
				dictionary[text]++;
			}
		}
		return dictionary;
	}

	/// <summary>
	/// Re-keys lost-unit counts by the string form of each int, so {12: 4} becomes {"12": 4}.
	/// </summary>
	public static Dictionary<string, int> GetDestroyedInfo(Dictionary<int, int> lostUnits)
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (KeyValuePair<int, int> lostUnit in lostUnits)
		{
			dictionary[lostUnit.Key.ToString()] = lostUnit.Value;
		}
		return dictionary;
	}

	/// <summary>
	/// Output is produced only when SquadDeploy is a LogEntrySquadDeploy whose Action is Sq;
	/// otherwise the dictionary is unchanged. The squad record always carries ignore=1 and
	/// this_is_squad=1. It is appended under its key prefix, and the list is created if absent.
	/// </summary>
	private static void AddSquadDeploy(Dictionary<string, List<SyncData.DeployAction>> deployedUnits)
	{
		LogEntrySquadDeploy logEntrySquadDeploy = BattleLogBuilder.Instance().SquadDeploy as LogEntrySquadDeploy;
		if (logEntrySquadDeploy == null)
		{
			return;
		}
		UnitLogAction action = logEntrySquadDeploy.Action;
		if (action == UnitLogAction.Sq)
		{
			SyncData.DeployAction deployAction = new SyncData.DeployAction();
			string key = logEntrySquadDeploy.Key.Split('i')[0];
			if (!deployedUnits.ContainsKey(key))
			{
				deployedUnits[key] = new List<SyncData.DeployAction>();
			}
			// The record is added to the list before its fields are filled. The list holds the
			// same reference, so the fields still appear.
			deployedUnits[key].Add(deployAction);
			deployAction.Add("at", (int)logEntrySquadDeploy.TimeStamp);
			deployAction.Add("period", logEntrySquadDeploy.Period);
			deployAction.Add("ignore", 1);
			deployAction.Add("badge", logEntrySquadDeploy.Badge);
			deployAction.Add("this_is_squad", 1);
			deployAction.Add("x", logEntrySquadDeploy.X);
			deployAction.Add("y", logEntrySquadDeploy.Y);
		}
	}

	/// <summary>
	/// Folds one unit's log into a single DeployAction. D entries set at, x and y, plus optional
	/// fields that are written only when true or positive. De entries set lx and ly. Returns null
	/// when no entry is D or De. Every entry must be a LogEntryUnit, and every D or De entry a
	/// LogEntryUnitMoveDeploy; otherwise a null from `as` is dereferenced and throws.
	/// </summary>
	private static SyncData.DeployAction GetDeployAction(List<LogEntry> entries)
	{
		SyncData.DeployAction deployAction = null;
		foreach (LogEntry item in entries)
		{
			UnitLogAction action = (item as LogEntryUnit).Action;
			if (action == UnitLogAction.D)
			{
				if (deployAction == null)
				{
					deployAction = new SyncData.DeployAction();
				}
				deployAction.Add("at", (int)item.TimeStamp);
				LogEntryUnitMoveDeploy logEntryUnitMoveDeploy = item as LogEntryUnitMoveDeploy;
				deployAction.Add("x", logEntryUnitMoveDeploy.X);
				deployAction.Add("y", logEntryUnitMoveDeploy.Y);
				if (logEntryUnitMoveDeploy.Squad)
				{
					deployAction.Add("squad", 1);
				}
				if (logEntryUnitMoveDeploy.Hero)
				{
					deployAction.Add("hero", 1);
				}
				if (logEntryUnitMoveDeploy.HeroId > 0)
				{
					deployAction.Add("hero_id", logEntryUnitMoveDeploy.HeroId);
				}
				if (logEntryUnitMoveDeploy.TargetId > 0)
				{
					deployAction.Add("target_id", logEntryUnitMoveDeploy.TargetId);
				}
				if (logEntryUnitMoveDeploy.Ignore)
				{
					deployAction.Add("ignore", 1);
				}
				if (logEntryUnitMoveDeploy.PerkUnitCode > 0)
				{
					deployAction.Add("perk_unit_code", logEntryUnitMoveDeploy.PerkUnitCode);
				}
			}
			if (action == UnitLogAction.De)
			{
				if (deployAction == null)
				{
					deployAction = new SyncData.DeployAction();
				}
				deployAction.Add("lx", (item as LogEntryUnitMoveDeploy).X);
				deployAction.Add("ly", (item as LogEntryUnitMoveDeploy).Y);
			}
		}
		return deployAction;
	}

	/// <summary>
	/// Model-changed events are switched off while the base execution runs and switched back on
	/// after it returns.
	/// </summary>
	public override Dictionary<string, object> ExecuteImmediate()
	{
		ClassSingleton<LibModel>.get.RaiseModelChangedEvent = false;
		Dictionary<string, object> result = base.ExecuteImmediate();
		ClassSingleton<LibModel>.get.RaiseModelChangedEvent = true;
		return result;
	}

	public override string ActionName
	{
		get
		{
			return BATTLE_ACTION_NAME;
		}
	}
}
