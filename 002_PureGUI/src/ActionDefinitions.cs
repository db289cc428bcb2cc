/*
 * Defines request objects for many named game actions. Each is a small ActionBase subclass that
 * fixes its action name and loads constructor arguments into the shared Parameters dictionary
 * through AddParameter. Account-level actions call the base constructor with the fixed triple
 * 40101, -1, 1, while object-level actions pass the caller's code, state and object id through.
 * Several classes expose cost or effect properties that scan DryChanges for the first matching
 * change and return null or 0 when none matches. A few read shared state from the LibModel and
 * LibProcessor singletons, and StartQuestAction wraps ExecuteImmediate with quest bookkeeping
 * before and after the base call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Sends a quest code and exposes the progress and target values found in Parameters, each falling
/// back to 0 when its key is absent.
/// </summary>
public class QuestProgress : ActionBase
{
    /// <summary>
    /// The quest code is stored under "quest_id"; the base triple is the same fixed one used by the
    /// other account-level actions in this file.
    /// </summary>
    public QuestProgress(int questCode) : base(40101, -1, 1)
    {
        AddParameter("quest_id", questCode);
    }

    /// <summary>
    /// Ignores the caller's dry and sendAndCommit arguments: the base call always gets dry true,
    /// sendAndCommit false and doNotLogGets true, and only clearDryWorld is passed through. A
    /// caller that passes dry false still gets a dry execution.
    /// </summary>
    public override string Execute(bool dry = false, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        return base.Execute(true, false, true, clearDryWorld);
    }

    public override string ActionName
    {
        get
        {
            return "quest_progress";
        }
    }

    public int progress
    {
        get
        {
            // The (int) cast unboxes, so it throws InvalidCastException if "progress" holds
            // anything other than a boxed int, such as a long or a double.
            return (Parameters.ContainsKey("progress")) ? (int)Parameters["progress"] : 0;
        }
    }

    public int target
    {
        get
        {
            // Same rule as progress: 0 when "target" is missing, and the stored value must be a
            // boxed int.
            return (Parameters.ContainsKey("target")) ? (int)Parameters["target"] : 0;
        }
    }
}
/// <summary>
/// Object-level action built from the caller's code, state and object id, with a cost derived from
/// DryChanges.
/// </summary>
public class RearmAction : ActionBase
{
    public RearmAction(int code, int state, int objId) : base(code, state, objId) { }

    /// <summary>
    /// Returns the first DryChanges entry on user resources named minerals, uranium or gold_ore,
    /// priced as the model's current amount minus the changed value. Example: the model holds 500
    /// uranium and the change sets it to 380, giving a cost of 120 uranium. Returns null when
    /// DryChanges is null or no such change exists, and only the first match counts even if two
    /// resources change.
    /// </summary>
    public CostValueType RearmCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user" && change.Object == "resources")
                    {
                        if (change.Name == ResourceType.minerals.ToString() ||
                            change.Name == ResourceType.uranium.ToString()  ||
                            change.Name == ResourceType.gold_ore.ToString() )
                        {
                            // Enum.Parse cannot throw here because the name was just matched
                            // against three ResourceType names.
                            return new CostValueType(ClassSingleton<LibModel>.@get.Get(change.Class, change.Object, change.Name) - change.Value,
                                                     (ResourceType)Enum.Parse(typeof(ResourceType), change.Name));
                        }
                    }
                }
            }
            return null;
        }
    }

    public override string ActionName
    {
      get { return "rearm"; }
    }
}
public class ReceiveUnitAction : ActionBase
{
    /// <summary>
    /// Both values go out as parameters under the fixed account-level triple.
    /// </summary>
    public ReceiveUnitAction(int unit_code, int action_id) : base(40101, -1, 1)
    {
        AddParameter("unit_code", unit_code);
        AddParameter("action_id", action_id);
    }
    public override string ActionName
    {
        get
        {
            return "receive_unit";
        }
    }
}
public class ReceiveUnitToSquadWarAction : ActionBase
{
    /// <summary>
    /// Same parameters as ReceiveUnitAction; only the action name differs.
    /// </summary>
    public ReceiveUnitToSquadWarAction(int unit_code, int action_id) : base(40101, -1, 1)
    {
        AddParameter("unit_code", unit_code);
        AddParameter("action_id", action_id);
    }
    public override string ActionName
    {
        get
        {
            return "receive_unit_to_squad_war";
        }
    }
}
public class RechargeAction : ActionBase
{
    public RechargeAction(int code, int state, int objId) : base(code, state, objId) { }

    /// <summary>
    /// Unlike RearmCost, this cost comes from the change itself, OldValue minus Value, so LibModel
    /// is not consulted. Example: OldValue 1000 minerals and Value 750 give a cost of 250 minerals.
    /// Null when DryChanges is null or holds no matching change.
    /// </summary>
    public CostValueType RechargeCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user" && change.Object == "resources")
                    {
                        if (change.Name == ResourceType.minerals.ToString() ||
                            change.Name == ResourceType.uranium.ToString() ||
                            change.Name == ResourceType.gold_ore.ToString())
                        {
                            return new CostValueType(change.OldValue - change.Value,
                                                     (ResourceType)Enum.Parse(typeof(ResourceType), change.Name));
                        }
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Returns Value minus OldValue of the first map change named "recharges", whatever its Object,
    /// so a change from 2 to 5 gives 3. Returns 0 when DryChanges is null or has no such change; a
    /// decrease would come out negative.
    /// </summary>
    public int Energy
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "map" && change.Name == "recharges")
                        return change.Value - change.OldValue;
                }
            }

            return 0;
        }
    }
    
    public override string ActionName
    {
      get { return "recharge"; }
    }
}

public class RechargeAllAction : ActionBase
{
    public RechargeAllAction(int code, int state, int objId) : base(code, state, objId) { }

    /// <summary>
    /// Reads "total_cost" from Parameters rather than from DryChanges; 0 when the key is absent,
    /// and the cast needs a boxed int.
    /// </summary>
    public int Cost
    {
        get
        {
            return (int)DictionaryUtils.GetValueOrDefault<string, object>(Parameters, "total_cost", 0);
        }
    }

    public override string ActionName
    {
        get { return "recharge_all"; }
    }
}
public class ReclaimAction : ActionBase
{
    public ReclaimAction(int code, int state, int objId) : base(code, state, objId) { }

    /// <summary>
    /// Takes the first user resources change whose name parses as a CrystalType and prices it as
    /// OldValue minus Value, for example 30 down to 18 giving 12. Changes on names that are not
    /// CrystalType members are skipped because TryParse fails. Null when nothing matches.
    /// </summary>
    public CrystalCost Cost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    CrystalType crystalType;

                    if (change.Class == "user"
                        && change.Object == "resources"
                        && EnumUtils.TryParse(change.Name, out crystalType))
                    {
                        return new CrystalCost(change.OldValue - change.Value, crystalType);
                    }
                }
            }
            return null;
        }
    }
    
    public override string ActionName
    {
      get { return "reclaim"; }
    }
}
public class ReloadAction : ActionBase
{
    public ReloadAction(int code, int state, int objId) : base(code, state, objId) { }

    /// <summary>
    /// Reads "res_needed" from Parameters; 0 when it is absent.
    /// </summary>
    public int ResourceNeeded
    {
        get
        {
            return (int)DictionaryUtils.GetValueOrDefault<string, object>(Parameters, "res_needed", 0);
        }
    }

    public override string ActionName
    {
        get { return "reload"; }
    }
}
public class RemoveFavouriteSquadAction : ActionBase
{
    /// <summary>
    /// Only the squad id is sent, under the fixed account-level triple.
    /// </summary>
    public RemoveFavouriteSquadAction(int squad_id)
        : base(40101, -1, 1)
    {
        AddParameter("squad_id", squad_id);
    }

    public override string ActionName
    {
        get
        {
            return "remove_favourite_squad";
        }
    }
    
}
public class RemoveUnitFromFactoryAction : ActionBase
{
    /// <summary>
    /// State is always -1 here; unitCode and unitsCount become "unit_code" and "units_to_remove".
    /// </summary>
    public RemoveUnitFromFactoryAction(int code, int objId, int unitCode, int unitsCount) : base(code, -1, objId)
    {
        AddParameter("unit_code", unitCode);
        AddParameter("units_to_remove", unitsCount);
    }

    public override string ActionName
    {
        get
        {
            return "remove_unit_from_factory";
        }
    }
}
public class RemoveUnitFromSquadAction : ActionBase
{
    /// <summary>
    /// Same parameters and base arguments as RemoveUnitFromFactoryAction; only the action name
    /// differs.
    /// </summary>
    public RemoveUnitFromSquadAction(int code, int objId, int unitCode, int unitsCount) : base(code, -1, objId)
    {
        AddParameter("unit_code", unitCode);
        AddParameter("units_to_remove", unitsCount);
    }

    public override string ActionName
    {
        get
        {
            return "remove_unit_from_squad";
        }
    }
}
public class RemoveUnitFromSquadSwAction : ActionBase
{
    /// <summary>
    /// Same parameters again, under a third action name.
    /// </summary>
    public RemoveUnitFromSquadSwAction(int code, int objId, int unitCode, int unitsCount) : base(code, -1, objId)
    {
        AddParameter("unit_code", unitCode);
        AddParameter("units_to_remove", unitsCount);
    }

    public override string ActionName
    {
        get
        {
            return "remove_unit_from_squad_sw";
        }
    }
}
public class RepairAction : ActionBase
{
    /// <summary>
    /// newCode is sent as "new_code" alongside the base code, state and object id.
    /// </summary>
    public RepairAction(int code, int state, int objId, int newCode) : base(code, state, objId)
    {
        AddParameter("new_code", newCode);
    }

    /// <summary>
    /// Same pricing as RearmCost: current model amount minus the changed value for the first of
    /// minerals, uranium or gold_ore, otherwise null.
    /// </summary>
    public CostValueType RepairCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user" && change.Object == "resources")
                    {
                        if (change.Name == ResourceType.minerals.ToString() ||
                            change.Name == ResourceType.uranium.ToString() ||
                            change.Name == ResourceType.gold_ore.ToString())
                        {
                            return new CostValueType(ClassSingleton<LibModel>.@get.Get(change.Class, change.Object, change.Name) - change.Value,
                                                     (ResourceType)Enum.Parse(typeof(ResourceType), change.Name));
                        }
                    }
                }
            }
            return null;
        }
    }
    
    public override string ActionName
    {
      get { return "repair"; }
    }
}
public class ReplayAction : ActionBase
{
    /// <summary>
    /// The bool attackedByUs goes out under the key "attack_by_us".
    /// </summary>
    public ReplayAction(int replayId, int replayDay, bool attackedByUs) : base(40101, -1, 1)
    {
        AddParameter("replay_id", replayId);
        AddParameter("replay_day", replayDay);
        AddParameter("attack_by_us", attackedByUs);
    }

    public override string ActionName
    {
        get { return "replay"; }
    }
}
public class RequestNowAction : ActionBase
{
    public RequestNowAction(int code, int state, int objId) : base(code, state, objId) { }

    /// <summary>
    /// Only spice is considered: the model's current spice minus the changed value, so 40 dropping
    /// to 25 gives a cost of 15 spice. Null when DryChanges is null or spice does not change.
    /// </summary>
    public CostValueType RequestCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user"
                        && change.Object == "resources"
                        && change.Name == ResourceType.spice.ToString())
                    {
                        return new CostValueType(
                            ClassSingleton<LibModel>.@get.Get(change.Class, change.Object, change.Name) - change.Value,
                            ResourceType.spice);
                    }
                }
            }
            return null;
        }
    }
    
    public override string ActionName
    {
      get { return "request_now"; }
    }
}
public class ResetFactoryReinforceAction : ActionBase
{
    public ResetFactoryReinforceAction(int code, int state, int objId) : base(code, state, objId) { }

    public override string ActionName
    {
        get { return "reset_factory_reinforce"; }
    }
}
public class ResumeProductionAction : ActionBase
{
    /// <summary>
    /// at is forwarded to the four-argument base constructor instead of being stored as a
    /// parameter.
    /// </summary>
    public ResumeProductionAction(int code, int state, int objId, int at) : base(code, state, objId, at) {}

    public override string ActionName
    {
        get { return "resume_production"; }
    }
}
public class ReturnFromBattleAction : ActionBase
{
    /// <summary>
    /// Opponent uid, bot flag and squad war flag are read from LibModel at construction, so the
    /// action must be built while the model still describes the opponent of the battle being left.
    /// "need_world" is always 1.
    /// </summary>
    public ReturnFromBattleAction(bool pve) : base(40101, -1, 1)
    {
        AddParameter("need_world", 1);
        AddParameter("opponent_uid", ClassSingleton<LibModel>.@get.OpponentUid);
        AddParameter("is_bot", ClassSingleton<LibModel>.@get.OpponentIsBot);
        AddParameter("is_squad_war", ClassSingleton<LibModel>.@get.IsSquadWarOpponent);
        AddParameter("is_pve", pve);
    }

    public override string ActionName
    {
        get { return "return_from_battle"; }
    }
}
public class RotateObjAction : ActionBase
{
    public RotateObjAction(int code, int state, int objId) : base(code, state, objId) { }

    public override string ActionName
    {
        get { return "rotate"; }
    }
}
/// <summary>
/// Battle-saving variant of BattleAction; the name is a public constant so other code can compare
/// against it.
/// </summary>
public class SaveBattleAction : BattleAction
{
	public const string SAVE_BATTLE_ACTION_NAME = "save_battle";

    /// <summary>
    /// Assigns the given dictionary as Parameters instead of adding entries, so its contents become
    /// the whole parameter set.
    /// </summary>
    public SaveBattleAction(Dictionary<string, object> parameters)
    {
        Parameters = parameters;
    }

    /// <summary>
    /// Forwards all battle data to the BattleAction constructor; the named arguments keep the
    /// trailing optional parameters matched to the right values.
    /// </summary>
    public SaveBattleAction(string opponentUid, int opponentWorldId, double opponentWorldCreatedAt, Dictionary<string, int> damageDone, Dictionary<int, int> lostDefenders, Dictionary<int, int> lostUnits, Dictionary<int, int> attackerHeroesDamage, Dictionary<int, int> defenderHeroesDamage, List<SyncData.DeployAction> attackerResources, List<SyncData.DeployAction> attackerBuffs, int attackerShipCode, List<SyncData.DeployAction> attackerHeroes, int collectAt, RevengeT revenge, Dictionary<long, Waypoint> cameraWaypoints, long battleLength, bool opponent_is_bot, List<TowerWithLimitedShots> towersWithLimitedShots, int action_id, bool squadwar, long retreatAt)
        : base(opponentUid, opponentWorldId, opponentWorldCreatedAt, damageDone, lostDefenders, lostUnits, attackerHeroesDamage, defenderHeroesDamage, attackerResources, attackerBuffs, attackerShipCode, attackerHeroes, false, collectAt, revenge, cameraWaypoints, battleLength: battleLength, opponent_is_bot: opponent_is_bot, towersWithLimitedShots: towersWithLimitedShots, action_id: action_id, squadwar: squadwar, retreatAt: retreatAt)
    {
    }

    public override string ActionName
    {
		get { return SAVE_BATTLE_ACTION_NAME; }
    }
}
/// <summary>
/// Replay id and day pair; ScanAction sends them as "revenge" and "replay_day".
/// </summary>
public class RevengeT
{
    public int replay_id;
    public int replay_day;
}

public class ScanAction : ActionBase
{
    /// <summary>
    /// Builds either a normal or a revenge scan. With revenge null it sends pvp and the model's
    /// last opponent ids; otherwise it sends only the replay id and day, and pvp is left out.
    /// "hijack_scan" is added only when hijack_mode is true, never as false, and check_shield is
    /// always set, defaulting to 1.
    /// </summary>
    public ScanAction(int pvp = 0, RevengeT revenge = null, int check_shield = 1, bool hijack_mode = false) :
        base(40101, -1, 1)
    {
        if (revenge == null)
        {
            AddParameter("pvp", pvp);
            AddParameter("last_opponents_ids", ClassSingleton<LibModel>.@get.LastOppenentsIDs);
        }
        else
        {
            AddParameter("revenge", revenge.replay_id);
            AddParameter("replay_day", revenge.replay_day);
        }

        if (hijack_mode)
            AddParameter("hijack_scan", true);

        SetCheckShield(check_shield);

    }
    /// <summary>
    /// Optional flag a caller can add after construction.
    /// </summary>
    public void SetUseOnlineScan(bool use)
    {
        AddParameter("use_online_scan", use);
    }

    /// <summary>
    /// Unlike the other cost properties, this never returns null: the amount is always in minerals,
    /// taken from "scan_cost" or 0 when the key is absent.
    /// </summary>
    public CostValueType ScanCost
    {
        get 
        {
            return new CostValueType((int)DictionaryUtils.GetValueOrDefault<string, object>(Parameters, "scan_cost", 0), ResourceType.minerals); 
        }
    }

    public void SetCheckShield(int check_shield)
    {
        AddParameter("check_shield", check_shield);
    }

    /// <summary>
    /// Adds "force_uid" so the scan names a specific opponent by uid.
    /// </summary>
    public void SetForceOpponentUID(string uid)
    {
        AddParameter("force_uid", uid);
    }

    /// <summary>
    /// Adds "force_name", the name-based counterpart of SetForceOpponentUID.
    /// </summary>
    public void SetForceOpponentNAME(string name)
    {
        AddParameter("force_name", name);
    }

    public override string ActionName
    {
        get
        {
            return "scan";
        }
    }
}
public class SeeQuestAction : ActionBase
{
    public SeeQuestAction(int questId) : base(40101, -1, 1)
    {
        // The quest id is the only parameter.
        AddParameter("quest_id", questId);
    }
    public override string ActionName
    {
        get { return "see_quest"; }
    }
}
public class SellAction : ActionBase
{
    public SellAction(int code, int objState, int objId) : base(code, objState, objId) { }

    /// <summary>
    /// Opposite sign to the cost properties: changed value minus the model's current amount, so a
    /// sale raising gold_ore from 200 to 260 gives 60. Uses the first change among minerals,
    /// uranium or gold_ore and returns null when there is none.
    /// </summary>
    public CostValueType SellCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user" && change.Object == "resources")
                    {
                        if (change.Name == ResourceType.minerals.ToString() ||
                            change.Name == ResourceType.uranium.ToString() ||
                            change.Name == ResourceType.gold_ore.ToString())
                        {
                            return new CostValueType(change.Value - ClassSingleton<LibModel>.@get.Get(change.Class, change.Object, change.Name),
                                                     (ResourceType)Enum.Parse(typeof(ResourceType), change.Name));
                        }
                    }
                }
            }
            return null;
        }
    }

    public override string ActionName
    {
      get { return "sell"; }
    }
}
public class SendMessageToSquadAction : ActionBase
{
    public SendMessageToSquadAction(int code, int state, int objectId) : base(code, state, objectId) {}

    public override string ActionName
    {
      get { return "send_message_to_squad"; }
    }
    
}
public class SendRequestAction : ActionBase
{
	public SendRequestAction(int code, int state, int objId, string message, bool for_squad_war) : base(code, state, objId)
    {
        // The message text and the squad war flag are both sent as parameters.
        AddParameter("message", message);
		AddParameter("for_squad_war", for_squad_war);
    }

    public override string ActionName
    {
      get { return "send_request"; }
    }
}
public class SetBindedFriends : ActionBase
{
    public SetBindedFriends(int friends_cnt)
        : base(40101, -1, 1)
    {
        // friends_cnt is sent as "max_binded_friends".
        AddParameter("max_binded_friends", friends_cnt);
    }

    public override string ActionName
    {
        get { return "set_binded_friends"; }
    }
}
public class SetDailyReplayShared : ActionBase
{
    public SetDailyReplayShared() :
        base(40101, -1, 1)
    {
        // Always sends the flag with value 1; nothing is taken from the caller.
        AddParameter("every_day_replay_shared", 1);
    }
    public override string ActionName
    {
        get
        {
            return "set_daily_replay_shared";
        }
    }
}
public class SetDailyRevengeDone : ActionBase
{
    public SetDailyRevengeDone() :
        base(40101, -1, 1)
    {
        // Always sends the flag with value 1 under the fixed triple.
        AddParameter("every_day_revenge_5_stars_done", 1);
    }

    public override string ActionName
    {
        get
        {
            return "set_daily_revenge_done";
        }
    }
}
public class SetDaysInRowCounterAction : ActionBase
{
    /// <summary>
    /// Sends no parameters of its own beyond what the base constructor sets.
    /// </summary>
    public SetDaysInRowCounterAction()
        : base(40101, -1, 1)
    {
    }

    public override string ActionName
    {
        get { return "set_days_in_row_counter"; }
    }
}
public class SetFBInvites : ActionBase
{
    public SetFBInvites(int invites_cnt)
        : base(40101, -1, 1)
    {
        // invites_cnt is sent as "fb_invites".
        AddParameter("fb_invites", invites_cnt);
    }

    public override string ActionName
    {
        get { return "set_fb_invites"; }
    }
}
public class SetFBLogin : ActionBase
{
    public SetFBLogin(int fb_id)
        : base(40101, -1, 1)
    {
        // fb_id is an int and is sent unchanged.
        AddParameter("fb_id", fb_id);
    }

    public override string ActionName
    {
        get { return "set_fb_login"; }
    }
}
public class SetFBSharedInGame : ActionBase
{
    public SetFBSharedInGame()
        : base(40101, -1, 1)
    {
        // Always sends "fb_shared_ingame" with value 1.
        AddParameter("fb_shared_ingame", 1);
    }

    public override string ActionName
    {
        get { return "set_fb_shared_in_game"; }
    }
}
public class SetGCLogin : ActionBase
{
    public SetGCLogin(int gc_id)
        : base(40101, -1, 1)
    {
        // gc_id is an int and is sent unchanged.
        AddParameter("gc_id", gc_id);
    }

    public override string ActionName
    {
        get { return "set_gc_login"; }
    }
}

public class SetGCSharedInGame : ActionBase
{
    public SetGCSharedInGame()
        : base(40101, -1, 1)
    {
        // Always sends "gc_shared_ingame" with value 1.
        AddParameter("gc_shared_ingame", 1);
    }

    public override string ActionName
    {
        get { return "set_gc_shared_in_game"; }
    }
}
public class SetGPSInvites : ActionBase
{
    public SetGPSInvites(int invites_cnt)
        : base(40101, -1, 1)
    {
        // invites_cnt is sent as "gps_invites".
        AddParameter("gps_invites", invites_cnt);
    }

    public override string ActionName
    {
        get { return "set_gps_invites"; }
    }
}
public class SetGPSLogin : ActionBase
{
    public SetGPSLogin(int gps_id)
        : base(40101, -1, 1)
    {
        // gps_id is an int and is sent unchanged.
        AddParameter("gps_id", gps_id);
    }

    public override string ActionName
    {
        get { return "set_gps_login"; }
    }
}
public class SetHasNameAction : ActionBase
{
    /// <summary>
    /// No parameters of its own; only the action name carries meaning.
    /// </summary>
    public SetHasNameAction() :
        base(40101, -1, 1)
    {
    }

    public override string ActionName
    {
        get
        {
            return "set_has_name";
        }
    }
}
public class SetLimitSeenForCCAction : ActionBase
{
    public SetLimitSeenForCCAction(string category)
        : base(40101, -1, 1)
    {
        // category is passed through as given, including null.
        AddParameter("category", category);
    }

    public override string ActionName
    {
        get { return "set_limit_seen_for_cc"; }
    }
}
public class SetReferrerAction : ActionBase
{
    public SetReferrerAction(string uid) :
        base(40101, -1, 1)
    {
        // uid is sent under the key "inviter_uid".
        AddParameter("inviter_uid", uid);
    }

    public override string ActionName
    {
        get 
        {
            return "set_referrer"; 
        }
    }
}
public class SetSquadLevelAction : ActionBase
{
    public SetSquadLevelAction(int level)
        : base(40101, -1, 1)
    {
        // The requested level is always sent; the matching config code is added below when one is
        // found.
        AddParameter("squad_level", level);

        // Looks for the config entry whose "level" equals the requested level and sends its "code"
        // as squad_level_code. Entries that are not dictionaries are skipped, and if the config is
        // null or nothing matches, only squad_level is sent.
        Dictionary<string, object> squadLevelConfNode = LibProcessor.GetConfigSquadLevels();
        if (squadLevelConfNode != null)
        {
            foreach (var node in squadLevelConfNode)
            {
                Dictionary<string, object> singleConfNode = node.Value as Dictionary<string, object>;
                if (singleConfNode != null)
                {
                    int currentLevel = (int)DictionaryUtils.GetValueOrDefault<string, object>(singleConfNode, "level", 0);
                    if (currentLevel == level)
                    {
                        AddParameter("squad_level_code", (int)DictionaryUtils.GetValueOrDefault<string, object>(singleConfNode, "code", 0));
                        // The first matching entry wins if several share the same level.
                        break;
                    }
                }
            }
        }
    }

    public override string ActionName
    {
        get { return "set_squad_level"; }
    }

    /// <summary>
    /// Builds the action and runs it through ExecuteImmediatelyIfChanges in one call.
    /// </summary>
    public static void ExecuteAction(int level)
    {
        SetSquadLevelAction squadLevelAction = new SetSquadLevelAction(level);
        squadLevelAction.ExecuteImmediatelyIfChanges();
    }
}
public class ShowDialogsAction : ActionBase
{
    public override string ActionName
    {
        get { return "execute_show_dialogs"; }
    }

    public ShowDialogsAction(string scenario_name, int id) : base(40101, -1, 1)
    {
        // Scenario name and id are both sent as parameters.
        AddParameter("scenario_name", scenario_name);
        AddParameter("id", id);
    }
}
public class SkipTutorialAction : ActionBase
{
    public SkipTutorialAction() : base(40101, -1, 1)
    {
        // "need_world" is always 1.
        AddParameter("need_world", 1);
    }
    public override string ActionName
    {
        get { return "skip_tutorial"; }
    }
}
public class SocialTokens : ActionBase
{
    /// <summary>
    /// Null tokens become empty strings, so all six token keys are always present; "make_changes"
    /// is always 1.
    /// </summary>
    public SocialTokens(string ios_token, string android_token, string fb_token, string amazon_token, string wp8_token, string steam_token) : base(40101, -1, 1)
    {
        AddParameter("ios_token", ios_token ?? string.Empty);
        AddParameter("android_token", android_token ?? string.Empty);
        AddParameter("fb_token", fb_token ?? string.Empty);
        AddParameter("amazon_token", amazon_token ?? string.Empty);
        AddParameter("wp8_token", wp8_token ?? string.Empty);
        AddParameter("steam_token", steam_token ?? string.Empty);
        AddParameter("make_changes", 1);
    }
    public override string ActionName
    {
        get { return "social_tokens"; }
    }
}
public class SquadAcceptInviteAction : ActionBase
{
    public SquadAcceptInviteAction(int code, int state, int objId, List<string> uids)
        : base(code, state, objId)
    {
        // The uid list is handed to AddParameter as it is.
        AddParameter("uids", uids);
    }

    public override string ActionName
    {
        get
        {
            return "squad_accept_invite";
        }
    }
}
public class SquadChangeSettingsAction : ActionBase
{
    public SquadChangeSettingsAction(int code, int state, int objId, string description, int min_fame, SquadType type, SyncData.Badge badge)
        : base(code, state, objId)
    {
        // type is sent as its int value, while badge is passed as the SyncData.Badge object.
        AddParameter("description", description);
        AddParameter("min_fame", min_fame);
        AddParameter("type", (int)type);
        AddParameter("badge", badge);
    }

    public override string ActionName
    {
        get
        {
            return "squad_change_settings";
        }
    }
}
public class SquadCreateAction : ActionBase
{
    /// <summary>
    /// Same fields as SquadChangeSettingsAction plus name, but badge comes before type in this
    /// signature, so callers must follow each constructor's order.
    /// </summary>
    public SquadCreateAction(int code, int state, int objId, string name, string description, int min_fame, SyncData.Badge badge, SquadType type)
        : base(code, state, objId)
    {
        AddParameter("name", name);
        AddParameter("description", description);
        AddParameter("min_fame", min_fame);
        AddParameter("badge", badge);
        AddParameter("type", (int)type);
    }

    public override string ActionName
    {
        get
        {
            return "squad_create";
        }
    }

    /// <summary>
    /// Same rule as RearmCost: current model amount minus the changed value for the first of
    /// minerals, uranium or gold_ore, otherwise null.
    /// </summary>
    public CostValueType CreateCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user" && change.Object == "resources")
                    {
                        if (change.Name == ResourceType.minerals.ToString() ||
                            change.Name == ResourceType.uranium.ToString() ||
                            change.Name == ResourceType.gold_ore.ToString())
                        {
                            return new CostValueType(ClassSingleton<LibModel>.@get.Get(change.Class, change.Object, change.Name) - change.Value,
                                                     (ResourceType)Enum.Parse(typeof(ResourceType), change.Name));
                        }
                    }
                }
            }
            return null;
        }
    }

}
public class SquadsFindToJoinAction : ActionBase
{
    public SquadsFindToJoinAction(int code, int state, int objId)
        : base(code, state, objId) { }

    public override string ActionName
    {
        get
        {
            return "squad_find_to_join";
        }
    }
}
public class SquadInviteFriend : ActionBase
{
    public SquadInviteFriend(int code, int state, int objId, string friend_name)
        : base(code, state, objId)
    {
        // The friend is identified by name, not by uid.
        AddParameter("friend_name", friend_name);
    }

    public override string ActionName
    {
        get
        {
            return "squad_invite_friend";
        }
    }
}
public class SquadsJoinOpenAction : ActionBase
{
    public SquadsJoinOpenAction(int code, int state, int objId, int squadId)
        : base(code, state, objId)
    {
        // squadId is sent as "squad_id".
        AddParameter("squad_id", squadId);
    }

    public override string ActionName
    {
        get
        {
            return "squad_join_open";
        }
    }
}
public class SquadKickAction : ActionBase
{
    public SquadKickAction(int code, int state, int objId, string uid)
        : base(code, state, objId)
    {
        // The member to kick is sent as "uid".
        AddParameter("uid", uid);
    }

    public override string ActionName
    {
        get
        {
            return "squad_kick";
        }
    }
}
public class SquadLeaveAction : ActionBase
{
    public SquadLeaveAction(int code, int state, int objId)
        : base(code, state, objId) { }

    public override string ActionName
    {
        get
        {
            return "squad_leave";
        }
    }
}
public class SquadMakeCommanderAction : ActionBase
{
    public SquadMakeCommanderAction(int code, int state, int objId, string uid) : base(code, state, objId)
    {
        // The member is identified by "uid"; SquadMakeRecruitAction and SquadMakeSergeantAction
        // use the same parameter.
        AddParameter("uid", uid);
    }

    public override string ActionName
    {
        get 
        {
            return "squad_make_commander";
        }
    }
}
public class SquadMakeRecruitAction : ActionBase
{
    public SquadMakeRecruitAction(int code, int state, int objId, string uid) : base(code, state, objId)
    {
        AddParameter("uid", uid);
    }

    public override string ActionName
    {
        get
        {
            return "squad_make_recruit";
        }
    }
}
public class SquadMakeSergeantAction : ActionBase
{
    public SquadMakeSergeantAction(int code, int state, int objId, string uid) : base(code, state, objId)
    {
        AddParameter("uid", uid);
    }

    public override string ActionName
    {
        get
        {
            return "squad_make_sergeant";
        }
    }
}
public class SquadRejectInviteAction : ActionBase
{
    public SquadRejectInviteAction(int code, int state, int objId, List<string> uids)
        : base(code, state, objId)
    {
        // Same uid list parameter as SquadAcceptInviteAction, under a different name.
        AddParameter("uids", uids);
    }

    public override string ActionName
    {
        get
        {
            return "squad_reject_invite";
        }
    }
}
public class SquadsSendRequestAction : ActionBase
{
    public SquadsSendRequestAction(int code, int state, int objId, int squadId)
        : base(code, state, objId)
    {
        AddParameter("squad_id", squadId);
    }

    public override string ActionName
    {
        get
        {
            return "squad_send_request";
        }
    }
}
public class SquadStartWarAction : ActionBase
{
    public SquadStartWarAction(int code, int state, int objId, int squadId)
        : base(code, state, objId)
    {
        // The target squad id is sent as "squad_id".
        AddParameter("squad_id", squadId);
    }

    public override string ActionName
    {
        get
        {
            return "squad_start_war";
        }
    }
}
public class SquadStopWarAheadOfScheduleAction : ActionBase
{
    public SquadStopWarAheadOfScheduleAction(int code, int state, int objId, int squadId)
        : base(code, state, objId)
    {
        AddParameter("squad_id", squadId);
    }

    public override string ActionName
    {
        get
        {
            return "squad_stop_war_ahead_of_schedule";
        }
    }
}
public class SquadWarAttackAction : ActionBase
{
    public SquadWarAttackAction(string opponent_uid) :
        base(40101,-1,1)
    {
        // The opponent uid goes out under "squadwar_opponent".
        AddParameter("squadwar_opponent", opponent_uid);
    }

    public override string ActionName
    {
        get { return "squadwar_attack"; }
    }
}
public class SquadWarParticipateAction : ActionBase
{
    public SquadWarParticipateAction(bool preferToParticipateInWar)
        : base(40101, -1, 1)
    {
        // The bool is sent under "participate".
        AddParameter("participate", preferToParticipateInWar);
    }

    public override string ActionName
    {
        get
        {
            return "squad_war_participate";
        }
    }
}
public class SquadsGetInfoAction : ActionBase
{
    public SquadsGetInfoAction(int code, int state, int objId, int squadId)
        : base(code, state, objId)
    {
        AddParameter("squad_id", squadId);
    }

    public override string ActionName
    {
        get
        {
            return "squad_get_info";
        }
    }
}
public class SquadsSearchAction : ActionBase
{
    public SquadsSearchAction(int code, int state, int objId, string name_search)
        : base(code, state, objId)
    {
        // The search text is sent as given under "name_search".
        AddParameter("name_search", name_search);
    }

    public override string ActionName
    {
        get
        {
            return "squad_search";
        }
    }
}
public class StartQuestAction : ActionBase
{
    /// <summary>
    /// at goes to the four-argument base constructor; the quest id is sent as "quest_id".
    /// </summary>
    public StartQuestAction(int questId, int at) : base(40101, -1, 1, at)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName
    {
        get { return "start_quest"; }
    }

    /// <summary>
    /// Outside DryMode, the quest is removed from the processor queue before the base call, so the
    /// removal happens even when the base call then returns a non-empty result. The post-call
    /// bookkeeping runs only when that result is null or empty.
    /// </summary>
    public override Dictionary<string, object> ExecuteImmediate()
    {
        if (!ClassSingleton<LibModel>.@get.DryMode)
        {
            // The constructor always stores an int under "quest_id", so this indexer and cast
            // match what was added.
            var questCode = (int)Parameters["quest_id"];
            ClassSingleton<LibProcessor>.@get.DequeueQuest(questCode);
        }
            

        var result = base.ExecuteImmediate();

        if (!ClassSingleton<LibModel>.@get.DryMode)
        {
            var questCode = (int)Parameters["quest_id"];
            if (result == null || result.Count == 0)
            {
                var questNode = LibProcessor.GetConfigQuestByCode(questCode);
                // show_once defaults to false, and the cast needs a boxed bool. For quest 12 the
                // deleted key is "rec_12".
                if (questNode != null && (bool)DictionaryUtils.GetValueOrDefault<string, object>(questNode, "show_once", false))
                {
                    PlayerPrefsManager.DeleteKey(string.Format("rec_{0}", questCode.ToString()));
                }
                    

                // Passes this action's At and SendAndCommit along with the quest code.
                ClassSingleton<LibProcessor>.@get.OnQuestStarted(questCode, At, SendAndCommit);
            }
        }

        return result;
    }
}
public class StatueBoostAction : ActionBase
{
    public StatueBoostAction(int code, int state, int objId) : base(code, state, objId) { }

    /// <summary>
    /// Same rule as ReclaimAction.Cost: the first crystal-named user resource change, OldValue
    /// minus Value, otherwise null.
    /// </summary>
    public CrystalCost BoostCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    CrystalType crystalType;

                    if (change.Class == "user"
                        && change.Object == "resources"
                        && EnumUtils.TryParse(change.Name, out crystalType))
                    {
                        return new CrystalCost(change.OldValue - change.Value, crystalType);
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Finds the map change on this statue's object id named "at" and returns Value minus At.
    /// Example: At 1000 and a new "at" of 4600 give 3600. A zero or negative difference breaks out
    /// of the loop and yields 0, as does a null DryChanges or no match.
    /// </summary>
    public int BoostPeriod
    {
        get
        {
            if (DryChanges != null)
            {
                // The object id is compared as a string, and an empty string is used when
                // "object_id" is absent.
                var statueId = DictionaryUtils.GetValueOrDefault<string, object>(Parameters, "object_id", string.Empty).ToString();
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "map" && change.Object == statueId && change.Name == "at")
                    {
                        var result = change.Value - At;
                        if (result > 0)
                            return result;
                        else
                            break;
                    }
                }
            }

            return 0;
        }
    }
    
    public override string ActionName
    {
      get { return "statue_boost"; }
    }
}
public class StatueReclaimAction : ActionBase
{
    public StatueReclaimAction(int code, int state, int objId) : base(code, state, objId) { }

    /// <summary>
    /// Same crystal cost rule as ReclaimAction.Cost and StatueBoostAction.BoostCost.
    /// </summary>
    public CrystalCost Cost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    CrystalType crystalType;

                    if (change.Class == "user"
                        && change.Object == "resources"
                        && EnumUtils.TryParse(change.Name, out crystalType))
                    {
                        return new CrystalCost(change.OldValue - change.Value, crystalType);
                    }
                }
            }
            return null;
        }
    }

    public override string ActionName
    {
        get { return "statue_reclaim"; }
    }
}
public class SteamRemovePushesAction : ActionBase
{
    /// <summary>
    /// Sends no parameters of its own beyond the fixed triple.
    /// </summary>
    public SteamRemovePushesAction() : base(40101, -1, 1)
    {
    }
    public override string ActionName
    {
        get { return "steam_remove_pushes"; }
    }
}
public class StopProductionAction : ActionBase
{
    /// <summary>
    /// at is forwarded to the base constructor, as in ResumeProductionAction.
    /// </summary>
    public StopProductionAction(int code, int state, int objId, int at) : base(code, state, objId, at) {}

    public override string ActionName
    {
        get { return "stop_production"; }
    }
}
public class SwitchAction : ActionBase
{
    public SwitchAction(int code, int state, int objId) : base(code, state, objId) { }

    public override string ActionName
    {
        get { return "switch"; }
    }
}
public class UpdateHarvestTimeAction : ActionBase
{
    public UpdateHarvestTimeAction(int code, int state, int objId) : base(code, state, objId) { }

    public override string ActionName
    {
        get { return "update_harvest_time"; }
    }
}
