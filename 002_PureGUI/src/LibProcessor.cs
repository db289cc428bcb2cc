/*
 * Runs game commands on the client against a config-driven action table, turns each successful
 * command into a queued server request, and limits which command may run while a guided-action
 * filter is active. Exec finds the configured action for an item's classes, method and state, and
 * ApplyModifiers runs its modifiers. On success ApplyModifiers builds a SystemRequest with a
 * rising command counter, commits the model, and flushes pending filter, GUI-message and push
 * work; on error it rolls the model back. ProcessRequests later runs the queued actions and sends
 * the queued requests. Quest checks keep a map from model keys to quest ids, so after a change
 * only the quests that read that key are re-evaluated; the rest of the class is static lookups
 * into Config sections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// One shared instance holds all the queues, filter state and counters below, so every caller sees
/// and changes the same pending work.
/// </summary>
public class LibProcessor : ClassSingleton<LibProcessor>
{
	/// <summary>
	/// When true, ResetConnectionFlag leaves the social helper alone. ApplyModifiers also runs
	/// quest checks, level-up checks and its failure handling even when sendRequestAndCommit is
	/// false.
	/// </summary>
	public static bool forceClientProcessorActionsForTESTS = false;
	
	public CallbackI QuestStartedCallback;
	public CallbackI QuestFinishedCallback;
	public Callback FilterCallback;
	/// <summary>
	/// Set through SetFilters and consumed once by Filter after the next successful command.
	/// </summary>
	bool _raiseFilterEvent = false;
	bool _raiseShowMessageEvent = false;
	/// <summary>
	/// Filter parameter checked by CheckAllowedId against an object id.
	/// </summary>
	private const string ID_PARAM_KEY = "object_id";
	/// <summary>
	/// Filter parameters taken from the allowed action. FilterAction requires each of them to match
	/// the command's parameters.
	/// </summary>
	Dictionary<string, object> _filterActionParams = new Dictionary<string, object>();
	/// <summary>
	/// Name of the only command the filter lets through. Empty means no restriction.
	/// </summary>
	string _filterActionName = string.Empty;
	/// <summary>
	/// Commands listed here pass FilterAction whatever the current filter is.
	/// </summary>
	List<string> _alwaysAllowedActions = new List<string>(new string[] {"get_quest_reward", "create_cc_cmd", "execute_quest", "filter_quest", "execute_quest_in_battle", "quest_progress", "battle", "process_url", "see_quest", "skip_tutorial", "social_tokens", "set_days_in_row_counter", "get_gui_params", "scan", "get_mission_code", "state_scan_mission", "return_home", "complete_previous_campaign_gui_params", "return_from_battle"});

	public CallbackDict ShowGUI;
	/// <summary>
	/// Message parameters queued between commands. They are shown after a successful command and
	/// dropped after a failed one.
	/// </summary>
	Queue<Dictionary<string, object>> _showMessageParams = new Queue<Dictionary<string, object>>();
	/// <summary>
	/// Push registrations wait here until OnRegisterPush decides whether to apply them.
	/// </summary>
	Queue<Dictionary<string, object>> _registerPushParams = new Queue<Dictionary<string, object>>();
	Queue<Dictionary<string, object>> _resetPushParams = new Queue<Dictionary<string, object>>();

	/// <summary>
	/// Loaded lazily from the model's last_command_counter and raised by one per sent command.
	/// </summary>
	int _commandCounter = 0;
	bool _commandCounterInited = false;

	/// <summary>
	/// Once the tutorial is complete, these commands skip the quest check after they succeed.
	/// </summary>
	List<string> _doNotCheckQuestsCommands = new List<string>(new string[] {"order", "cancel_unit"});

	/// <summary>
	/// Requests for these commands get immediate_request set, unless the parameters carry
	/// ignore_immediate_send = true.
	/// </summary>
	List<string> _immediateSendCommands = new List<string>(new string[] {"buy_spice", "process_url", "skip_tutorial", "clear_mode", "gpgs_quest_reward_request", "battle"});

	/// <summary>
	/// Actions here run in order in ProcessRequests. EnqueueToTop can put quest actions at the
	/// front.
	/// </summary>
	Queue<ActionBase> _actions = new Queue<ActionBase>();
	List<Request> _requests = new List<Request>();

	/// <summary>
	/// Maps a "Class/Object/Name" key read by a quest action to the ids of the quests that read it.
	/// The incremental branch of CheckQuests uses this map.
	/// </summary>
	Dictionary<string, List<int>> _questsGetHash = new Dictionary<string, List<int>>();
	/// <summary>
	/// Ids of quests that already have a pending start or finish action. Checks skip these ids
	/// until ProcessRequests or DequeueQuest removes them.
	/// </summary>
	List<int> _questsInQueue = new List<int>();
	/// <summary>
	/// Quest actions collected during one CheckQuests call, then moved to the front of _actions.
	/// </summary>
	List<StartQuestAction> _startQuestActions = new List<StartQuestAction>();
	List<FinishQuestAction> _finishQuestActions = new List<FinishQuestAction>();

	/// <summary>
	/// Zero mission or negative asteroid id means no tutorial mission is pending.
	/// </summary>
	int _tutorialAsteroidId = -1;
	int _shouldLoadTutorialMission = 0;
	public CallbackI QuestCheckedCallback;

	/// <summary>
	/// Once this is set, CheckNewUserId applies it after the next successful command and then
	/// clears it.
	/// </summary>
	string _newUserId = string.Empty;

	/// <summary>
	/// Runs only after SetFilters(true). It reloads the filter from the model, notifies listeners,
	/// and clears the flag, so it fires once per request.
	/// </summary>
	void Filter()
	{
		if (_raiseFilterEvent)
		{
			// Reload the filter before the callback, so listeners see the new allowed action.
			UpdateFilterAction();
			if (FilterCallback != null)
			{
				FilterCallback();
			}
			SetFilters(false);
		}
	}

	public void SetFilters(bool val)
	{
		_raiseFilterEvent = val;
	}
	
	void ResetConnectionFlag()
	{
		if (!LibProcessor.forceClientProcessorActionsForTESTS)
		{
			SocialConnectionHelper.Instance.ResetConnectionFlag();
		}
	}

	/// <summary>
	/// Splits the model's allowed action into a command name and parameters. For example,
	/// {"cmd_build": x, "object_id": 5} gives the name "build" and the params {object_id: 5}. The
	/// value under the cmd_ key is ignored.
	/// </summary>
	public void UpdateFilterAction()
	{
		Dictionary<string, object> actionData = LibModel.Instance.GetAllowedAction();
		// Clear the old filter first, so a null action leaves no restriction and Add cannot hit a
		// leftover key.
		ResetFilterAction();
		if (actionData != null)
		{
			foreach (var key in actionData.Keys)  
			{
				if (key.StartsWith("cmd_"))
				{
					// If there are several cmd_ keys, the last one enumerated wins.
					_filterActionName = key.Substring("cmd_".Length);
				}
				else
				{
					_filterActionParams.Add(key, actionData[key]);
				}
			}
		}
	}

	public void ResetFilterAction()
	{
		_filterActionParams.Clear();
		_filterActionName = string.Empty;
	}

	/// <summary>
	/// An empty filter allows every name. "order" is also accepted while the filter expects
	/// finish_production_now.
	/// </summary>
	public bool CheckActionName(string name)
	{
        if (string.IsNullOrEmpty(_filterActionName))
        {
            return true;
        }
        if (name == "order" && _filterActionName == "finish_production_now")
        {
            return true;
        }
		return name == _filterActionName;       
	}

    // is object really has this id?
    public bool CheckAllowedId(int id, bool trueIfNone = true)
    {
        // With no filter parameters the caller's default decides.
        if (_filterActionParams.Count == 0)
        {
            return trueIfNone;
        }

        // The stored value is cast straight to int. An object_id stored as another boxed type
        // throws here.
        int allowed_id = (int)_filterActionParams.GetValueOrDefault(ID_PARAM_KEY, -1);
        // For example, with filter {object_id: 7}, id 7 gives true and id 8 gives false. If the
        // filter has parameters but no object_id, the result is trueIfNone.
        if ((allowed_id == -1 && trueIfNone == true) || allowed_id == id)
        {
            return true;
        }

        return false;
    }

	/// <summary>
	/// Returns an empty string when the command may run; otherwise it returns an error text that
	/// ApplyModifiers reports as the result code.
	/// </summary>
	string FilterAction(Dictionary<string, object> params_, string action_name, string item_code)
	{
		if (_alwaysAllowedActions.Contains(action_name) || string.IsNullOrEmpty(_filterActionName))
		{
			return string.Empty;
		}

		if (action_name != _filterActionName)
		{
			return "Action is not allowed now";
		}

		// If the name matches and there are no parameters, any arguments are accepted.
		if (_filterActionParams.Count == 0)
		{
			return string.Empty;
		}

		// Every filter parameter must match. For the key object_code the item's code is compared;
		// for any other key the command parameter's string form is compared. A missing parameter
		// gives an empty string and fails.
		foreach (var i in _filterActionParams)
		{
			string val = string.Empty;
			if (i.Key == "object_code")
			{
				val = item_code;
			}
			else
			{
				val = params_.GetValueOrDefault(i.Key, string.Empty).ToString();
			}

			if (string.IsNullOrEmpty(val) || val != i.Value.ToString())
			{
				return "Wrong action parameters";
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// The flag is set on every call. A null params_ empties the queue, so SetShowMessage(false,
	/// null) cancels all pending messages.
	/// </summary>
	public void SetShowMessage(bool raiseEvent, Dictionary<string, object> params_)
	{
		_raiseShowMessageEvent = raiseEvent;
		if (params_ == null)
		{
			_showMessageParams.Clear();
		}
		else
		{
			_showMessageParams.Enqueue(params_);
		}
	}

	public void RegisterPush(Dictionary<string, object> params_)
	{
		if (params_ != null)
		{
			_registerPushParams.Enqueue(params_);
		}
	}

	public void ResetPush(Dictionary<string, object> params_)
	{
		if (params_ != null)
		{
			_resetPushParams.Enqueue(params_);
		}
	}

	void ClearPushes()
	{
		_registerPushParams.Clear();
		_resetPushParams.Clear();
	}

	/// <summary>
	/// After success every queued push is applied. After failure only those with force = true are
	/// applied. Both queues end empty either way.
	/// </summary>
	void OnRegisterPush(bool success)
	{
		while (_registerPushParams.Count > 0)
		{
			Dictionary<string, object> parameters = _registerPushParams.Dequeue();
			// The stored force value is cast to bool, so it must be a boxed bool.
			bool register = (success || (bool)parameters.GetValueOrDefault("force", false));
			if (register)
			{
				PushManager.Instance.RegisterPush(parameters);
            }
		}

		while (_resetPushParams.Count > 0)
		{
			Dictionary<string, object> parameters = _resetPushParams.Dequeue();
			bool reset = (success || (bool)parameters.GetValueOrDefault("force", false));
			if (reset)
			{
				PushManager.Instance.ResetPush(parameters);
            }
		}
	}

	/// <summary>
	/// Shows every queued message in order, then resets the flag and the queue.
	/// </summary>
	void OnShowGUI()
	{
		if (_raiseShowMessageEvent)
		{		
			while (_showMessageParams.Count > 0)
			{
				Dictionary<string, object> parameters = _showMessageParams.Dequeue();
				InvokeShowGUI(parameters);
			}
			SetShowMessage(false, null);	
		}
	}

	public void InvokeShowGUI(Dictionary<string, object> params_)
	{
		if (ShowGUI != null)
		{
			ShowGUI(params_);
		}
	}

	/// <summary>
	/// Returns null on success (passed on from ApplyModifiers) or an error dictionary. Classes are
	/// tried from last to first, and in each class the exact state is tried before the generic
	/// state -1. For example, classes ["building", "factory"] with state 3 try factory 3, factory
	/// -1, building 3, then building -1.
	/// </summary>
	public Dictionary<string, object> Exec(int code, string method, int state, Dictionary<string, object> parameters, bool sendRequestAndCommit = true, SyncData.SystemRequest request = null)
	{
		try
		{
			Dictionary<string, object> item = GetConfigItemByCode(code);
			// Unknown codes return an error under key "1" instead of throwing.
			if (item == null)
			{
				string err = string.Format("Item is null. code = {0}", code);
				zalleZo.Error(this, err);
				Dictionary<string, object> e = new Dictionary<string, object>();
				e.Add("code", err);
				Dictionary<string, object> err_dict = e;
				Dictionary<string, object> err_res = new Dictionary<string, object>();
				err_res.Add("1", err_dict);
				return err_res;
			}

			// classes must be a string array. Anything else makes it null, and the loop below then
			// throws into the catch.
			string[] classes = item["classes"] as string[];
			Dictionary<string, object> actions = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("actions");
			for (int i = classes.Length-1; i >= 0; --i)
			{
				// A class with no entry in the actions table is skipped.
				Dictionary<string, object> state_params = actions.GetValueOrDefault(classes[i], null) as Dictionary<string, object>;
				if (state_params == null)
				{
					continue;
				}
				if (state != -1 && TryFindCommandForState(method, state, state_params))
				{
					return ApplyModifiers(item, classes[i], state, method, parameters, request, sendRequestAndCommit);
				}
				if (TryFindCommandForState(method, -1, state_params))
				{
					return ApplyModifiers(item, classes[i], -1, method, parameters, request, sendRequestAndCommit);
				}
			}

			// No class declares the method for this state or for -1.
			Dictionary<string, object> d2 = new Dictionary<string, object>();
			d2.Add("code", "bad action");
			Dictionary<string, object> err_dict2 = d2;
			Dictionary<string, object> err_res2 = new Dictionary<string, object>();
			err_res2.Add("1", err_dict2);
			return err_res2;
		}
		catch (System.Exception ex)
		{
			// Logs the call's inputs next to the exception so the failing command can be
			// identified.
			zalleZo.Error(this, string.Format("code: {0} method: {1} state: {2} parameters: {3}", code, method, state, parameters.ToFxJson()));
			zalleZo.Error(ex);
			Dictionary<string, object> d = new Dictionary<string, object>();
			d.Add("exception", ex.Message);
			Dictionary<string, object> err_dict = d;
			Dictionary<string, object> err_res = new Dictionary<string, object>();
			err_res.Add("1:", err_dict);
			return err_res;
		}
	}

	/// <summary>
	/// Returns whether states holds an entry keyed by the decimal text of state (for example "-1")
	/// that contains cmd as a key.
	/// </summary>
	private bool TryFindCommandForState(string cmd, int state, Dictionary<string, object> states)
	{
		bool foundCmd = false;
		foreach (var stateDict in states)
		{
			if (stateDict.Key.CompareTo(((int)state).ToString()) == 0)
			{
				var stateCmds = stateDict.Value as Dictionary<string,object>;
				foreach (var stateCmd in stateCmds)
				{
					if (stateCmd.Key == cmd)
					{
						foundCmd = true;
						break; // stateCmds
					}
				}
				if(foundCmd)
				{
					break; // stateDict
				}
			}
		}
		return foundCmd;
	}

	/// <summary>
	/// The stored value is cast to T. A value of another type throws. Without a review_opts section
	/// the default is returned.
	/// </summary>
	public static T GetReviewOpts<T>(string param, T defaultValue)
	{
		Dictionary<string, object> r = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("review_opts");
		if (r == null)
		{
			return defaultValue;
		}
		return (T)r.GetValueOrDefault(param, defaultValue);
	}

    public static Dictionary<string, object> GetConfigSquadExp()
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("squad_exp");
	}
    
    public static Dictionary<string, object> GetConfigSquadExpByCode(int code)
    {
        return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("squad_exp", code.ToString());
    }

	public static Dictionary<string, object> GetConfigItemByCode(int code)
	{
        return GetConfigItemByCode(code.ToString());
    }

    public static Dictionary<string, object> GetConfigItemByCode(string code)
    {
        return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("items", code);
    }

	public static Dictionary<string, object> GetConfigCampaignMissionByCode(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("campaign_missions", code);
	}

	public static Dictionary<string, object> GetConfigUnitSpecialByCode(int code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("units_specials", code.ToString());
	}

	// deprecated. use GetConfigAllUnitsByCode
	public static Dictionary<string, object> GetConfigUnitByCode(int code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("units", code.ToString());
	}

    public static Dictionary<string, object> GetConfigAllUnitsByCode(int code)
    {
        return GetConfigAllUnitsByCode(code.ToString());
    }

    /// <summary>
    /// Returns 0 when the item is unknown or has no class_id.
    /// </summary>
    public static int ItemClassByCode(int code)
    {
		Dictionary<string, object> _item = GetConfigItemByCode(code);
		int _classId = 0;
		if (_item != null)
		{
			_classId = (int)_item.GetValueOrDefault("class_id", 0);
		}
		return _classId;
    }

    public static int UnitClassByCode(int code)
    {
        return UnitClassByCode(code.ToString());
    }

    public static int UnitClassByCode(string code)
    {
        Dictionary<string, object> _unit = GetConfigAllUnitsByCode(code);
        int _classId = 0;
        if (_unit != null)
        {
            _classId = (int)_unit.GetValueOrDefault("class_id", 0);
        }
        return _classId;
    } 

    /// <summary>
    /// Unknown units and units without asset_version both give "1".
    /// </summary>
    public static string GetAssetVersionByUnitCode(string code)
    {
        Dictionary<string, object> unit = GetConfigAllUnitsByCode(code);
        if (unit == null)
        {
            return "1";
        }
		return unit.GetValueOrDefault("asset_version", "1").ToString();
    }

    /// <summary>
    /// Returns false for unknown units. IsFlying must be a boxed bool.
    /// </summary>
    public static bool GetUnitIsFlying(string code)
    {
        Dictionary<string, object> unit = GetConfigAllUnitsByCode(code);
        if (unit == null)
        {
            return false;
        }
		return (bool)unit.GetValueOrDefault("IsFlying", false);
    }

    /// <summary>
    /// Searches units, heroes, heroes_perks, then units_specials, and returns the first match. A
    /// code found in more than one section resolves to the earliest.
    /// </summary>
    public static Dictionary<string, object> GetConfigAllUnitsByCode(string code)
    {
        Dictionary<string, object> data = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("units", code);
        if (data == null)
        {
            data = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("heroes", code);
        }
        if (data == null)
        {
            data = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("heroes_perks", code);
        }
        if (data == null)
        {
            data = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("units_specials", code);
        }
        return data;
    }

    /// <summary>
    /// Returns false before Config exists or when the class map has no hero_perks entry.
    /// </summary>
    public static bool IsHeroPerkByCode(string code)
    {
        return Config.isInstantinated && Config.Instance.classToCode.ContainsKey("hero_perks") && Config.Instance.classToCode["hero_perks"].Contains(code);
    }


    public static bool IsHeroByCode(string code)
    {
        return Config.isInstantinated && Config.Instance.classToCode.ContainsKey("hero") && Config.Instance.classToCode["hero"].Contains(code);
    }

    public static Dictionary<string, object> GetConfigMissionDialogByCode(int code)
    {
        return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("mission_dialogs", code.ToString());
    }

    public static Dictionary<string, object> GetConfigRecAchDialogByCode(int code)
    {
        return GetConfigRecAchDialogByCode(code.ToString());
    }

    public static Dictionary<string, object> GetConfigRecAchDialogByCode(string code)
    {
        return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("recommended_ach_dialogs", code);
    }

    public static Dictionary<string, object> GetConfigHeroByCode(int code)
    {
        return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("heroes", code.ToString());
    }

    public static Dictionary<string, object> GetConfigHeroPerkByCode(int code)
    {
        return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("heroes_perks", code.ToString());
    }

	public static Dictionary<string, object> GetConfigQuestByCode(int code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("quests", code.ToString());
	}
	
	public static Dictionary<string, object> GetConfigLevelsByCode(int code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("levels", code.ToString());
	}

	public static Dictionary<string, object> GetConfigLeaderboardByName(string name)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("leaderboards", name);
	}

	public static Dictionary<string, object> GetConfigUrlsByName(string name)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("urls", name);
	}

    /// <summary>
    /// Without a model, the code is the class plus one; for example, class 5 gives 6. Otherwise it
    /// reads the player's upgrades entry for that class.
    /// </summary>
    public static int GetUnitCodeByClass(int unitClass)
    {
        if (!LibModel.isInstantinated)
        {
            return unitClass + 1;
        }
        return LibModel.Instance.Get("user", "upgrades", unitClass.ToString());
    }

    /// <summary>
    /// Returns level 1 when the resolved unit code has no units entry.
    /// </summary>
    public static int GetUnitLevelByClass(int unitClass)
    {
        Dictionary<string, object> tmp = LibProcessor.GetConfigUnitByCode(LibProcessor.GetUnitCodeByClass(unitClass));
        if (tmp == null)
        {
            return 1;
        }
		return (int)tmp.GetValueOrDefault("level", 1);
    }

    /// <summary>
    /// Returns null until Config is created and loaded, so callers may call this during startup.
    /// </summary>
    public static Dictionary<string, object> GetFeatureByName(string name)
	{
		if (MonoSingleton<Config>.isInstantinated && MonoSingleton<Config>.Instance.ConfigLoaded)
		{
			return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("features", name);
		}
		return null;
	}

	public static Dictionary<string, object> GetConfigSquadLevels()
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("squad_levels");
	}

	public static Dictionary<string, object> GetConfigSquadLevelByCode(int code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("squad_levels", code.ToString());
	}

	public static Dictionary<string, object> GetConfigConstantByCode(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("constants", code);
	}

	public static Dictionary<string, object> GetHijackUnits(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("hijack_units", code);
	}
	
	public static Dictionary<string, object> GetHijackBuildings(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("hijack_buildings", code);
	}
	
	public static Dictionary<string, object> GetHijackBullets(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("hijack_bullets", code);
	}
	
	public static Dictionary<string, object> GetHijackAreaEffects(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("hijack_area_effects", code);
	}
	
	public static Dictionary<string, object> GetHijackBuffs(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("hijack_buffs", code);
	}

	/// <summary>
	/// Tries units, buildings, bullets, buffs, then area effects. The last lookup's result, null
	/// included, is returned as is.
	/// </summary>
	public static Dictionary<string, object> GetHijackActor(string code)
	{
		Dictionary<string, object> d = GetHijackUnits(code);
		if (d != null)
		{
			return d;
		}
		
		d = GetHijackBuildings(code);
		if (d != null)
		{
			return d;
		}
		
		d = GetHijackBullets(code);
		if (d != null)
		{
			return d;
		}
		
		d = GetHijackBuffs(code);
		if (d != null)
		{
			return d;
		}
		
		return GetHijackAreaEffects(code);
	}
	
	public static Dictionary<string, object> GetHijackCardUnits(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("hijack_cards_units", code);
	}
	
	public static Dictionary<string, object> GetHijackCardsBuildings(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("hijack_cards_buildings", code);
	}
	
	public static Dictionary<string, object> GetHijackCardsEffects(string code)
	{
		return MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("hijack_cards_effects", code);
	}
	
	/// <summary>
	/// Tries card units, then buildings, then effects.
	/// </summary>
	public static Dictionary<string, object> GetHijackCard(string code)
	{
		Dictionary<string, object> d = GetHijackCardUnits(code);
		if (d != null)
		{
			return d;
		}
		
		d = GetHijackCardsBuildings(code);
		if (d != null)
		{
			return d;
		}
		
		return GetHijackCardsEffects(code);
	}

	/// <summary>
	/// Applies the configured modifiers for one command and returns null on success or a dictionary
	/// of errors. On success outside dry mode it also builds and queues the server request,
	/// commits, and runs the follow-up checks. On failure it rolls the model back.
	/// </summary>
	Dictionary<string, object> ApplyModifiers(Dictionary<string, object> item, string class_, int state, string cmd, Dictionary<string, object> parameters, SyncData.SystemRequest request, bool sendRequestAndCommit = true)
	{
		Dictionary<string, object> results = new Dictionary<string, object>();

		try
		{
			// The request is tagged as a user action unless it will actually be sent; then it gets
			// the command's configured type.
			ActionType access = ActionType.user;
			ActionType actionType = GetActionType(cmd);
			if (sendRequestAndCommit)
			{
				access = actionType;
			}
			string filterActionError = FilterAction(parameters, cmd, item["code"].ToString());
			// Commands of type auto skip the guided-action filter.
			if (actionType == ActionType.auto || string.IsNullOrEmpty(filterActionError))
			{
				Dictionary<string, object>[] actions = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>[]>("actions", class_, state.ToString(), cmd);
				if (actions != null && actions.Length > 0)
				{
					// Results are keyed by modifier index, and a non-null modifier result counts
					// as an error. For example, if modifier 0 succeeds and modifier 1 fails, the
					// result is {"1": error}; an empty result means success.
					int j = 0;
					foreach (Dictionary<string, object> action in actions)
					{
						Dictionary<string, object> modifier = ClassSingleton<LibModifiers>.Instance.ExecuteModifier(action, parameters, item);
						if (modifier != null)
						{
							results.Add(j.ToString(), modifier);
						}
						++j;
					}
				}
				else
				{
					// A command with no modifiers leaves results empty, so it still counts as a
					// success and is sent.
					zalleZo.Warn(this, string.Format("Action without modifiers class={0}, state={1}, cmd={2}", class_, state, cmd));
				}
			}
			else
			{
				// A filter rejection is reported under "0" and takes the failure path.
				results.Add("0", new Dictionary<string, object>() {{"code", filterActionError}});
			}


			// The request is built only outside dry mode and only when no modifier reported an
			// error.
			if (!LibModel.Instance.DryMode && results.Count == 0)
			{
				if (request == null)
				{
					request = new SyncData.SystemRequest();
				}

				// need_world is moved onto the request and removed, so the copy loop below does
				// not put it into the action.
				if (parameters.ContainsKey("need_world"))
				{
					request.need_world = (int)parameters["need_world"];
					parameters.Remove("need_world");
				}
				else
				{
					request.need_world = 0;
				}

				request.user_id = MonoSingleton<UserInfo>.Instance.uniqueIdentifier;
				if (MonoSingleton<UserInfo>.Instance.userName != null)
				{
					request.name = MonoSingleton<UserInfo>.Instance.userName;
				}

				request.actions = new List<Dictionary<string, object>>();

				Dictionary<string, object> action_ = new Dictionary<string, object>();
				action_["cmd"] = cmd;
				// cmd and object_code are written first. The copy loop skips parameters with these
				// keys, so the caller cannot override them.
				action_["object_code"] = (int)item["code"];

				foreach (var pp in parameters)
				{
					if (action_.ContainsKey(pp.Key) == true)
					{
						continue;
					}
					action_.Add(pp.Key, pp.Value);
				}
				// Model changes are attached unless the caller already supplied a changes entry.
				if (action_.ContainsKey("changes") == false)
				{
					action_.Add("changes", LibModel.Instance.GetChangesForServer());
				}
				InitCommandCounter();
				// The counter is one above its last value and at least one above the model's
				// stored counter. For example, a counter of 10 and a stored value of 14 give
				// max(11, 15) = 15.
				_commandCounter = Mathf.Max(++_commandCounter, LibModel.Instance.Get("user", "other", "last_command_counter") + 1);
				action_["_command_counter"] = _commandCounter;
				
				request.actions.Add(action_);
				
				// Taken before the commit and later passed to CheckQuests and TryLevelUp.
				var changes = LibModel.Instance.GetChangesForView();
				if (sendRequestAndCommit)
				{
					bool ignoreImmediateSend = (bool)parameters.GetValueOrDefault("ignore_immediate_send", false);
					if (_immediateSendCommands.Contains(cmd) == true && !ignoreImmediateSend)
					{
						request.immediate_request = true;
					}

					// The request is only queued here. ProcessRequests sends it.
					AddRequest(request, access);
					LibModel.Instance.Commit(true, true);
				}
				
				// Pending filter changes, messages and pushes are released only now that the
				// command succeeded.
				Filter();
				OnShowGUI();
				OnRegisterPush(true);
				
				if (MonoSingleton<App>.Instance.AppState == AppState.Builder)
				{
					// at comes from the caller's parameters copied into action_, and must be an
					// int.
					int at = (int)action_["at"];
					if (sendRequestAndCommit || LibProcessor.forceClientProcessorActionsForTESTS)
					{
						// order and cancel_unit skip quest checks once the tutorial is done. Every
						// other command is always checked.
						if (!_doNotCheckQuestsCommands.Contains(cmd) || LibModel.Instance.TutorialCompleted() == false)
						{
							CheckQuests(changes, at, sendRequestAndCommit);
						}
						TryLevelUp(changes, at);
					}
				}

				// A pending user-id change is applied only after a successful command.
				CheckNewUserId();

				return null;
			}

			// Failure path outside dry mode. Cleanup runs only when the command was meant to be
			// sent, or in test mode.
			if (!LibModel.Instance.DryMode && results.Count > 0)
			{
				if (sendRequestAndCommit || LibProcessor.forceClientProcessorActionsForTESTS)
				{
					ResetConnectionFlag();
					
					// Discard filter changes and messages queued for this command. Only forced
					// pushes are registered.
					SetFilters(false);
					SetShowMessage(false, null);
					OnRegisterPush(false);
					
					LibModel.Instance.Rollback();

					string[] i_classes = DictionaryUtils.GetValueOrDefault(item, "classes", null) as string[];
					// A failing on_finish in state 3 of a factory item runs a StopProductionAction
					// with the object_id and at parameters, instead of only logging the errors.
					if (cmd == "on_finish" && state == 3 && i_classes != null &&
					    Array.IndexOf(i_classes, "factory") != -1)
					{
						StopProductionAction sa = new StopProductionAction((int)(item["code"]), state, (int)parameters[ID_PARAM_KEY],
							(int)parameters["at"]);
						sa.ExecuteImmediate();
					}
					else
					{
						zalleZo.Debug(this, string.Format("Error during action executing. Action is {0}",cmd));
						foreach (var r in results)
						{
                            var d = r.Value as Dictionary<string, object>;
                            zalleZo.Debug(this, string.Format("Error is {0}", (d == null ? string.Empty : d.ToPrettyString())));
						}
					}
              
					// A failed battle command restarts the app.
					if (cmd == "battle" && MonoSingleton<App>.isInstantinated)
					{
						MonoSingleton<App>.Instance.RestartApp(false);
					}
				}
			}
		}
		catch (System.Exception ex)
		{
			// On an exception the pending pushes are dropped without registering any, not even
			// forced ones.
			ResetConnectionFlag();

			SetFilters(false);
			SetShowMessage(false, null);
			ClearPushes();
			// Any uncommitted model changes made before the exception are rolled back.
			if (!LibModel.Instance.DryMode)
			{
				LibModel.Instance.Rollback();
			}
			zalleZo.Error(ex);
			// The exception text is returned under "exception", so the caller sees a non-null
			// failure result.
			results.Add("exception", ex.Message);
		}
		return results;
	}

	public void ResetCommandCounter()
	{
		_commandCounterInited = false;
	}
	/// <summary>
	/// The counter is read from the model once, until ResetCommandCounter marks it stale.
	/// </summary>
	void InitCommandCounter()
	{
		if (_commandCounterInited)
		{
			return;
		}
		_commandCounterInited = true;

		_commandCounter = LibModel.Instance.Get("user", "other", "last_command_counter");
	}

	public void EnqueueAction(ActionBase action)
	{
		_actions.Enqueue(action);
	}
	/// <summary>
	/// Runs queued actions first, then sends each queued request in order. It then forgets which
	/// quests were queued and loads a pending tutorial mission. applyChanges controls whether the
	/// model announces its changes.
	/// </summary>
	public void ProcessRequests(bool applyChanges)
	{
		while (_actions.Count > 0)
		{
			ActionBase information = _actions.Dequeue();
			information.ExecuteImmediate();
		}
		for (int i = 0; i < _requests.Count; ++i)
		{
			Request item = _requests[i];
			MonoSingleton<App>.Instance.SendRequest(item.Data, item.Type);
		}
		
		_requests.Clear();
		
		_questsInQueue.Clear();
		LoadTutorialMission();
		
		if (applyChanges)
		{
			LibModel.Instance.NotifyAboutAllChanges();
		}
	}

	public void AddRequest(SyncData.SystemRequest data, ActionType type)
	{
		_requests.Add(new Request(data, type));
	}

	/// <summary>
	/// The first change to the user's exp or level triggers one LevelUpAction. Execute(true) is
	/// used as a check, and Execute(false) runs only if that check returned no error.
	/// </summary>
	void TryLevelUp(Changes changes, int at)
	{
		for (int i = 0; i < changes.Count; i++)
		{
			ChangeValue change = changes[i];
			if (change.Class == "user" && change.Object == "stats")
			{
				if (change.Name == "exp" || change.Name == "level")
				{
					LevelUpAction action = new LevelUpAction(at);
					string err = action.Execute(true);
					if (string.IsNullOrEmpty(err))
					{
						action.Execute(false);
					}
					break;
				}
			}
		}
	}

	void TryResumeProduction(Changes changes, int at)
	{
		bool found = false;
		for (int i = 0; i < changes.Count; i++)
		{
			ChangeValue change = changes[i];
			if ((change.Class == "user" && change.Object == "limits" && change.Name == "units") ||
			    change.Class == "user" && change.Object == "other" && change.Name == "units_limit_last_at")
			{
				found = true;
				break;
			}
		}

		if (found)
		{
			foreach (var kvp in LibModel.Instance.world["map"] as Dictionary<string, object>)
			{
				bool canResume = false;
				int key = int.Parse(kvp.Key);
				int item_code = LibModel.Instance.Get("map", key.ToString(), "code");
				Dictionary<string, object> itemData = LibProcessor.GetConfigItemByCode(item_code);

				string[] i_classes = DictionaryUtils.GetValueOrDefault(itemData, "classes", null) as string[];
				if (i_classes != null && Array.IndexOf(i_classes, "factory") != -1)
				{
					int stopped = LibModel.Instance.Get("map", key.ToString(), "stopped");
					if (stopped == 1)
					{
						canResume = true;
					}
				}

				if (canResume)
				{
					int state = LibModel.Instance.Get("map", key.ToString(), "state");

					ResumeProductionAction ra = new ResumeProductionAction(item_code, state, key, at);
					string res = ra.Execute(true);
					if (string.IsNullOrEmpty(res))
					{
						ra.Execute(false);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Does a full scan when the quest hash is empty or changes is null. Otherwise it re-checks
	/// only quests whose recorded keys appear in changes. Found actions are moved to the front of
	/// the action queue. Preview mode skips all of this.
	/// </summary>
	public void CheckQuests(Changes changes, int at, bool sendRequestAndCommit = true)
	{
		if (LibModel.PreviewMode)
		{
			return;
		}
		
		Dictionary<string, object> questsFromServer = null;
		if (LibModel.Instance.world.ContainsKey("quests"))
		{
			questsFromServer = LibModel.Instance.world["quests"] as Dictionary<string, object>;
		}
		Dictionary<string, object> questsFromConfig = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("quests");

		// Full scan: the hash is rebuilt, because TryStartQuest and TryFinishQuest record each
		// quest's keys as they run.
		if (_questsGetHash.Count == 0 || changes == null)
		{
			_questsGetHash.Clear();

			if (questsFromConfig != null)
			{
				foreach (var kv in questsFromConfig)
				{
					// Quests with server status 1 are not started here; the second loop treats
					// them as finish candidates.
					if (questsFromServer != null && questsFromServer.ContainsKey(kv.Key) == true)
					{
						int serverStatus = LibModel.Instance.Get("quests", kv.Key, "status");
						if (serverStatus == 1)
						{
							continue;
						}
					}
					// Quest keys must parse as integers, or this throws.
					int questId = int.Parse(kv.Key);

					bool filteredOut = !FilterQuest(questId);
					if (filteredOut)
					{
						continue;
					}

					if (_questsInQueue.Contains(questId))
					{
						continue;
					}

					TryStartQuest(questId, at, sendRequestAndCommit);
				}
			}
		
			if (questsFromServer != null)
			{
				foreach (var kv in questsFromServer)
				{
					var serverStatusValue = (kv.Value as Dictionary<string, object>);
					// Only server quests with status 1 are tried for finishing.
					if (!serverStatusValue.ContainsKey("status") || (int) serverStatusValue["status"] != 1)
					{
						continue;
					}

					int questId = int.Parse(kv.Key);

					bool filteredOut = !FilterQuest(questId);
					if (filteredOut)
					{
						continue;
					}

					if (_questsInQueue.Contains(questId))
					{
						continue;
					}

					TryFinishQuest(questId, at, sendRequestAndCommit);
				}
			}
		}
		else
		{
			ChangeValue[] changes_ = changes.ToArray();

			List<int> checkTaken = new List<int>();
			bool newStatus = false;

			for (int i = 0; i < changes_.Length; ++i)
			{
				ChangeValue change = changes_[i];
				// Builds the same key form as the hash; for example, a change to user/stats/level
				// gives "user/stats/level".
				string key = string.Format("{0}/{1}/{2}", change.Class, change.Object, change.Name);

				if (!_questsGetHash.ContainsKey(key))
				{
					continue;
				}

				foreach (var id in _questsGetHash[key])
				{
					// checkTaken stops a quest from being evaluated twice when several changed
					// keys map to it.
					if (checkTaken.Contains(id) || _questsInQueue.Contains(id))
					{
						continue;
					}
					checkTaken.Add(id);

					var status = DictionaryUtils.GetValueOrDefault(questsFromServer, id.ToString(), null) as Dictionary<string,object>;
					// Status 1 means the quest is ready to finish. Any other or missing status
					// means it is tried for starting.
					if (status != null && (int)DictionaryUtils.GetValueOrDefault(status, "status", 0) == 1)
					{
						newStatus = TryFinishQuest(id, at, sendRequestAndCommit);
					}
					else
					{
						newStatus = TryStartQuest(id, at, sendRequestAndCommit);
					}
					
					// Listeners are told about quests that were checked but gained no new action.
					if (newStatus == false)
					{
						OnQuestChecked(id);
					}
				}
			}
		}

		// Each EnqueueToTop call puts one action at the front. Going backwards gives starts first,
		// then finishes, then older actions. For example, starts [A, B], finishes [C, D] and
		// existing [X] end up as A, B, C, D, X.
		for (int i = _finishQuestActions.Count - 1; i >= 0; i--)
		{
			EnqueueToTop(_finishQuestActions[i]);
		}
		for (int i = _startQuestActions.Count - 1; i >= 0; i--)
		{
			EnqueueToTop(_startQuestActions[i]);
		}
		_finishQuestActions.Clear();
		_startQuestActions.Clear();
	}

	public void ClearQuestsHash()
	{
		_questsGetHash.Clear();
	}

	/// <summary>
	/// A quest passes when its filter action returns no error, or when its only error has code
	/// "nodata".
	/// </summary>
	public bool FilterQuest(int questCode)
	{
		FilterQuestAction fqAction = new FilterQuestAction(questCode);
		string err = fqAction.Execute();
		if (!string.IsNullOrEmpty(err))
		{
			if (fqAction.errors.Count == 1)
			{
				Dictionary<string, object> e = fqAction.GetFirstError();
				if (fqAction.ErrorCode(e) == "nodata")
				{
					return true;
				}
				
				return false;
			}
			return false;
		}
		return true;
	}

	void OnQuestChecked(int questId)
	{
		if (QuestCheckedCallback != null)
		{
			QuestCheckedCallback(questId);
		}
	}
	
	/// <summary>
	/// Rebuilds the whole queue to put one action in front, so the cost grows with the queue
	/// length.
	/// </summary>
	void EnqueueToTop(ActionBase action)
	{
		var items = new List<ActionBase>();
		while (_actions.Count > 0)
		{
			items.Add(_actions.Dequeue());
		}
		items.Insert(0, action);
		for (int i = 0; i < items.Count; ++i)
		{
			EnqueueAction(items[i]);
		}
	}
	
	/// <summary>
	/// A newly started quest is tried for finishing at once, unless it is already queued.
	/// </summary>
	public void OnQuestStarted(int questId, int at, bool sendAndCommint)
	{
		if (QuestStartedCallback != null)
		{
			QuestStartedCallback(questId);
		}
		if (!_questsInQueue.Contains(questId))
		{
			TryFinishQuest(questId, at, sendAndCommint);
		}
	}
	
	public void OnQuestFinished(int questId)
	{
		if (QuestFinishedCallback != null)
		{
			QuestFinishedCallback(questId);
		}
	}
	
	/// <summary>
	/// The hash is filled whether or not the start succeeds, so a failed quest is re-checked when
	/// any key it read changes. On success the action is kept for CheckQuests to queue, and the
	/// quest is marked as queued.
	/// </summary>
	bool TryStartQuest(int questId, int at, bool sendRequestAndCommit)
	{
		StartQuestAction action = new StartQuestAction(questId, at);
		string err = action.Execute(true, false, false);
		FillHash(questId, action);
		if (string.IsNullOrEmpty(err))
		{
			action.SendAndCommit = sendRequestAndCommit;
			_startQuestActions.Add(action);
			_questsInQueue.Add(questId);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Records questId under each key the action read, without duplicates. Actions with no
	/// UniqueGets add nothing.
	/// </summary>
	void FillHash(int questId, ActionBase action)
	{
		if (action.UniqueGets == null)
		{
			return;
		}
		
		for (int i = 0; i < action.UniqueGets.Length; ++i)
		{
			string uniqueGet = action.UniqueGets[i];
			
			if (!_questsGetHash.ContainsKey(uniqueGet))
			{
				_questsGetHash.Add(uniqueGet, new List<int>() { questId });
			}
			else if (!_questsGetHash[uniqueGet].Contains(questId))
			{
				_questsGetHash[uniqueGet].Add(questId);
			}
		}
	}
	
	/// <summary>
	/// Same flow as TryStartQuest, but for finish actions.
	/// </summary>
	bool TryFinishQuest(int questId, int at, bool sendRequestAndCommit)
	{
		FinishQuestAction action = new FinishQuestAction(questId, at);
		string err = action.Execute(true, false, false);
		FillHash(questId, action);
		if (string.IsNullOrEmpty(err))
		{
			action.SendAndCommit = sendRequestAndCommit;
			_finishQuestActions.Add(action);
			_questsInQueue.Add(questId);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the type of the first action_types section that lists cmd and whose name parses as
	/// an ActionType. Otherwise it returns user.
	/// </summary>
	public ActionType GetActionType(string cmd)
	{
		Dictionary<string, object> ha = MonoSingleton<Config>.Instance.Value<Dictionary<string, object>>("action_types");
		
		if (ha != null)
		{
			foreach (KeyValuePair<string, object> pair in ha)
			{
				string[] actions = ha[pair.Key] as string[];
				if (actions != null && Array.IndexOf(actions, cmd) != -1)
				{
					ActionType output = ActionType.user;
					if (EnumUtils.TryParse<ActionType>(pair.Key, out output))
					{
						return output;
					}
				}
			}
		}
		return ActionType.user;
	}

	public void DequeueQuest(int questId)
	{
		_questsInQueue.Remove(questId);
	}

	/// <summary>
	/// Reads the upgrades entry keyed 40100 from the player's own world, and returns that item's
	/// configured level, or 1 if it is unknown.
	/// </summary>
	public int cc_level()
	{
		int codeCC = LibModel.Instance.GetFromOurWorldNoDry("user", "upgrades", 40100.ToString());
		Dictionary<string, object> tmp = LibProcessor.GetConfigItemByCode(codeCC);
		if (tmp == null)
		{
			return 1;
		}
		return (int)tmp.GetValueOrDefault("level", 1);
	}

	/// <summary>
	/// Returns 0 when the model is missing, the world is not loaded, or the read throws.
	/// </summary>
	public int level()
	{
		try
		{
			if (LibModel.isInstantinated && LibModel.Instance.OurWorldLoaded())
			{
				return LibModel.Instance.GetFromOurWorldNoDry("user", "stats", "level");
			}
		}
		catch (Exception e)
		{
			zalleZo.Error(e);
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 during a sync. In a non-PVP battle or replay it reads map object 1 of the opponent
	/// world, and in PVP the opponent's upgrades entry. A missing item also gives 0.
	/// </summary>
	public int current_view_cc_level()
	{
        if (MonoSingleton<App>.Instance.IsSyncInProgress)
        {
            return 0;
        }

        int codeCC = LibModel.Instance.Get("user", "upgrades", 40100.ToString());
        
        if (MonoSingleton<App>.Instance.BattleOrReplay())
        {
            if (MonoSingleton<App>.Instance.BattleMapView != null && !MonoSingleton<App>.Instance.BattleMapView.PVP)
            {
                codeCC = LibModel.Instance.GetFromOpponentWorldNoDry("map", 1.ToString(), "code");
            }
            else
            {
                codeCC = LibModel.Instance.GetFromOpponentWorldNoDry("user", "upgrades", 40100.ToString());
            }
        }
        Dictionary<string, object> tmp = LibProcessor.GetConfigItemByCode(codeCC);
		if (tmp == null)
		{
			return 0;
		}
		return (int)tmp.GetValueOrDefault("level", 0);
	}

	public int fame()
	{
		return LibModel.Instance.GetFromOurWorldNoDry("user", "stats", "fame");
	}

	/// <summary>
	/// Remembers the tutorial mission only when the command would pass the current filter.
	/// Otherwise any pending mission is cleared.
	/// </summary>
	public void ShouldLoadTutorialMission(int mission, int asteroidId, Dictionary<string, object> params_, string cmd, string item_code)
	{
		string filterActionError = FilterAction(params_, cmd, item_code);
		if (string.IsNullOrEmpty(filterActionError))
		{
			_shouldLoadTutorialMission = mission;
			_tutorialAsteroidId = asteroidId;
		}
		else
		{
			_shouldLoadTutorialMission = 0;
			_tutorialAsteroidId = -1;
		}
	}

	public void LoadTutorialReplay()
	{
		if (!LibModel.Instance.TutorialCompleted() && LibModel.Instance.GetSendClearOnComplete() != 0)
		{
			MonoSingleton<App>.Instance.CreateResponseWithTutorialReplay();
			MonoSingleton<App>.Instance.ReReceiveLastResponse(false, true);
		}
	}

	/// <summary>
	/// Runs from ProcessRequests. The pending mission is cleared before the response is
	/// re-received, so it loads only once.
	/// </summary>
	public void LoadTutorialMission()
	{
		if (!Feature.TutorialLessRequests())
		{
			return;
		}

		if (_shouldLoadTutorialMission <= 0 || _tutorialAsteroidId < 0)
		{
			return;
		}

		MonoSingleton<App>.Instance.CreateResponseWithOpponent(_shouldLoadTutorialMission.ToString(), _tutorialAsteroidId);
		_shouldLoadTutorialMission = 0;
		_tutorialAsteroidId = -1;
		MonoSingleton<App>.Instance.ReReceiveLastResponse(false, true);
	}

	internal void SetNeedNewUserId(string new_id)
	{
		_newUserId = new_id;
	}
	
	/// <summary>
	/// Applies the stored id once, then clears it. Nothing happens when no id is set or App does
	/// not exist.
	/// </summary>
	internal void CheckNewUserId()
	{
		if (!MonoSingleton<App>.isInstantinated || string.IsNullOrEmpty(_newUserId))
		{
			return;
		}
		MonoSingleton<App>.Instance.setNewPreferedIdAndRestart(_newUserId);
		_newUserId = string.Empty;
	}
}
