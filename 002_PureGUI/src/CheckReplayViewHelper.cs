/*
 * Gathers statistics about a finished replay, checks it against stored replay info, and reports
 * the results without simulating the battle itself. CheckReplay builds a ReplayCheckData record
 * and puts it on a static queue. It can also build a SaveBattleAction payload. It then sends
 * per-object statistics built by CollectObjectsStat. CollectObjectsStat fills one SortedDictionary
 * of ReplayObjStat through a fixed series of passes: units and perks, limited-shot towers, damaged
 * bombs and resource buildings, damage totals, and finally shared replay fields. Each pass adds or
 * updates entries keyed by object code and side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Created in addition to previous (main) ReplayViewHelper.
/// This class will not simulate Battle, instead it collects information about replay to check replay reasonableness.
/// In test check mode, if replay is not correct, client is restarted.
/// </summary>
public class CheckReplayViewHelper: ReplayViewHelper
{
	/// <summary>
	/// One statistics row per object code and side, filled in by the passes of CollectObjectsStat
	/// and sent as a field-name-to-value dictionary.
	/// </summary>
	public class ReplayObjStat
	{
		/// <summary>
		/// Same value in every row, copied from the model by SetCommonForAllObjectsReplayInfo.
		/// </summary>
		public int replay_id; 
		public int code; 
		/// <summary>
		/// True for the attacking side's units and perks; false for the defending side's towers,
		/// bombs and buildings. Together with code it forms the row key.
		/// </summary>
		public bool attacker; 
		/// <summary>
		/// Number of this unit or perk present at battle start, taken from UnitsAtStart.
		/// </summary>
		public int deployed_count; 
		/// <summary>
		/// Number lost, taken from LostUnits; zero when the code has no entry there.
		/// </summary>
		public int lost_count; 
		public int housing_space; 
		/// <summary>
		/// Cost summed by whichever pass handles the object: lost units times unit cost, perk
		/// energy recharge, tower shots or bomb rearm.
		/// </summary>
		public int production_cost;
		/// <summary>
		/// Set when the row is first created; later passes that find the row already present do not
		/// change it.
		/// </summary>
		public ResourceType production_resource; 
		/// <summary>
		/// Loot figures for resource buildings, taken from indexes 0, 1 and 2 of the building's
		/// loot array.
		/// </summary>
		public int resources_lost_minerals; 
		public int resources_lost_uranium; 
		public int resources_lost_gold_ore;
		public string attacker_uid; 
		public string defender_uid; 
		public int attacker_fame; 
		public int defender_fame; 
		public int attacker_level; 
		public int defender_level;
		public int attacker_cc_level; 
		public int defender_cc_level; 
		/// <summary>
		/// Damage totals by code, filled by ProcessDamage from the static BattleMapView tables.
		/// </summary>
		public int damage_got;
		public int damage_made;
		public int stars;

		public ReplayObjStat() {}

		/// <summary>
		/// Builds a dictionary keyed by the name of each field that GetFieldsWsa returns, with the
		/// field's current value on this instance. Dictionary.Add throws if two returned fields
		/// share a name.
		/// </summary>
		public Dictionary<string, System.Object> AsDictionary()
		{
			var d = new Dictionary<string, System.Object>();
			FieldInfo[] myFieldInfo;
			// Get the type and fields of this object.
			Type myType = GetType();
			myFieldInfo = myType.GetFieldsWsa();
			for(int i = 0; i < myFieldInfo.Length; i++)
				d.Add(myFieldInfo[i].Name, myFieldInfo[i].GetValue(this)); 
			return d;
		}
	}


    /// <summary>
    /// Shared by all instances and read from elsewhere; every call to CheckReplay adds one record
    /// to it.
    /// </summary>
    public static Queue<SyncData.ReplayCheckData> ReplayCheckDataList = new Queue<SyncData.ReplayCheckData>();

    /// <summary>
    /// Creating a helper empties the shared queue, so any records not yet taken from it are
    /// dropped.
    /// </summary>
    public CheckReplayViewHelper()
    {
        ReplayCheckDataList.Clear();
    }

    /// <summary>
    /// Pushes the battle's end time into SyncQueue as the server time. Does nothing when that
    /// singleton has not been created.
    /// </summary>
    public override void AfterBattleBegan(BattleMapView battleMapView)
    {
        if (!MonoSingleton<SyncQueue>.isInstantinated)
            return;
        MonoSingleton<SyncQueue>.get.UpdateServerTime (battleMapView.EndBattleTime);
    }

    /// <summary>
    /// Same server-time update as AfterBattleBegan, done when the battle is retreated.
    /// </summary>
    public override void Retreat(BattleMapView battleMapView)
    {
        if (!MonoSingleton<SyncQueue>.isInstantinated)
            return;
        MonoSingleton<SyncQueue>.get.UpdateServerTime (battleMapView.EndBattleTime);
    }

    /// <summary>
    /// Zero, so the replay starts with no wait.
    /// </summary>
    protected override long GetDelayBeforeReplay()
    {
        return 0;
    }

    /// <summary>
    /// Builds and queues the check record for the finished replay and sends object statistics. The
    /// battle payload is built only when the model asks for a battle action.
    /// </summary>
    public override void CheckReplay(BattleMapView battleMapView)
    {
        SaveBattleAction saveBattleAction = null;
        if (ClassSingleton<LibModel>.get.NeedBattleAction)
        {
            // Each lookup yields null when the key is absent. The arrays are copied into new lists
            // below only when they are present.
            var attackerLimits = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.get.DeployedUnits, BattleAction.ATTACKER_LIMITS_KEY, null as SyncData.DeployAction[]);
            var attackerBuffs = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.get.DeployedUnits, BattleAction.ATTACKER_BUFFS_KEY, null as SyncData.DeployAction[]);
            var heroesActions = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.get.DeployedUnits, BattleAction.HEROES_KEY, null as SyncData.DeployAction[]);

            // The Math.Max argument clamps the time of the last AI action since battle start to
            // zero or more; for example, last action 500 and start 800 give 0 rather than -300.
            saveBattleAction = new SaveBattleAction(
                ClassSingleton<LibModel>.get.OpponentUid,
                ClassSingleton<LibModel>.get.OpponentWorldId,
                ClassSingleton<LibModel>.get.OpponentWorldCreatedAt,
                battleMapView.DamageDone,
                battleMapView.DefendersLost,
                battleMapView.LostUnits,
                battleMapView.AttackerHeroesDamage,
                battleMapView.DefenderHeroesDamage,
                attackerLimits == null ? null : new List<SyncData.DeployAction>(attackerLimits),
                attackerBuffs == null ? null : new List<SyncData.DeployAction>(attackerBuffs),
                battleMapView.GetAttackerShipCode(),
                heroesActions == null ? null : new List<SyncData.DeployAction>(heroesActions),
                TimeForCollect,
                null,
                null,
                Math.Max(AI.LastPerformedActionTime - BattleLogBuilder.Instance().BattleStartedTime, 0),
                ClassSingleton<LibModel>.get.OpponentIsBot,
                battleMapView.TowersWithLimitedShots,
                ClassSingleton<LibModel>.get.BattleId,
                battleMapView.IsSquadWarOpponent,
                battleMapView.RetreatAt
            );

            // Marks the deployed-units section with an extra entry {"saved": true} under
            // SAVE_BATTLE_KEY. This is skipped when the parameters hold no dictionary of that
            // shape.
            var deployedUnits = DictionaryUtils.GetValueOrDefault(saveBattleAction.Parameters, "deployed_units", null) as Dictionary<string, List<SyncData.DeployAction>>;
            if (deployedUnits != null)
                deployedUnits[BattleAction.SAVE_BATTLE_KEY] = new List<SyncData.DeployAction>() { new SyncData.DeployAction() { {"saved", true} } };

            // Adds the action name as "cmd" so the payload names its own command.
            saveBattleAction.AddParameter("cmd", saveBattleAction.ActionName);
        }

        // When Stars is zero or less, minerals, uranium, gold ore and crystal are all reported as
        // zero or none. is_checked is true without comparing results when a battle action is
        // needed; otherwise it takes the result of AreReplayBattleResultsEqualToReplayInfo.
        var replayCheckData = new SyncData.ReplayCheckData()
		{
			replay_id = ClassSingleton<LibModel>.get.ReplayId,
            stars = battleMapView.Stars,
            minerals = battleMapView.Stars <= 0 ? 0 : battleMapView.MineralsEarned,
			uranium = battleMapView.Stars <= 0 ? 0 : battleMapView.UraniumEarned,
			gold_ore = battleMapView.Stars <= 0 ? 0 : battleMapView.GoldOreEarned,
            attack_info_destroyed = GetLostUnits(battleMapView),
            crystal = (int)(battleMapView.Stars <= 0 ? CrystalType.none : battleMapView.Crystal),
			replay_day = ClassSingleton<LibModel>.get.ReplayDay,
            is_checked = ClassSingleton<LibModel>.get.NeedBattleAction || ReplayViewHelper.AreReplayBattleResultsEqualToReplayInfo(battleMapView),
            battle_id = ClassSingleton<LibModel>.get.BattleId,
            battle_uid = ClassSingleton<LibModel>.get.BattleUid,
            battle = saveBattleAction == null ? null : saveBattleAction.Parameters
        };

        // The record is queued before statistics are sent, so it stays queued even if the app
        // restarts below.
        ReplayCheckDataList.Enqueue(replayCheckData);

        // Sends one event per statistics row under the client battle-stats tag.
        MonoSingleton<FluentSender>.get.AddEvents(FluentSender.TAGS.CLIENT_STATS_BATTLE, CollectObjectsStat(battleMapView));

        // Only in test check mode, and only for a record that failed the check.
        if (App.TEST_CHECK_MODE && !replayCheckData.is_checked)
        {
            // Restart app to observe replay in slow mode and then click on send button to forward information about difference between dry and wet containers.
            MonoSingleton<App>.get.RestartApp(false);
            MonoSingleton<EmailManager>.get.composeZenDeskSupportEmail(null, null, false);
        }
	}

    /// <summary>
    /// Copies LostUnits with each integer code turned into a string key; for example {101: 3}
    /// becomes {"101": 3}. Returns an empty dictionary when LostUnits is null.
    /// </summary>
    public Dictionary<string, System.Int32> GetLostUnits(BattleMapView battleMapView)
    {
        Dictionary<string, int> res = new Dictionary<string, int>();
        if(battleMapView.LostUnits == null)
            return res;
        foreach (var kvp in battleMapView.LostUnits)
        {
            res.Add(kvp.Key.ToString(), kvp.Value);
        }
        return res;
    }

    /// <summary>
    /// The order of the passes matters. Earlier passes create rows with their production resource,
    /// and later passes only add to existing rows. The shared fields are set last so that rows
    /// created by the damage pass also receive them.
    /// </summary>
    public List<Dictionary<string, System.Object>> CollectObjectsStat(BattleMapView battleMapView)
    {
        // Map code to replay object statistics
        SortedDictionary<string, ReplayObjStat> res = new SortedDictionary<string, ReplayObjStat>();
        // Fill per-unit/per-perk stat
        ProcessUnitsAndPerksStats(battleMapView, res);
        // Fill production and loot stat from "towers_with_limited_shots"
        ProcessTowerWithLimitedShotsStats(battleMapView, res);
        // Fill bombs and buildings production and loot stat from "reload_resources_by_damage_done"
        ProcessReloadResourcesByDamageDoneStats(battleMapView, res);
        // Fill damage stats
        ProcessDamageStats(res);
        // Fill stats common for all objects replay info
        SetCommonForAllObjectsReplayInfo(res);
        // Return stats list
        return GetReplayObjStatList(res);
    }

    /// <summary>
    /// Key is the code followed by the bool's text, e.g. code 42 on the attacking side gives
    /// "42.True". The sorted dictionary orders rows by this string, not by numeric code.
    /// </summary>
    private static string GetStatsKey(int code, bool attacker)
    {
        return string.Format("{0}.{1}", code, attacker);
    }

    /// <summary>
    /// Turns each row, in key order, into its field dictionary.
    /// </summary>
    private static List<Dictionary<string, System.Object>> GetReplayObjStatList(SortedDictionary<string,ReplayObjStat> res)
    {
        List<Dictionary<string, System.Object>> objectsStat = new List<Dictionary<string, System.Object>>();
        foreach (ReplayObjStat replayObjStat in res.Values)
        {
            objectsStat.Add(replayObjStat.AsDictionary());
        }
        return objectsStat;
    }

    // Fill damage stats
    private void ProcessDamageStats(SortedDictionary<string,ReplayObjStat> res)
    {
        // Calls ProcessDamage for damage made and damage received on both sides, four passes in
        // all.
        ProcessDamage(false, false, res);
        ProcessDamage(true, false, res);
        ProcessDamage(false, true, res);
        ProcessDamage(true, true, res);
    }

    /// <summary>
    /// Picks the received or dealt damage table and writes each code's value into the row for that
    /// code and side. The row is created with no production resource if it does not exist yet.
    /// Nothing happens when the table is null or has no entry for the side.
    /// </summary>
    private static void ProcessDamage(bool attacker, bool gamageGot, SortedDictionary<string,ReplayObjStat> res)
    {
        Dictionary<bool, Dictionary<int, int>> _codesDamage = gamageGot ? BattleMapView.DamageReceivedByCodes : BattleMapView.DamageByCodes;

        if (_codesDamage != null && _codesDamage.ContainsKey(attacker))
            foreach (var kvp in _codesDamage[attacker])
            {
                CreateReplayObjStat(kvp.Key, attacker, ResourceType.none, res);
                var replayObjStat = res[GetStatsKey(kvp.Key, attacker)];
                if(gamageGot)
                    replayObjStat.damage_got = kvp.Value;
                else
                    replayObjStat.damage_made = kvp.Value;
            }
    }

    // Fill stats common for all objects replay info
    private void SetCommonForAllObjectsReplayInfo(SortedDictionary<string,ReplayObjStat> res)
    {
        // The shared values are read once and then copied into every row. The defender values come
        // from the opponent world data under user stats.
        int replay_id = ClassSingleton<LibModel>.get.ReplayId;
        int stars = ClassSingleton<LibModel>.get.ReplayEarnedStars;
        string attacker_uid = ClassSingleton<LibModel>.get.ReplayAttackerUid;
        string defender_uid = ClassSingleton<LibModel>.get.ReplayDefenderUid;

        int attacker_fame = ClassSingleton<LibModel>.get.ReplayAttackerFameBeforeBattle;
        int defender_fame = ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("user"
            , "stats"
            , "fame");

        Dictionary<string, object> attackerStats = ClassSingleton<LibModel>.get.ReplayAttackerStats;
        // Uses zero when the attacker stats are null or have no level.
        int attacker_level = attackerStats == null ? 0 : (int)DictionaryUtils.GetValueOrDefault(attackerStats, "level", 0);
        int defender_level = ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("user"
            , "stats"
            , "level");

        int attacker_cc_level = ClassSingleton<LibModel>.get.ReplayAttackerCCLevel;
        // Finds the opponent's command center upgrade code in the opponent world and reads that
        // config item's level. Gives zero when the config item is not found.
        Dictionary<string, object> opponentCCUpgradeConfig = LibProcessor.GetConfigItemByCode(ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("user", "upgrades", ((int)BuildingType.TYPE_COMMAND_CENTER).ToString()));
        int defender_cc_level = opponentCCUpgradeConfig == null ? 0 : (int)DictionaryUtils.GetValueOrDefault(opponentCCUpgradeConfig, "level", 0);

        foreach (var kvp in res)
        {
            var replayObjStat = kvp.Value;
            // Common stats
            replayObjStat.attacker_uid = attacker_uid;
            replayObjStat.defender_uid = defender_uid;
            replayObjStat.replay_id = replay_id;
            replayObjStat.stars = stars;
            replayObjStat.attacker_fame = attacker_fame;
            replayObjStat.defender_fame = defender_fame;
            replayObjStat.attacker_level = attacker_level;
            replayObjStat.defender_level = defender_level;
            replayObjStat.attacker_cc_level = attacker_cc_level;
            replayObjStat.defender_cc_level = defender_cc_level;
        }
    }

    // Fill per-unit/per-perk stat
    private void ProcessUnitsAndPerksStats(BattleMapView battleMapView, SortedDictionary<string,ReplayObjStat> res)
    {
        // Without a view or its starting units, no unit or perk rows are made.
        if (battleMapView == null)
            return;
        if (battleMapView.UnitsAtStart == null)
            return;
        // A null LostUnits is treated as no losses, so lost_count becomes zero below.
        Dictionary<int, int> lostUnits = battleMapView.LostUnits != null ? battleMapView.LostUnits : new Dictionary<int, int>();
        foreach (var kvp in battleMapView.UnitsAtStart)
        {
            // Codes with no config entry are skipped; the remaining ones are recorded as the
            // attacking side's rows.
            Dictionary<string, object> config = LibProcessor.GetConfigAllUnitsByCode(kvp.Key);
            if (config == null)
                // this is not unit or perk - moving on
                continue;

            CreateReplayObjStat(kvp.Key, true, ResourceType.none, res);
            ReplayObjStat replayObjStat = res[GetStatsKey(kvp.Key, true)];
            // Unit/perk deployed and lost counts
            replayObjStat.deployed_count = kvp.Value;
            replayObjStat.lost_count = lostUnits.ContainsKey(kvp.Key) ? lostUnits[kvp.Key] : 0;
            int production_cost = 0;
            int housing_space = 0;
            ResourceType production_resource = ResourceType.none;
            // The unit check comes first, so a config listed in both the units and perks classes
            // is treated as a unit.
            if (IsItUnit(config))
            {
                // Unit production cost and housing space
                int cost = (int)DictionaryUtils.GetValueOrDefault(config, "Cost", 0);
                // Enum.Parse needs the config's Resource value to be a ResourceType name.
                production_resource = (ResourceType)Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(config, "Resource", string.Empty).ToString());
                // Only lost units count toward cost; for example, 4 lost at a Cost of 50 give 200.
                production_cost = replayObjStat.lost_count * cost;
                housing_space = (int)DictionaryUtils.GetValueOrDefault(config, "HousingSpace", 0);
            }
            else if (IsItPerk(config))
            {
                int base_energy = (int)DictionaryUtils.GetValueOrDefault(config, "base_energy", 0);
                // Worked example: lost_count 3, base_energy 10 and reuse_penalty 5 give
                // reuse_counter 3, penalty sum 15 and total_energy 30 + 15 = 45.
                int reuse_counter = (replayObjStat.lost_count - 1)*replayObjStat.lost_count/2; //Sum((i-1),i= [1..n]) = n(n-1)/2
                int reuse_penalty_sum = reuse_counter*(int)DictionaryUtils.GetValueOrDefault(config, "reuse_penalty", 0);
                int total_energy = base_energy*replayObjStat.lost_count + reuse_penalty_sum;
                production_resource = ResourceType.none;
                production_cost = 0;
                // The energy is priced by the attacking ship's recharge cost and resource. Without
                // a ship config the perk cost stays zero with no resource.
                var shipConfig = LibProcessor.GetConfigItemByCode(battleMapView.GetAttackerShipCode());
                if (shipConfig != null)
                {
                    var per_energy_rec_cost = (int)DictionaryUtils.GetValueOrDefault(shipConfig, "recharge_cost", 0);
                    production_resource = (ResourceType)Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(shipConfig, "recharge_res", string.Empty).ToString());
                    production_cost = total_energy*per_energy_rec_cost;
                }
            }
            replayObjStat.production_cost = production_cost;
            replayObjStat.production_resource = production_resource;
            replayObjStat.housing_space = housing_space;
        }
    }

    // Fill production and loot stat from "towers_with_limited_shots"
    private static void ProcessTowerWithLimitedShotsStats(BattleMapView battleMapView, SortedDictionary<string,ReplayObjStat> res)
    {
        // Each tower that fired adds its shot count times attack_cost; for example, 3 shots at 20
        // give 60. Towers that never fired get no row.
        if (battleMapView == null)
            return;
        foreach (TowerWithLimitedShots towerWithLimitedShots in battleMapView.TowersWithLimitedShots)
        {
            if(towerWithLimitedShots.AttacksCounterProp == 0)
                continue;
            var config = towerWithLimitedShots.Properties;
            // The row's resource is taken from reload_res only if this call creates it.
            CreateReplayObjStat(towerWithLimitedShots.Code, false, (ResourceType)Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(config, "reload_res", string.Empty).ToString()), res);
            res[GetStatsKey(towerWithLimitedShots.Code, false)].production_cost += towerWithLimitedShots.AttacksCounterProp * (int)DictionaryUtils.GetValueOrDefault(config, "attack_cost", 0);
        }
    }

    // Fill bombs and buildings production and loot stat from "reload_resources_by_damage_done"
    private static void ProcessReloadResourcesByDamageDoneStats(BattleMapView battleMapView, SortedDictionary<string,ReplayObjStat> res)
    {
        // DamageDone is keyed by map object id. Each id is resolved to a code through the opponent
        // world map before its config is looked up.
        if (battleMapView.DamageDone == null) return;
        foreach (KeyValuePair<string, int> kvp in battleMapView.DamageDone)
        {
            // Get config item with code and damage done
            var _code = ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("map", kvp.Key, "code");
            var config = LibProcessor.GetConfigItemByCode(_code);
            if (config == null)
            {
                // There is no such code in /config/all
                continue;
            }
            // Only bombs and resource buildings are handled; other damaged objects are ignored.
            if (IsItBomb(config))
            {
                ProcessBombStats(battleMapView, config, _code, res);
            }
            else if (IsItResourceBuilding(config))
            {
                ProcessResourceBuildingStats(battleMapView, config, _code, kvp.Key, kvp.Value, res);
            }
        }
    }

    /// <summary>
    /// Adds one RearmCost per damaged bomb, so several bombs with the same code add up in a single
    /// row.
    /// </summary>
    private static void ProcessBombStats(BattleMapView battleMapView, Dictionary<string,object> config, int _code, SortedDictionary<string,ReplayObjStat> res)
    {
        CreateReplayObjStat(_code, false, (ResourceType)Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(config, "BuildResource", string.Empty).ToString()), res);
        res[GetStatsKey(_code, false)].production_cost += (int)DictionaryUtils.GetValueOrDefault(config, "RearmCost", 0);
    }

    /// <summary>
    /// Works out the buffed hit points the building has left after the damage, then stores the loot
    /// the battle results give for that object id at that hit-point level.
    /// </summary>
    private static void ProcessResourceBuildingStats(BattleMapView battleMapView, Dictionary<string,object> config, int _code, string objectId, int damage, SortedDictionary<string,ReplayObjStat> res)
    {
        if (config == null)
            return;
        CreateReplayObjStat(_code, false, ResourceType.none, res);
        ReplayObjStat replayObjStat = res[GetStatsKey(_code, false)];
        int objectHitpoints = (int)DictionaryUtils.GetValueOrDefault(config, "Hitpoints", 0);
        // Applies the class buff to the base Hitpoints before the remaining hit points are worked
        // out.
        objectHitpoints = Config.GetBuffedValueOfVal(objectHitpoints, (int)DictionaryUtils.GetValueOrDefault(config, "class_id", 0), "Hitpoints", false);
        // Remaining hit points are clamped to the range from zero to full; for example, 1000 hit
        // points and 1200 damage give 0.
        var lootForBuilding = battleMapView.intermediate_battle_results.GetResourcesLootForBuilding(int.Parse(objectId), Mathf.Clamp(objectHitpoints - damage, 0, objectHitpoints));
        if (lootForBuilding == null)
            return;
        // The loot array holds minerals, uranium and gold at indexes 0, 1 and 2.
        replayObjStat.resources_lost_minerals = lootForBuilding[0];
        replayObjStat.resources_lost_uranium = lootForBuilding[1];
        replayObjStat.resources_lost_gold_ore = lootForBuilding[2];
    }

    // Create object if object with passed parameters is not exists in passed "res" parameter
    private static void CreateReplayObjStat(int _code, bool _attacker, ResourceType _productionResource, SortedDictionary<string,ReplayObjStat> res)
    {
        // Adds a row only when the key is missing, so the first caller sets the row's code, side
        // and production resource.
        string _statsKey = GetStatsKey(_code, _attacker);
        if (!res.ContainsKey(_statsKey))
        {
            res.Add(_statsKey, new ReplayObjStat {code = _code, attacker = _attacker, production_resource = _productionResource});
        }
    }


    // config - item retrieved with config.all[globalObjectCode]
    private static bool IsItPerk(Dictionary<string,object> config)
    {
        // Each IsIt check looks for one class name in the config's "classes" string array. It
        // returns false when the config or the array is missing, or when the array is not a string
        // array.
        if (config == null)
            return false;
        string[] clases = DictionaryUtils.GetValueOrDefault(config, "classes", null) as string[];
        if (clases == null)
            return false;
        return Array.IndexOf(clases, "perks") != -1;
    }

    // config - item retrieved with config.all[globalObjectCode]
    private static bool IsItUnit(Dictionary<string,object> config)
    {
        if (config == null)
            return false;
        string[] clases = DictionaryUtils.GetValueOrDefault(config, "classes", null) as string[];
        if (clases == null)
            return false;
        // Matches the "units" class.
        return Array.IndexOf(clases, "units") != -1;
    }

    // config - item retrieved with config.all[globalObjectCode]
    private static bool IsItBomb(Dictionary<string,object> config)
    {
        if (config == null)
            return false;
        string[] clases = DictionaryUtils.GetValueOrDefault(config, "classes", null) as string[];
        if (clases == null)
            return false;
        // Matches the "bomb_new" class.
        return Array.IndexOf(clases, "bomb_new") != -1;
    }

    // config - item retrieved with config.all[globalObjectCode]
    private static bool IsItResourceBuilding(Dictionary<string,object> config)
    {
        if (config == null)
            return false;
        string[] clases = DictionaryUtils.GetValueOrDefault(config, "classes", null) as string[];
        if (clases == null)
            return false;
        // Collectors, storages and the command center all count as resource buildings for loot
        // statistics.
        return (Array.IndexOf(clases, "collector") != -1) || (Array.IndexOf(clases, "storage") != -1) || (Array.IndexOf(clases, "command_center") != -1);
    }
}
