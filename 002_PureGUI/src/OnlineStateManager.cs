/*
 * Keeps the latest server "online" state for each uid as nested section/key dictionaries, along
 * with its version and a layer of local patches. Each patch is stored as a delta under a random
 * token, so a group of related edits can be rolled back together. Every read adds the summed
 * deltas to the server value. The donation helpers reserve limits and units through these patches
 * and undo them by token when a limit check fails. Each change marks its uid dirty, and
 * NotifyIfDirty later fires OnlineChanged for every changed uid, then NotifyOnlineChecked once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OnlineStateManager
{
    /// <summary>
    /// Section names inside the online dictionary. OnlineAndVersion picks the plain or war variant
    /// from its squadWar flag.
    /// </summary>
    public const string SQUAD_LIMITS_SECTION = "dnts";
    public const string SQUAD_UNITS_SECTION = "dntu";
    public const string SQUAD_DONORS_SECTION = "dntus";
    public const string SQUADWAR_LIMITS_SECTION = "dntws";
    public const string SQUADWAR_UNITS_SECTION = "dntwu";
    
    public const string DONATED_UNITS = "my_donated_units";
    public const string SCAN_COST_SECTION = "sc";
    public const string SCAN_DEBT_FIELD = "sd";

    /// <summary>
    /// Created on first access through Instance.
    /// </summary>
    private static OnlineStateManager _instance;
    /// <summary>
    /// Set by SetDirty and cleared by NotifyIfDirty, together with _uidsChanged.
    /// </summary>
    private bool _dirty = false;
    public CallbackS OnlineChanged;
    public Action NotifyOnlineChecked;
    /// <summary>
    /// One entry per uid. Entries are created by UpdateOnlineState and are not removed by any code
    /// here.
    /// </summary>
    private Dictionary<string, OnlineAndVersion> _onlines = new Dictionary<string, OnlineAndVersion>();
    private List<string> _uidsChanged = new List<string>();
    
    private OnlineStateManager() {}

    /// <summary>
    /// Sums the patched unit counts whose unit config has class_id equal to unitClassId. Codes
    /// without a config are skipped. An unknown uid returns defaultValue, but a known uid with no
    /// matching units returns 0.
    /// </summary>
    internal int GetUnitsOfTypeCount(string uid, bool squadWar, int unitClassId, int defaultValue)
    {
        var online = _onlines.GetValueOrDefault(uid);
        if (online == null) return defaultValue;
        var units = online.GetUnits(squadWar);
        int count = 0;
        foreach (var unit in units)
        {
            var unitConfig = LibProcessor.GetConfigAllUnitsByCode(unit.Key);
            if (unitConfig == null) continue;
            int classId = (int)unitConfig.GetValueOrDefault("class_id", 0);
            if (classId != unitClassId) continue;
            count += unit.Value;
        }
        return count;
    }

    /// <summary>
    /// Falls back to ConfigConstants.one_user_donate_limit when LibModel is not yet created, when
    /// the squad level has no config, or when the config lacks "units_send_user_limit".
    /// </summary>
    internal static int GetOneUserDonateLimit()
    {
        if (!ClassSingleton<LibModel>.isInstantinated) return ConfigConstants.one_user_donate_limit;
        int lvl_code = ClassSingleton<LibModel>.get.GetSquadLevelCodeInModel();
        var sq_lvl_config = LibProcessor.GetConfigSquadLevelByCode(lvl_code);
        if (sq_lvl_config == null) return ConfigConstants.one_user_donate_limit;
        return (int)sq_lvl_config.GetValueOrDefault("units_send_user_limit", ConfigConstants.one_user_donate_limit);
    }

    public static OnlineStateManager Instance
    {
        get
        {
            if (_instance == null) _instance = new OnlineStateManager();
            return _instance;
        }
    }

    public OnlineAndVersion GetOnline(string uid)
    {
        return _onlines.GetValueOrDefault(uid);
    }

    /// <summary>
    /// Replaces the stored state only when the incoming version is higher, force is set, or no
    /// state is held yet. For example, with version 5 stored, an update with 5 is ignored and an
    /// update with 6 is taken. A null state is logged and no entry is created.
    /// </summary>
    public void UpdateOnlineState(string onlineUid, Dictionary<string, object> onlineState, int onlineVersion, bool force = false)
    {
        if (onlineState == null) 
        {
            zalleZo.Warn(this, String.Format("Online data is null! Uid is {0}", onlineUid));
            return;
        }
        var onlineAndVersion = _onlines.GetValueOrDefault(onlineUid);
        if (onlineAndVersion == null) 
        {
            onlineAndVersion = new OnlineAndVersion();
            _onlines[onlineUid] = onlineAndVersion;
        }
        if ((onlineAndVersion.online_version < onlineVersion) || (force) || onlineAndVersion.online == null) {
            // Drops the patches first if SetResetPatches flagged this entry, so that old deltas
            // are not applied to the new server values.
            onlineAndVersion.ResetPatchesIfNeeded();
            onlineAndVersion.online = onlineState;
            onlineAndVersion.online_version = onlineVersion;
            onlineAndVersion.uid = onlineUid;
            SetDirty(onlineUid);
        }
    }

    /// <summary>
    /// Derives a second, distinct token from the first. ReserveDonateUnit uses it to keep its unit
    /// patches apart from its limit patches, so each group can be reset separately.
    /// </summary>
    internal string ToSecondary(string token)
    {
        return token + '&';
    }

    public int ReadOnlineState(string uid, string p1, string p2, int defaultValue = 0)
    {
        var onlineAndVersion = _onlines.GetValueOrDefault(uid);
        // An unknown uid yields defaultValue with no patch added.
        if (onlineAndVersion == null) return defaultValue;
        return onlineAndVersion.ReadOnlineState(p1, p2, defaultValue);
    }

    //patch the currently held online data and remember the patch
    public string PatchOnlineState(string uid, string p1, string p2, int patchValue, string token)
    {
        var onlineAndVersion = _onlines.GetValueOrDefault(uid);
        // For an unknown uid nothing is patched and the token passed in comes back unchanged,
        // which may be null.
        if (onlineAndVersion == null) return token;
        return onlineAndVersion.PatchOnlineState(p1, p2, patchValue, token);
    }

    //forget a patch from the history, updating the full patch
    public void ResetPatch(string uid, string token)
    {
        var onlineAndVersion = _onlines.GetValueOrDefault(uid);
        if (onlineAndVersion == null) return;
        onlineAndVersion.ResetPatch(token);
    }

    /// <summary>
    /// Drops every patch and pending reset flag, and marks every uid dirty so listeners re-read the
    /// plain server values.
    /// </summary>
    public void ClearPatch()
    {
        foreach (KeyValuePair<string, OnlineAndVersion> o in _onlines)
        {
            o.Value.ClearPatch();
            SetDirty(o.Value.uid);
        }
    }

    public bool Dirty { get { return _dirty; } }

    internal void SetDirty(string uid)
    {
        _dirty = true;
        // Each uid is queued once, in the order it first changed.
        if (!_uidsChanged.Contains(uid)) _uidsChanged.Add(uid);
    }

    internal void NotifyIfDirty()
    {
        // With nothing dirty, no callback fires, not even NotifyOnlineChecked.
        if (!_dirty) return;
        for (int i = 0; i < _uidsChanged.Count; i++)
        {
            if (OnlineChanged != null) OnlineChanged(_uidsChanged[i]);
        }
        _uidsChanged.Clear();
        _dirty = false;
        if (NotifyOnlineChecked != null) NotifyOnlineChecked();
    }

    /// <summary>
    /// Adds the patched value of one key across every uid, with each missing value counted as 0.
    /// </summary>
    internal int ReadOnlineStateAllUids(string p1, string p2)
    {
        var res = 0;
        foreach (var o in _onlines)
        {
            res += o.Value.ReadOnlineState(p1, p2, 0);
        }
        return res;
    }

    /// <summary>
    /// Defers clearing: each entry drops its patches the next time UpdateOnlineState accepts new
    /// state for it.
    /// </summary>
    internal void SetResetPatches()
    {
        foreach (var o in _onlines)
        {
            if (o.Value == null) continue;
            o.Value.SetResetPatches();
        }
    }

    /// <summary>
    /// Reserves room for one donated unit on the recipient. Limit patches go under one token, and
    /// unit, donated and donor patches go under ToSecondary of it. It returns the limit token, or
    /// null if the recipient is unknown or a check fails; in the failure case the patches made so
    /// far are reset. A caller holding the returned token can reach the second group through
    /// ToSecondary.
    /// </summary>
    internal string ReserveDonateUnit(
        string donor_name,
        string recipient_uid, 
        int unit_code, 
        int unit_limit, 
        string limits_section, 
        string units_section, 
        string donors_section) 
    {
        var online = Instance.GetOnline(recipient_uid);
        if (online != null) 
        {
            var forceReserveFail = false;
            ///// remove the unit from the limits
            string token = null;
            // Reservations expire 60 seconds of server time after the latest one.
            int patchDuration = 60;
            int nowTines = MonoSingleton<SyncQueue>.get.serverTimeSec + patchDuration;
            int ll_old = online.ReadOnlineState(limits_section, "ll", 0);

            // reset patch?
            if (online.ReadOnlineState(limits_section, "pt", 0) < MonoSingleton<SyncQueue>.get.serverTimeSec)
            {
                ll_old += online.ReadOnlineState(limits_section, "pl", 0);
                token = online.PatchOnlineState(limits_section, "ll", ll_old, token);
                token = online.PatchOnlineState(limits_section, "pl", 0, token);
            }
            token = online.PatchOnlineState(limits_section, "pt", nowTines, token);

            int pl_old = online.ReadOnlineState(limits_section, "pl", 0);
            token = online.PatchOnlineState(limits_section, "pl", pl_old + unit_limit, token);
            token = online.PatchOnlineState(limits_section, "ll", ll_old - unit_limit, token);

            // Reads back the patched "ll", so a reservation that would take it below zero is
            // refused and its limit patches are undone.
            forceReserveFail = online.ReadOnlineState(limits_section, "ll", 0) < 0;
            if (forceReserveFail) 
            {
                online.ResetPatch(token);
                return null;
            }

            ///// add the unit to the requisitions

            if (ClassSingleton<LibModel>.isInstantinated)
            {
                //figure out how many levels can the unit be advanced by
                var src_unit = LibProcessor.GetConfigAllUnitsByCode(unit_code);
                // Follows the UpgradeTo chain up to "sent_units_lvl_increase" steps, stopping at a
                // 0 link or a missing config. For example, an increase of 2 with A upgrading to B
                // and B to C reserves C's code.
                int squad_level_source = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "squad", "lvl_code");
                var squad_lvl_cfg = LibProcessor.GetConfigSquadLevelByCode(squad_level_source);
                if (squad_lvl_cfg != null && src_unit != null)
                {
                    int maxAdvancedLevelCount = (int)squad_lvl_cfg.GetValueOrDefault("sent_units_lvl_increase", 0);
                    for (int i = 0; i < maxAdvancedLevelCount; i++ )
                    {
                        int upgradeTo = (int)src_unit.GetValueOrDefault("UpgradeTo", 0);
                        if (upgradeTo == 0) break;
                        var nextUnit = LibProcessor.GetConfigAllUnitsByCode(upgradeTo);
                        if (nextUnit == null) break;
                        src_unit = nextUnit;
                    }
                    // If the final config has no "code", the original unit_code is kept.
                    unit_code = (int)src_unit.GetValueOrDefault("code", unit_code);
                }
            }

            var prev_units_count = online.ReadOnlineState(units_section, unit_code.ToString(), 0);
            // Sharing one secondary token lets the units, my_donated_units and donors patches be
            // reset as a group.
            string token_req = Instance.ToSecondary(token);
            token_req = online.PatchOnlineState(units_section, unit_code.ToString(), prev_units_count + 1, token_req);

            // reserve from my_donated_units
            var user_donated_unit_count = online.ReadOnlineState(DONATED_UNITS, unit_code.ToString(), 0);
            token_req = online.PatchOnlineState(DONATED_UNITS, unit_code.ToString(), user_donated_unit_count + 1, token_req);

            if (!String.IsNullOrEmpty(donors_section)) 
            {
                var prev_user_donates = online.ReadOnlineState(donors_section, donor_name, 0);
                token_req = online.PatchOnlineState(donors_section, donor_name, prev_user_donates + 1, token_req);

                // ..and forced fail if more than 'user donate' limit
                forceReserveFail = forceReserveFail || online.ReadOnlineState(donors_section, donor_name, 0) > GetOneUserDonateLimit();
                if (forceReserveFail) 
                {
                    // Both token groups are reset so neither the limit nor the unit counts stay
                    // reserved.
                    online.ResetPatch(token);
                    online.ResetPatch(token_req);
                    return null;
                }
            }
            return token;
        }
        return null;
    }

    /// <summary>
    /// Lowers the recipient's my_donated_units count for the donated unit code by one, clamped at
    /// 0: 3 becomes 2, and 0 stays 0. The patch joins the command's existing "online_token", or a
    /// new token if that is empty, and the token is written back into cmd. It returns null in every
    /// case reached here.
    /// </summary>
    internal Dictionary<string, object> DonateToRecipientHelper(
        Dictionary<string, object> params_, 
        Dictionary<string, object> cmd,
        string limits_section, 
        string units_section, 
        string donors_section)
    {
        var online = Instance.GetOnline(cmd.GetValueOrDefault("recipient_uid", string.Empty).ToString());
        if (online != null) 
        {
            var forceReserveFail = false;
            var token_req = cmd.GetValueOrDefault("online_token", string.Empty).ToString();
            ///// remove 1 unit from my_donated_units
            var unit_to_donate_id = int.Parse(params_.GetValueOrDefault("unit_code_to_donate", 0).ToString()).ToString();
            var id = online.ReadOnlineState(DONATED_UNITS, unit_to_donate_id, 0);
            token_req = online.PatchOnlineState(DONATED_UNITS, unit_to_donate_id, Mathf.Clamp(id - 1, 0, id), token_req);
            cmd["online_token"] = token_req;
            if (forceReserveFail) 
            {
                online.ResetPatch(token_req);
                return new Dictionary<string, object>() { { "code", "Donate error" } };
            }
        }
        return null;
    }

    /// <summary>
    /// Removes units from a squad section of uid, or of the current user when uid is empty. If
    /// limits_section is given, "ll" is raised by limit_to_remove under the same token. A count
    /// going below zero resets that token and returns an error dictionary; otherwise it returns
    /// null.
    /// </summary>
    internal Dictionary<string, object> RemoveUnitsFromSquadHelper(
        Dictionary<string, object> params_, 
        Dictionary<string, object> cmd,
        string limits_section, 
        string units_section,
        string uid = null)
    {
        var online = Instance.GetOnline(String.IsNullOrEmpty(uid) ? MonoSingleton<UserInfo>.get.uniqueIdentifier : uid);
        if (online != null) 
        {
            var forceReserveFail = false;
            string token = null;

            var unit_to_remove_id = int.Parse(params_.GetValueOrDefault("unit_code_to_remove", 0).ToString()).ToString();
            var count_to_remove = int.Parse(params_.GetValueOrDefault("unit_count_to_remove", 0).ToString());
            var id = online.ReadOnlineState(units_section, unit_to_remove_id, 0);
            // Example: 2 held and 3 removed patches the count to -1. That fails the check below,
            // and the whole token is reset.
            token = online.PatchOnlineState(units_section, unit_to_remove_id, id - count_to_remove, token);
            forceReserveFail = online.ReadOnlineState(units_section, unit_to_remove_id, 0) < 0;
            
            if (!String.IsNullOrEmpty(limits_section)) 
            {
                ///// add housisngs to limits
                var remove_limit = int.Parse(params_.GetValueOrDefault("limit_to_remove", 0).ToString());
                var ll = online.ReadOnlineState(limits_section, "ll", 0);
                token = online.PatchOnlineState(limits_section, "ll", ll + remove_limit, token);
            }
            
            // The token is stored in cmd before the failure check, so on failure cmd still carries
            // the token that was just reset.
            cmd["online_token"] = token;
            if (forceReserveFail) 
            {
                online.ResetPatch(token);
                return new Dictionary<string, object>() { { "code", "Remove unit error" } };
            }
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the current user's donation window under one new token. It zeroes every donor
    /// count, sets "l" to the squad limit, clears "pl", and pushes "pt" 60 seconds ahead. It then
    /// sets "ll" to the limit minus the housing of the squad units already held. The token is
    /// stored in cmd, and the method returns null.
    /// </summary>
    internal Dictionary<string, object> UpdateDonateRequest(
        Dictionary<string, object> params_, 
        Dictionary<string, object> cmd,
        string limits_section,
        string donors_section)
    {
        var online = Instance.GetOnline(MonoSingleton<UserInfo>.get.uniqueIdentifier);
        if (online != null)
        {
            // Donor keys are copied into a list before patching; a missing section means no donors
            // are reset.
            var section = online.online.GetValueOrDefault(donors_section) as Dictionary<string, object>;
            var keys = new List<string>();
            if (section != null) foreach(string k in section.Keys) keys.Add(k);
            string token_req = null;

            for (int i = 0; i < keys.Count; i++)
            {
                token_req = online.PatchOnlineState(donors_section, keys[i], 0, token_req);
            }

            var limit = SquadBuilderMapObject.SquadDonateLimit();
            int patchDuration = 60;
            token_req = online.PatchOnlineState (limits_section, "l", limit, token_req);
            token_req = online.PatchOnlineState (limits_section, "pl", 0, token_req);
            token_req = online.PatchOnlineState (limits_section, "pt", MonoSingleton<SyncQueue>.get.serverTimeSec + patchDuration, token_req);
			
			// Reads the non-war units section no matter which limits_section was passed. Example:
			// limit 20, two units of housing 5 and one of housing 3 leave ll at 7. Unit keys must
			// parse as integers.
			var localDonationsCount = online.GetUnits(false);
			if (localDonationsCount != null)
			{
				foreach (var donation in localDonationsCount)
				{
					var u = LibProcessor.GetConfigAllUnitsByCode(int.Parse(donation.Key));
					if (u != null)
						limit -= donation.Value * (int)u.GetValueOrDefault("HousingSpace", 0);
				}
			}
			
			
			token_req = online.PatchOnlineState(limits_section, "ll", limit, token_req);
			
            cmd["online_token"] = token_req; 
        }
        return null;
    }

    /// <summary>
    /// One uid's server state, plus patch_history, which maps token to section to key to delta.
    /// full_patch is the sum of those deltas over all tokens and is rebuilt after every change.
    /// </summary>
    public class OnlineAndVersion
    {
        const int TOKEN_LENGTH = 8;
        public Dictionary<string, object> online;
        public int online_version = 0;
        public string uid;
        public Dictionary<string, Dictionary<string, Dictionary<string, int>>> patch_history =
            new Dictionary<string, Dictionary<string, Dictionary<string, int>>>();
        public Dictionary<string, Dictionary<string, int>> full_patch = new Dictionary<string, Dictionary<string, int>>();
        private bool _resetPatchesOnNextOnlineUpdate = false;

        public OnlineAndVersion() {}

        /// <summary>
        /// Server value plus summed patch. A missing section gives defaultValue plus patch. A
        /// present but unparsable value becomes 0, because TryParse writes 0 into result on
        /// failure. Example: server "7" and patch +2 read as 9.
        /// </summary>
        public int ReadOnlineState(string p1, string p2, int defaultValue = 0)
        {
            if (online == null) return defaultValue;
            var result = defaultValue;
            var s1 = online.GetValueOrDefault(p1) as Dictionary<string, object>;
            if (s1 != null) 
            {
                var obj = s1.GetValueOrDefault(p2, defaultValue);
                if (obj != null) Int32.TryParse(obj.ToString(), out result);
            }
            var s2 = full_patch.GetValueOrDefault(p1);
            if (s2 != null) result += s2.GetValueOrDefault(p2, 0);
            return result;
        }

        /// <summary>
        /// Eight characters picked from a 62-character alphabet, using a fresh System.Random each
        /// call.
        /// </summary>
        private string GenerateToken()
        {
            string src = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var stringChars = new char[TOKEN_LENGTH];
            var random = new System.Random();

            for (int i = 0; i < stringChars.Length; i++)
            {
                stringChars[i] = src[random.Next(src.Length)];
            }

            var finalString = new String(stringChars);
            return finalString;
        }

        /// <summary>
        /// Stores a delta chosen so the read equals patchValue. Example: server 10, patching to 7
        /// stores -3; patching the same token to 5 then reads 7, keeps the previous -3, and stores
        /// 5-7-3 = -5, so the read becomes 5.
        /// </summary>
        public string PatchOnlineState(string p1, string p2, int patchValue, string token)
        {
            if (String.IsNullOrEmpty(token)) token = GenerateToken(); //assign to new token if null
            var patches = patch_history.GetValueOrDefault(token, new Dictionary<string, Dictionary<string, int>>());
            var p1vals = patches.GetValueOrDefault(p1, new Dictionary<string, int>());
            int previous_patch = p1vals.GetValueOrDefault(p2, 0);
            p1vals[p2] = patchValue - ReadOnlineState(p1, p2, 0) + previous_patch;
            patches[p1] = p1vals;
            patch_history[token] = patches;
            UpdateFullPatch();
            return token;
        }

        //refresh full patch from patch history
        private void UpdateFullPatch()
        {
            full_patch.Clear();
            foreach(var patch in patch_history)
            {
                if (patch.Value == null) continue;
                foreach(var section in patch.Value)
                {
                    full_patch[section.Key] = full_patch.GetValueOrDefault(section.Key, new Dictionary<string, int>());
                    foreach (var key_value in section.Value)
                    {
                        full_patch[section.Key][key_value.Key] = full_patch[section.Key].GetValueOrDefault(key_value.Key, 0) + key_value.Value;
                    }
                }
            }
            OnlineStateManager.Instance.SetDirty(uid);
        }

        //forget a patch from the history, updating the full patch
        internal void ResetPatch(string token) 
        {
            if (String.IsNullOrEmpty(token)) return;
            // The token key is kept with a null value rather than removed, and only its deltas
            // stop counting.
            patch_history[token] = null;
            UpdateFullPatch();
        }

        /// <summary>
        /// Also cancels a pending deferred reset. Unlike the manager's ClearPatch, it does not mark
        /// the uid dirty.
        /// </summary>
        internal void ClearPatch()
        {
            _resetPatchesOnNextOnlineUpdate = false;
            patch_history.Clear();
            full_patch.Clear();
        }

        /// <summary>
        /// The fallback limit applies only to the current user's own entry; any other uid gets 0.
        /// </summary>
        private int OurSquadLimit(bool squadWar)
        {
            if (!MonoSingleton<UserInfo>.isInstantinated) return 0;
            return (this.uid != MonoSingleton<UserInfo>.get.uniqueIdentifier)
                ? 0
                : (!squadWar)
                    ? SquadBuilderMapObject.SquadDonateLimit()
                    : SquadBuilderMapObject.SquadDonateLimitSquadwar();
        }

        internal int GetTotalLimit(bool squadWar)
        {
            string section = (!squadWar) ? SQUAD_LIMITS_SECTION : SQUADWAR_LIMITS_SECTION;
            return this.ReadOnlineState(section, "l", OurSquadLimit(squadWar));
        }

        /// <summary>
        /// "ll" plus the pending "pl" once "pt" has passed. Example: ll 6 and pl 4 give 6 before pt
        /// and 10 after. It returns 0 while SyncQueue is not created.
        /// </summary>
        internal int GetLimitLeft(bool squadWar)
        {
            string section = (!squadWar) ? SQUAD_LIMITS_SECTION : SQUADWAR_LIMITS_SECTION;
            if (!MonoSingleton<SyncQueue>.isInstantinated) return 0;
            return this.ReadOnlineState(section, "ll", OurSquadLimit(squadWar))
                + ((MonoSingleton<SyncQueue>.get.serverTimeSec < this.ReadOnlineState(section, "pt", 0))
                    ? 0 
                    : this.ReadOnlineState(section, "pl", 0));
        }

        /// <summary>
        /// Remaining donations for one donor, clamped to the range 0 to max. In war mode the fixed
        /// constant is returned whatever has been donated.
        /// </summary>
        internal int GetUserUnitsToDonateLeft(string userName, bool squadWar)
        {
            if (squadWar) return ConfigConstants.one_user_donate_limit_squadwar;
            var max = OnlineStateManager.GetOneUserDonateLimit();
            return Mathf.Clamp(max - this.ReadOnlineState(SQUAD_DONORS_SECTION, userName, 0), 0, max);
        }

        /// <summary>
        /// Server unit counts for the section, which must be boxed ints for the cast, plus patch
        /// deltas. Keys present only in the patch are included.
        /// </summary>
        internal Dictionary<string, int> GetUnits(bool squadWar)
        {
            string section = (!squadWar) ? SQUAD_UNITS_SECTION : SQUADWAR_UNITS_SECTION;
            var obj = this.online.GetValueOrDefault(section) as Dictionary<string, object>;
            Dictionary<string, int> result = new Dictionary<string, int>();
            if (obj != null)
            {
                foreach (var o in obj)
                {
                    result[o.Key] = (int)o.Value;
                }
            }
            var u = this.full_patch.GetValueOrDefault(section);
            if (u != null)
            {
                foreach(var o in u)
                {
                    var value = result.GetValueOrDefault(o.Key, 0);
                    result[o.Key] = value + o.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts only non-war donations; war mode reports 0.
        /// </summary>
        internal int GetUserUnitsToDonated(string userName, bool squadWar)
        {
            if (squadWar) return 0;
            return this.ReadOnlineState(SQUAD_DONORS_SECTION, userName, 0);
        }

        internal static int GetUserUnitsMax(bool is_squad_war)
        {
            return (!is_squad_war)
                ? OnlineStateManager.GetOneUserDonateLimit()
                : ConfigConstants.one_user_donate_limit_squadwar;
        }

        internal void SetResetPatches()
        {
            _resetPatchesOnNextOnlineUpdate = true;
        }

        internal void ResetPatchesIfNeeded()
        {
            if (_resetPatchesOnNextOnlineUpdate) ClearPatch();
        }
    }
}
