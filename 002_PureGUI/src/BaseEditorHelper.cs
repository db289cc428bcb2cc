/*
 * Stores base-editor layout slots as JSON in player prefs, keyed by user name and suffix, and
 * reconciles them with the live world map held in LibModel. Saved slots are read into SaveData and
 * given a LayoutState. FixState re-syncs a slot against the model map, and CopyState and SetActive
 * validate a request before writing a slot or pushing its positions into the live base through
 * SaveToActiveBase. Every save goes through SaveBaseEditState, which first blanks the legacy
 * unsuffixed key, so reads fall back to that key only until the first save. MakeBaseScreenshot
 * renders the map into a fixed-size texture, hiding non-editable objects and the selection while
 * it renders.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Pathfinding.Serialization.JsonFx;


public class BaseEditorHelper
{
	/// <summary>
	/// This value has three uses: it is the legacy prefs key, the middle part of the per-user key,
	/// and the field inside the saved JSON that holds the nested map string.
	/// </summary>
	public const string BASE_EDITOR_STATE_KEY = "base_editor_state";
	public const string LAST_ID_KEY = "last_id";
	public const string HAS_REMOVED_ITEMS_KEY = "has_removed_items";
	public const string IS_ACTIVE_KEY = "is_active";
	public const string SCREENSHOT_KEY = "screenshot_key";

	public const string EDITOR_DEFAULT_SUFFIX = "";
	public const string EDITOR_SQUAD_WAR_DEFAULT_SUFFIX = "sw";

	/// <summary>
	/// Pixel size of both the render texture and the Texture2D read back in MakeBaseScreenshot.
	/// </summary>
	private const int BaseScreenshotWidth = 242;
	private const int BaseScreenshotHeight = 232;

	/// <summary>
	/// The legacy key has no user name and no suffix. An empty string counts as absent.
	/// </summary>
	private static bool HasSavedStateOldKey()
	{
		return !String.IsNullOrEmpty(PlayerPrefsManager.GetString(BASE_EDITOR_STATE_KEY));
	}

	private static bool HasSavedStateNewKey(string key_suffix)
	{
		return !String.IsNullOrEmpty(PlayerPrefsManager.GetString(GetBaseEditorStateKey(key_suffix)));
	}

	/// <summary>
	/// The per-user suffixed key is checked first. The legacy key is used only as a fallback.
	/// </summary>
	public static bool HasSavedState(string key_suffix)
	{
		if (HasSavedStateNewKey(key_suffix))
		{
			return true;
		}
		else
		{
			return HasSavedStateOldKey();
		}
	}

	/// <summary>
	/// With a user name of "u1" and suffix "sw" the key is "u1base_editor_statesw". With no
	/// UserInfo instance or an empty name it becomes "base_editor_statesw".
	/// </summary>
	internal static string GetBaseEditorStateKey(string key_suffix)
	{
		if (MonoSingleton<UserInfo>.isInstantinated && !String.IsNullOrEmpty(MonoSingleton<UserInfo>.get.userName))
		{
			return String.Format("{0}{1}{2}", MonoSingleton<UserInfo>.get.userName, BASE_EDITOR_STATE_KEY, key_suffix);
		}
		return String.Format("{0}{1}", BASE_EDITOR_STATE_KEY, key_suffix);
	}

	/// <summary>
	/// The legacy key is blanked before writing so that HasSavedState and GetBaseEditState stop
	/// falling back to it.
	/// </summary>
	private static void SaveBaseEditState(Dictionary<string, object> state, string key_suffix)
	{
		ResetSavedStateWithOldKey();
		PlayerPrefsManager.SetString(GetBaseEditorStateKey(key_suffix), JsonWriter.Serialize(state));
	}

	/// <summary>
	/// Returns null when nothing is stored, when the JSON parses to null, or when parsing or a cast
	/// throws. The returned Key is always the requested suffix, even when the data came from the
	/// legacy key.
	/// </summary>
	internal static SaveData GetBaseEditState(string key_suffix)
	{
		if (!HasSavedState(key_suffix))
		{
			return null;
		}
		try
		{
			Dictionary<string, object> map = null;

			if (HasSavedStateNewKey(key_suffix))
			{
				map = JsonReader.Deserialize<Dictionary<string, object>>(PlayerPrefsManager.GetString(GetBaseEditorStateKey(key_suffix)));
			}
			else
			{
				map = JsonReader.Deserialize<Dictionary<string, object>>(PlayerPrefsManager.GetString(BASE_EDITOR_STATE_KEY));
			}

			if (map == null)
			{
				return null;
			}

			SaveData stateData = new SaveData();

			stateData.Key = key_suffix;
			// MapStr is itself a JSON string nested inside the outer record.
			// GetDeserializedMapOfState parses it separately.
			stateData.MapStr = map.GetValueOrDefault(BASE_EDITOR_STATE_KEY, string.Empty).ToString();
			// The direct casts throw if a stored value has another type, and the catch below turns
			// that into a null result.
			stateData.LastId = (int)map.GetValueOrDefault(LAST_ID_KEY, 0);
			stateData.IsActive = (bool)map.GetValueOrDefault(IS_ACTIVE_KEY, false);
			// A missing flag defaults to true, so a record without it is classed NotFinishedOrOld
			// by GetSavedLayoutState.
			stateData.HasRemovedItems = (bool)map.GetValueOrDefault(HAS_REMOVED_ITEMS_KEY, true);
			object obj = map.GetValueOrDefault(SCREENSHOT_KEY, string.Empty);
			// The screenshot may be stored as a JSON null, so it is checked before ToString.
			stateData.Screenshot = obj != null ? obj.ToString() : string.Empty;

			return stateData;
		}
		catch (Exception e)
		{
			zalleZo.Error("BaseEditorHelper -> GetBaseEditState", "Error during editor saved state deserialization. e.Message = " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// The key is blanked rather than deleted. HasSavedStateOldKey treats an empty string as no
	/// data.
	/// </summary>
	private static void ResetSavedStateWithOldKey()
	{
		PlayerPrefsManager.SetString(BASE_EDITOR_STATE_KEY, string.Empty);
	}

	internal static void ResetSavedState(string key_suffix)
	{
		ResetSavedStateWithOldKey();
		PlayerPrefsManager.SetString(GetBaseEditorStateKey(key_suffix), string.Empty);
	}

	/// <summary>
	/// Parsing happens in two stages: first the outer record, then its nested map string. A failure
	/// at either stage gives null.
	/// </summary>
	internal static Dictionary<string, object> GetBaseEditStateMap(string key_suffix)
	{
		SaveData baseEditState = GetBaseEditState(key_suffix);

		if (baseEditState == null)
		{
			return null;
		}

		return GetDeserializedMapOfState(baseEditState);
	}

	/// <summary>
	/// Returns null for an empty MapStr or unparsable JSON.
	/// </summary>
	internal static Dictionary<string, object> GetDeserializedMapOfState(SaveData state)
	{
		if (String.IsNullOrEmpty(state.MapStr))
		{
			return null;
		}

		Dictionary<string, object> result = null;
		try
		{
			result = JsonReader.Deserialize<Dictionary<string, object>>(state.MapStr);
		}
		catch (Exception e)
		{
			zalleZo.Error("BaseEditorHelper -> GetDeserializedMapOfState", "Error during editor saved state deserialization. e.Message = " + e.Message);
			result = null;
		}

		return result;
	}

	/// <summary>
	/// The checks run in a fixed order, and the first match decides the result. A locked war target
	/// comes first. Two active slots change nothing unless a war is active or preparing. Identical
	/// non-empty maps and screenshots change nothing. An active target then requires a source whose
	/// LastId equals the current maximum object id and that is neither NotFinishedOrOld nor Empty.
	/// An inactive target passes every check after the first three.
	/// </summary>
	internal static StateCopyingResult ValidateCopying(SaveData stateFrom, SaveData stateTo, bool fromStateSquadWar, bool toStateSquadWar, int lastIdBuilder, int lastIdSquadWar)
	{
		if (LibModel.get.IsInSquad)
		{
			if (toStateSquadWar && stateTo.State == LayoutState.Active)
			{
				if (LibModel.CanNotEditWarBaseAllChecks())
				{
					return StateCopyingResult.toStateIsActiveForWarAndCantEdit;
				}
			}
		}

		SyncData.SquadWarState warState = LibModel.GetWarState();
		if (stateFrom.State == LayoutState.Active && stateTo.State == LayoutState.Active)
		{
			if (!SyncData.WarStateIsActiveOrPreparing(warState))
			{
				return StateCopyingResult.nothingToChange;
			}
		}

		// Both map strings must be non-empty, so two empty slots are not treated as identical.
		if (!String.IsNullOrEmpty(stateFrom.MapStr) && !String.IsNullOrEmpty(stateTo.MapStr) && stateTo.MapStr == stateFrom.MapStr && stateTo.Screenshot == stateFrom.Screenshot)
		{
			return StateCopyingResult.nothingToChange;
		}

		if (stateTo.State == LayoutState.Active)
		{
			if (toStateSquadWar)
			{
				if (warState == SyncData.SquadWarState.active)
				{
					return StateCopyingResult.toStateIsActiveForWarAndCantEdit;
				}
				// LastId is the highest numeric object id in the world map. For example, a source
				// saved at 57 against a current 60 is rejected.
				if (stateFrom.LastId != lastIdSquadWar)
				{
					return StateCopyingResult.toStateIsActiveForWarFromStateIsNotValid;
				}
				if (stateFrom.State == LayoutState.NotFinishedOrOld)
				{
					return StateCopyingResult.toStateIsActiveForWarFromStateIsNotValid;
				}
				if (stateFrom.State == LayoutState.Empty)
				{
					return StateCopyingResult.FromStateIsEmpty;
				}
			}
		}

		if (stateTo.State == LayoutState.Active && !toStateSquadWar)
		{
			if (stateFrom.LastId != lastIdBuilder)
			{
				return StateCopyingResult.toStateIsActiveFromStateIsNotValid;
			}
			if (stateFrom.State == LayoutState.NotFinishedOrOld)
			{
				return StateCopyingResult.toStateIsActiveFromStateIsNotValid;
			}
			if (stateFrom.State == LayoutState.Empty)
			{
				return StateCopyingResult.FromStateIsEmpty;
			}
		}

		return StateCopyingResult.success;
	}

	/// <summary>
	/// Returns the "map" or "map_sw" sub-dictionary of the world data, or null when the model or
	/// its world is missing.
	/// </summary>
	internal static Dictionary<string, object> GetMapDataFromModel(string p1Key)
	{
		if (!LibModel.isInstantinated || LibModel.get.our_world == null)
		{
			return null;
		}

		Dictionary<string, object> mapData = LibModel.get.our_world.GetValueOrDefault(p1Key, null) as Dictionary<string, object>;
		return mapData;
	}

	/// <summary>
	/// Builds a snapshot of the live layout. Keys that are not integers are skipped. LastId is the
	/// largest numeric key, counting non-editable and malformed entries too: keys "12", "40" and
	/// "abc" give 40. Only editable objects are stored, each with deleted set to false. Returns an
	/// empty SaveData rather than null when there is no map.
	/// </summary>
	internal static SaveData GetActiveStateFromModel(string p1Key, bool squadWar)
	{
		SaveData saveData = new SaveData();
		Dictionary<string, object> mapData = GetMapDataFromModel(p1Key);

		if (mapData == null)
		{
			return saveData;
		}

		Dictionary<string, object> resultDict = new Dictionary<string, object>();

		int resultLastId = 0;
		foreach (KeyValuePair<string, object> item in mapData)
		{
			int lastId;
			if (!int.TryParse(item.Key, out lastId))
			{
				continue;
			}

			if (resultLastId < lastId)
			{
				resultLastId = lastId;
			}

			Dictionary<string, object> objData = item.Value as Dictionary<string, object>;

			if (objData == null)
			{
				continue;
			}

			int code = (int)objData.GetValueOrDefault("code", 0);
			if (!MapObject.PositionCanBeEditedByCode(code))
			{
				continue;
			}
			// Whitelisted props are copied when the config flag equals 1 or when this is the war
			// base.
			bool canMoveCustoms = (ConfigConstants.edit_mode_props_builder == 1) ? true : squadWar;
			resultDict[item.Key] = GetDataForSave(objData, false, canMoveCustoms);
		}

		saveData.Map = resultDict;
		saveData.MapStr = JsonWriter.Serialize(resultDict);
		saveData.LastId = resultLastId;
		saveData.IsActive = true;
		saveData.HasRemovedItems = false;
		saveData.State = LayoutState.Active;

		return saveData;
	}

	/// <summary>
	/// Promotes a saved inactive slot to the live base. The slot is rejected if it is already
	/// active, has removed items, has no map, or has a LastId that differs from the model. The
	/// layout that was live is then written back into the slot keyed by currentActiveState.Key.
	/// </summary>
	internal static StateCopyingResult SetActive(SaveData currentActiveState, SaveData newActiveState, bool fromStateSquadWar, bool toStateSquadWar, int lastIdBuilder, int lastIdSquadWar)
	{
		if (currentActiveState == null || newActiveState == null)
		{
			return StateCopyingResult.failed;
		}

		if (newActiveState.State == LayoutState.Active)
		{
			return StateCopyingResult.nothingToChange;
		}

		if (newActiveState.HasRemovedItems || String.IsNullOrEmpty(newActiveState.MapStr))
		{
			return (!toStateSquadWar) ? StateCopyingResult.toIsNotValidToIsBuilder : StateCopyingResult.toIsNotValidToIsSquadWar;
		}

		// The snapshot is taken before the live base changes. GetDataForSave copies the values
		// into new dictionaries, so the snapshot keeps the prior positions.
		SaveData activeStateFromModel = GetActiveStateFromModel(GetWorldMapKey(fromStateSquadWar), fromStateSquadWar);

		if (newActiveState.LastId != activeStateFromModel.LastId)
		{
			return (!toStateSquadWar) ? StateCopyingResult.toIsNotValidToIsBuilder : StateCopyingResult.toIsNotValidToIsSquadWar;
		}

		// One object serves as both source and target. Afterwards its Map and MapStr are cleared
		// and its State is Active.
		SaveToActiveBase(newActiveState, newActiveState, toStateSquadWar);
		SaveState(currentActiveState.Key, activeStateFromModel.Map, activeStateFromModel.LastId, false, false, currentActiveState.Screenshot);

		return StateCopyingResult.success;
	}

	/// <summary>
	/// Active and Empty slots carry no map. Any other slot is reconciled against the model map in
	/// two passes. Pass one adds, drops or replaces entries and collects the cells of fixed
	/// obstacles. Pass two drops stale ids and marks overlapping entries as deleted. LastId,
	/// HasRemovedItems and State are then recomputed.
	/// </summary>
	internal static void FixState(SaveData state, bool squadWar)
	{
		if (state.State == LayoutState.Active || state.State == LayoutState.Empty)
		{
			state.Map = null;
			state.MapStr = string.Empty;
			return;
		}

		string mapKey = GetWorldMapKey(squadWar);
		Dictionary<string, object> mapData = GetMapDataFromModel(mapKey);

		if (mapData == null)
		{
			return;
		}

		// The in-memory Map is reused when present. An empty MapStr yields an empty dictionary, so
		// every editable model object gets added as deleted.
		Dictionary<string, object> resultDict = (state.Map == null) ? null : state.Map;

		if (resultDict == null)
		{
			try
			{
				if (!String.IsNullOrEmpty(state.MapStr))
				{
					resultDict = JsonReader.Deserialize<Dictionary<string, object>>(state.MapStr);
				}
				else
				{
					resultDict = new Dictionary<string, object>();
				}
			}
			catch (Exception e)
			{
				// A slot whose map cannot be parsed is reset to Empty.
				zalleZo.Error("BaseEditorHelper.FixState", "Error during state deserialization. State is " + state.MapStr + " e.Message = " + e.Message);

				state.State = LayoutState.Empty;
				state.Map = null;
				state.MapStr = string.Empty;
				return;
			}
		}

		int resultLastId = 0;
		// Holds every occupied cell: first the cells of fixed obstacles, then the cells of each
		// slot object that is kept.
		List<Int2> centersList = new List<Int2>();

		foreach (KeyValuePair<string, object> item in mapData)
		{
			int lastId;
			if (!int.TryParse(item.Key, out lastId))
			{
				continue;
			}

			if (resultLastId < lastId)
			{
				resultLastId = lastId;
			}

			Dictionary<string, object> objData = item.Value as Dictionary<string, object>;
			if (objData == null)
			{
				continue;
			}

			int code = (int)objData.GetValueOrDefault("code", 0);
			Dictionary<string, object> objInfo = LibProcessor.GetConfigItemByCode(code);

			if (objInfo == null)
			{
				continue;
			}

			int class_id = (int)objInfo.GetValueOrDefault("class_id", 0);

			bool posCanBeEdited = MapObject.PositionCanBeEditedByCode(code);

			// Non-editable obstacles reserve their footprint, so slot objects placed over it are
			// marked deleted in the second pass.
			if (!posCanBeEdited && MapObject.IsObstacle(class_id))
			{
				int x = (int)objData.GetValueOrDefault("x", 0);
				int y = (int)objData.GetValueOrDefault("y", 0);
				Int2 center = new Int2(x, y, true);

				List<Int2> coords = MapObject.GetObjectCoords((int)objInfo.GetValueOrDefault("Width", 1), (int)objInfo.GetValueOrDefault("Height", 1), center);
				centersList.AddRange(coords);
			}

			// For an id present in both maps, a non-editable entry is removed. An editable entry
			// whose class differs, or whose stored value is not a dictionary (class 0), is
			// replaced by model data marked deleted. A stored code with no config item leaves the
			// entry untouched.
			if (resultDict.ContainsKey(item.Key))
			{
				if (!posCanBeEdited)
				{
					resultDict.Remove(item.Key);
				}
				else
				{
					Dictionary<string, object> dataFromState = resultDict[item.Key] as Dictionary<string, object>;
					int codeDataFromState = 0;
					int classIdDataFromState = 0;

					if (dataFromState != null)
					{
						codeDataFromState = (int)dataFromState.GetValueOrDefault("code", 0);

						Dictionary<string, object> objInfoDataFromState = LibProcessor.GetConfigItemByCode(codeDataFromState);
						if (objInfoDataFromState == null)
						{
							continue;
						}
						classIdDataFromState = (int)objInfoDataFromState.GetValueOrDefault("class_id", 0);
					}

					if (class_id != classIdDataFromState)
					{
						bool canMoveCustoms = (ConfigConstants.edit_mode_props_builder == 1) ? true : squadWar;
						resultDict[item.Key] = GetDataForSave(objData, true, canMoveCustoms);
					}
				}
			}
			else
			{
				// Editable objects found only in the model are added as deleted, which makes the
				// slot count as having removed items.
				if (!posCanBeEdited)
				{
					continue;
				}
				bool canMoveCustoms = (ConfigConstants.edit_mode_props_builder == 1) ? true : squadWar;
				resultDict[item.Key] = GetDataForSave(objData, true, canMoveCustoms);
			}
		}

		List<string> itemsToRemove = new List<string>();
		bool hasRemovedItems = false;

		// Entries whose id no longer exists are dropped. Entries that are not dictionaries, have
		// an unknown code, or are flagged deleted (a missing flag counts as true) set
		// hasRemovedItems.
		foreach (KeyValuePair<string, object> item in resultDict)
		{
			if (!mapData.ContainsKey(item.Key))
			{
				// Removal waits until after the loop because a Dictionary cannot be modified while
				// it is being enumerated.
				itemsToRemove.Add(item.Key);
				continue;
			}

			Dictionary<string, object> objData = item.Value as Dictionary<string, object>;
			if (objData == null)
			{
				hasRemovedItems = true;
				continue;
			}

			bool deleted = (bool)objData.GetValueOrDefault("deleted", true);
			// Once set to true, the flag stays true.
			hasRemovedItems = hasRemovedItems ? hasRemovedItems : deleted;

			if (deleted)
			{
				continue;
			}

			int code = (int)objData.GetValueOrDefault("code", 0);
			Dictionary<string, object> objInfo = LibProcessor.GetConfigItemByCode(code);
			if (objInfo == null)
			{
				hasRemovedItems = true;
				continue;
			}

			int x = (int)objData.GetValueOrDefault("x", 0);
			int y = (int)objData.GetValueOrDefault("y", 0);
			List<Int2> coords = MapObject.GetObjectCoords((int)objInfo.GetValueOrDefault("Width", 1), (int)objInfo.GetValueOrDefault("Height", 1), new Int2(x, y, true));

			for (int i = 0; i < coords.Count; i++)
			{
				// If two kept objects overlap, the one enumerated first keeps its cells, and the
				// later one is marked deleted.
				if (centersList.Contains(coords[i]))
				{
					hasRemovedItems = true;
					objData["deleted"] = true;
					deleted = true;
					break;
				}
			}

			if (!deleted)
			{
				centersList.AddRange(coords);
			}
		}

		for (int i = 0; i < itemsToRemove.Count; i++)
		{
			resultDict.Remove(itemsToRemove[i]);
		}

		state.Map = resultDict;
		state.MapStr = JsonWriter.Serialize(resultDict);
		// LastId becomes the model's current maximum, so a reconciled slot always matches the live
		// id range.
		state.LastId = resultLastId;
		state.HasRemovedItems = hasRemovedItems;
		if (state.HasRemovedItems)
		{
			state.State = LayoutState.NotFinishedOrOld;
		}
		else
		{
			state.State = LayoutState.ValidNotActive;
		}
	}

	/// <summary>
	/// Builds a minimal entry with x, y, code and deleted. When checkAllowedProps is set, both
	/// whitelists are configured and the item's class is listed, each whitelisted prop is also
	/// copied as an int (default 0). For example, props "a/b", classes "3/7" and class_id 7 add a
	/// and b.
	/// </summary>
	static Dictionary<string, object> GetDataForSave(Dictionary<string, object> objData, bool deleted, bool checkAllowedProps)
	{
		Dictionary<string, object> resultData = new Dictionary<string, object>() {
							{ "x",  (int)objData.GetValueOrDefault("x", 0) },
							{ "y",  (int)objData.GetValueOrDefault("y", 0) },
							{ "code", (int)objData.GetValueOrDefault("code", 0) },
							{ "deleted", deleted },
						};

		if (checkAllowedProps)
		{
			string[] arrPropNames = null;
			if (!String.IsNullOrEmpty(ConfigConstants.edit_mode_prop_wl))
			{
				arrPropNames = ConfigConstants.edit_mode_prop_wl.Split('/');
			}

			string[] arrClassWl = null;
			if (!String.IsNullOrEmpty(ConfigConstants.edit_mode_classes_wl))
			{
				arrClassWl = ConfigConstants.edit_mode_classes_wl.Split('/');
			}

			int code = (int)objData.GetValueOrDefault("code", 0);
			Dictionary<string, object> mapItem = LibProcessor.GetConfigItemByCode(code);

			if (arrPropNames != null && arrClassWl != null && mapItem != null)
			{
				// The class id is compared as a string because the whitelist is split text.
				string class_id = mapItem.GetValueOrDefault("class_id", string.Empty).ToString();
				if (Array.IndexOf(arrClassWl, class_id) != -1)
				{
					for (int i = 0; i < arrPropNames.Length; i++)
					{
						resultData[arrPropNames[i]] = (int)objData.GetValueOrDefault(arrPropNames[i], 0);
					}
				}
			}
		}
		return resultData;
	}

	/// <summary>
	/// Copies one slot into another after ValidateCopying passes. An active source is first
	/// refreshed from a live snapshot, keeping its key and screenshot, because active slots store
	/// no map. An active target receives the layout through SaveToActiveBase. An inactive target
	/// takes the source values under its own key and is saved.
	/// </summary>
	internal static StateCopyingResult CopyState(SaveData stateFrom, SaveData stateTo, bool fromStateSquadWar, bool toStateSquadWar, int lastIdBuilder, int lastIdSquadWar)
	{
		if (stateFrom == null || stateTo == null)
		{
			return StateCopyingResult.failed;
		}

		StateCopyingResult validateResult = ValidateCopying(stateFrom, stateTo, fromStateSquadWar, toStateSquadWar, lastIdBuilder, lastIdSquadWar);
		if (validateResult != StateCopyingResult.success || validateResult == StateCopyingResult.nothingToChange)
		{
			return validateResult;
		}

		bool fromStateIsActive = stateFrom.State == LayoutState.Active;
		if (fromStateIsActive)
		{
			SaveData activeStateFromModel = GetActiveStateFromModel(GetWorldMapKey(fromStateSquadWar), fromStateSquadWar);
			activeStateFromModel.Key = stateFrom.Key;
			activeStateFromModel.Screenshot = stateFrom.Screenshot;

			stateFrom.CopyValues(activeStateFromModel);
		}

		if (stateFrom == null)
		{
			return StateCopyingResult.FromStateIsEmpty;
		}

		if (stateTo.State == LayoutState.Active)
		{
			SaveToActiveBase(stateFrom, stateTo, toStateSquadWar);
		}
		else
		{
			string toKey = stateTo.Key;
			stateTo.CopyValues(stateFrom);
			stateTo.Key = toKey;
			stateTo.IsActive = false;
			stateTo.State = LayoutState.NotFinishedOrOld;
			stateTo.Screenshot = stateFrom.Screenshot;

			bool squadWarCantBeEdited = LibModel.get.IsInSquad && LibModel.CanNotEditWarBaseAllChecks() && toStateSquadWar;

			// FixState then recomputes Map, LastId, HasRemovedItems and State from the live map.
			// The State chosen here remains only when FixState finds no map data.
			if (!stateTo.HasRemovedItems && !squadWarCantBeEdited)
			{
				if ((toStateSquadWar && stateTo.LastId == lastIdSquadWar) ||
					(!toStateSquadWar && stateTo.LastId == lastIdBuilder))
				{
					stateTo.State = LayoutState.ValidNotActive;
				}
			}

			FixState(stateTo, toStateSquadWar);
			SaveStateMapStringified(stateTo.Key, stateTo.MapStr, stateTo.LastId, false, stateTo.HasRemovedItems, stateTo.Screenshot);
		}

		return validateResult;
	}

	/// <summary>
	/// For each editable model object that has a counterpart in the source map, records the source
	/// position when it differs, plus whitelisted props when props are allowed. Objects missing
	/// from the source are left unchanged. The target then becomes Active with no stored map and is
	/// saved.
	/// </summary>
	private static void SaveToActiveBase(SaveData stateFrom, SaveData stateTo, bool toStateSquadWar)
	{
		if (stateFrom == null || string.IsNullOrEmpty(stateFrom.MapStr) || stateTo == null)
		{
			return;
		}

		string mapKey = GetWorldMapKey(toStateSquadWar);
		Dictionary<string, object> mapData = GetMapDataFromModel(mapKey);

		if (mapData == null)
		{
			return;
		}

		// The parsed map is cached on the source so that a later call skips re-parsing.
		Dictionary<string, object> dataInMap = (stateFrom.Map != null) ? stateFrom.Map : GetDeserializedMapOfState(stateFrom);
		stateFrom.Map = dataInMap;

        string[] arrPropNames = null;
		if (!String.IsNullOrEmpty(ConfigConstants.edit_mode_prop_wl))
		{
			arrPropNames = ConfigConstants.edit_mode_prop_wl.Split('/');
		}

		string[] arrClassWl = null;
		if (!String.IsNullOrEmpty(ConfigConstants.edit_mode_classes_wl))
		{
			arrClassWl = ConfigConstants.edit_mode_classes_wl.Split('/');
		}

		int resultLastId = 0;
        var diffMap = new Dictionary<int, Dictionary<string, int>>();
		foreach (KeyValuePair<string, object> item in mapData)
		{
			int lastId;
			if (!int.TryParse(item.Key, out lastId))
			{
				continue;
			}

			if (resultLastId < lastId)
			{
				resultLastId = lastId;
			}

			Dictionary<string, object> objData = item.Value as Dictionary<string, object>;

			if (objData == null)
			{
				continue;
			}

			int code = (int)objData.GetValueOrDefault("code", 0);
			if (!MapObject.PositionCanBeEditedByCode(code))
			{
				continue;
			}

			int x = (int)objData.GetValueOrDefault("x", 0);
			int y = (int)objData.GetValueOrDefault("y", 0);
			int codeObjData = (int)objData.GetValueOrDefault("code", 0);
            Dictionary<string, object> mapItem = LibProcessor.GetConfigItemByCode(codeObjData);

			Dictionary<string, object> objDataFrom = dataInMap.GetValueOrDefault(item.Key, null) as Dictionary<string, object>;
			if (objDataFrom == null)
			{
				continue;
			}
			int xFrom = (int)objDataFrom.GetValueOrDefault("x", 0);
			int yFrom = (int)objDataFrom.GetValueOrDefault("y", 0);

            Dictionary<string, int> diff = null;
			if (x != xFrom || y != yFrom)
			{
				// The diff carries the source coordinates, which are the new positions. A model
				// position of (4, 9) and a source position of (6, 9) give {"x":6,"y":9}.
				diff = new Dictionary<string, int> {{ "x", xFrom }, { "y", yFrom }};
			}

            if (ConfigConstants.edit_mode_props_builder == 1 || toStateSquadWar)
			{
				if (arrPropNames != null && arrClassWl != null && mapItem != null)
				{
					string class_id = mapItem.GetValueOrDefault("class_id", string.Empty).ToString();
					if (Array.IndexOf(arrClassWl, class_id) != -1)
					{
						for (int i = 0; i < arrPropNames.Length; i++)
						{
							// Whitelisted props alone also create a diff, so such objects are
							// included even when they have not moved.
							if (diff == null)
							{
								diff = new Dictionary<string, int>();
							}
							diff[arrPropNames[i]] = (int)objDataFrom.GetValueOrDefault(arrPropNames[i], 0);
						}
					}
				}
			}
            if (diff != null)
            {
                diffMap[lastId] = diff;
            }
		}

        // The diff is keyed by numeric object id and sent with the server time. The action type
        // depends on whether the target is the war base.
        if (diffMap.Count > 0)
        {
            ActionBase action;
            if (toStateSquadWar)
            {
                action = new ApplySquadWarBaseEditAction(diffMap, MonoSingleton<SyncQueue>.get.serverTimeSec);
            }
            else
            {
                action = new ApplyBaseEditAction(diffMap, MonoSingleton<SyncQueue>.get.serverTimeSec);
            }
            action.Execute(false, true, true, true);
        }

		// An active slot keeps no map. GetActiveStateFromModel rebuilds it from the live world
		// when it is needed.
		stateTo.Map = null;
		stateTo.MapStr = null;
		stateTo.LastId = resultLastId;
		stateTo.IsActive = true;
		stateTo.HasRemovedItems = false;
		stateTo.State = LayoutState.Active;
		stateTo.Screenshot = stateFrom.Screenshot;

		SaveStateBySaveData(stateTo);
	}

	/// <summary>
	/// Selects the sub-dictionary of our_world that holds the builder base or the war base.
	/// </summary>
	static string GetWorldMapKey(bool squadWar)
	{
		return squadWar ? "map_sw" : "map";
	}

	internal static void SaveStateBySaveData(SaveData state)
	{
		SaveState(state.Key, state.Map, state.LastId, state.IsActive, state.HasRemovedItems, state.Screenshot);
	}

	/// <summary>
	/// A null map is stored as an empty string, which GetDeserializedMapOfState later reads back as
	/// null.
	/// </summary>
	internal static void SaveState(string keySuffix, Dictionary<string, object> map, int lastId, bool isActive, bool hasRemovedItems, string screenshot)
	{
		string result = (map == null) ? string.Empty : JsonWriter.Serialize(map);
		SaveStateMapStringified(keySuffix, result, lastId, isActive, hasRemovedItems, screenshot);
	}

	/// <summary>
	/// Writes the outer record. The map stays a pre-serialized string, so it ends up as a JSON
	/// string nested inside JSON.
	/// </summary>
	internal static void SaveStateMapStringified(string keySuffix, string map, int lastId, bool isActive, bool hasRemovedItems, string screenshot)
	{
		Dictionary<string, object> resultDict = new Dictionary<string, object>();
		resultDict[BASE_EDITOR_STATE_KEY] = map;
		resultDict[LAST_ID_KEY] = lastId;
		resultDict[IS_ACTIVE_KEY] = isActive;
		resultDict[HAS_REMOVED_ITEMS_KEY] = hasRemovedItems;
		resultDict[SCREENSHOT_KEY] = screenshot;

		SaveBaseEditState(resultDict, keySuffix);
	}

	/// <summary>
	/// State is derived in priority order: Active; then NotFinishedOrOld for removed items or a
	/// LastId that differs from the id of the chosen mode; otherwise ValidNotActive. A missing
	/// record gives SaveData.CreateEmpty.
	/// </summary>
	internal static SaveData GetSavedLayoutState(string keySuffix, int lastId, int lastIdSquadWarId, bool squadWar)
	{
		SaveData savedData = GetBaseEditState(keySuffix);

		if (savedData != null)
		{
			if (savedData.IsActive)
			{
				savedData.State = LayoutState.Active;
			}
			else if (savedData.HasRemovedItems)
			{
				savedData.State = LayoutState.NotFinishedOrOld;
			}
			else if (squadWar && savedData.LastId != lastIdSquadWarId)
			{
				savedData.State = LayoutState.NotFinishedOrOld;
			}
			else if (!squadWar && savedData.LastId != lastId)
			{
				savedData.State = LayoutState.NotFinishedOrOld;
			}
			else
			{
				savedData.State = LayoutState.ValidNotActive;
			}
		}
		else
		{
			savedData = SaveData.CreateEmpty(keySuffix);
		}
		return savedData;
	}

	/// <summary>
	/// The builder slot is converted first. When that call read legacy data, its save blanks the
	/// legacy key, so the war call cannot pick up the same data again.
	/// </summary>
	internal static void ConverOldData(string defaultNewBuilderKey, string defaultNewSquadWarKey)
	{
		ConvertOldDataInternal(string.Empty, defaultNewBuilderKey);
		ConvertOldDataInternal(EDITOR_SQUAD_WAR_DEFAULT_SUFFIX, defaultNewSquadWarKey);
	}

	/// <summary>
	/// A converted record keeps only the map string and is saved as inactive with removed items. It
	/// therefore loads as NotFinishedOrOld, with LastId 0 and an empty screenshot.
	/// </summary>
	private static void ConvertOldDataInternal(string keySuffix,  string defaultKey)
	{
		if (!HasSavedState(keySuffix))
		{
			return;
		}

		SaveData oldData = GetBaseEditState(keySuffix);
		if (oldData != null)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			result[BASE_EDITOR_STATE_KEY] = oldData.MapStr;
			result[IS_ACTIVE_KEY] = false;
			result[HAS_REMOVED_ITEMS_KEY] = true;
			SaveBaseEditState(result, defaultKey);
		}
	}

	/// <summary>
	/// Loads a camera prefab and renders each of its cameras into one render texture. The pixels
	/// are read into an RGB24 texture, the JPG bytes are stored on the state, and the hidden
	/// objects are switched back on. Returns null when the prefab or its cameras are missing.
	/// </summary>
	public static Texture2D MakeBaseScreenshot(SaveData state, MapView view)
	{
		UnityEngine.Object resource = Resources.Load("UIPrefabs/BaseSnapshotCamera");
		if (resource == null)
		{
			return null;
		}

		GameObject k = UnityEngine.Object.Instantiate(resource, Vector3.zero, Quaternion.identity) as GameObject;
		if (k == null)
		{
			return null;
		}

		Camera[] cams = k.GetComponentsInChildren<Camera>();
		// Nothing has been hidden yet, so only the instantiated prefab needs to be destroyed.
		if (cams == null || cams.Length == 0)
		{
			UnityEngine.Object.Destroy(k);
			return null;
		}

		var unactiveForScreenshotObjects = new List<GameObject>();

		// Objects are hidden before rendering. The map border is not added to the list, so it is
		// not switched back on here.
		SwitchOffUnactiveForScreenshotObjects(view, unactiveForScreenshotObjects);
		SwitchOffMapBorder(view);
		SwitchOffSelection(view, unactiveForScreenshotObjects);

		int width = BaseScreenshotWidth;
		int height = BaseScreenshotHeight;

		RenderTexture rt = new RenderTexture(width, height, 16, RenderTextureFormat.Default);

		// All cameras draw into the same texture in array order, so later cameras draw over
		// earlier ones.
		foreach (var c in cams)
		{
			c.targetTexture = rt;
			c.Render ();
			c.targetTexture = null;
		}

		UnityEngine.Object.Destroy(k);

		// ReadPixels reads from RenderTexture.active, so the active texture is swapped for the
		// read and then restored.
		RenderTexture old = RenderTexture.active;
		RenderTexture.active = rt;

		Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
		screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		screenShot.Apply();

		RenderTexture.active = old;

		UnityEngine.Object.Destroy(rt);
		if (state != null)
		{
			// The JPG bytes are stored in their JSON-serialized form, which GetBaseEditState reads
			// back as a string.
			state.Screenshot = JsonWriter.Serialize(screenShot.EncodeToJPG());
		}

		SwitchOnUnactiveForScreenshotObjects(unactiveForScreenshotObjects);
		unactiveForScreenshotObjects = null;

		return screenShot;
	}

	/// <summary>
	/// Hides the selection plane of the select tool only when it is active, and records it for
	/// restoring.
	/// </summary>
	private static void SwitchOffSelection(MapView view, List<GameObject> unactiveForScreenshotObjects)
	{
		if (view == null || view.ActiveTool == null)
		{
			return;
		}

		SelectObjectTool s = view.ActiveTool.FindToolInHierarchy<SelectObjectTool>();

		if (s != null && s.ObjectSelectionPlane != null)
		{
			if (s.ObjectSelectionPlane.Selection != null && s.ObjectSelectionPlane.Selection.activeSelf)
			{
				s.ObjectSelectionPlane.Selection.SetActive(false);
				unactiveForScreenshotObjects.Add(s.ObjectSelectionPlane.Selection);
			}
		}
	}

	private static void SwitchOffMapBorder(MapView view)
	{
		if (view == null)
		{
			return;
		}
		view.HideMeshOfUnavailableCells();
	}

	/// <summary>
	/// Hides the active GameObjects of non-editable map objects and records them, so that only
	/// objects this code switched off are switched back on.
	/// </summary>
	private static void SwitchOffUnactiveForScreenshotObjects(MapView view, List<GameObject> unactiveForScreenshotObjects)
	{
		if (view == null)
		{
			return;
		}

		foreach (KeyValuePair<int, MapObject> item in view.MapObjectsGeneral)
		{
			if (!item.Value.PositionCanBeEdited() && item.Value.GameObject != null)
			{
				if (item.Value.GameObject.activeSelf)
				{
					item.Value.GameObject.SetActive(false);
					unactiveForScreenshotObjects.Add(item.Value.GameObject);
				}
			}
		}
	}

	/// <summary>
	/// Re-enables the recorded objects and clears the list.
	/// </summary>
	private static void SwitchOnUnactiveForScreenshotObjects(List<GameObject> unactiveForScreenshotObjects)
	{
		foreach (GameObject go in unactiveForScreenshotObjects)
		{
			go.SetActive(true);
		}

		unactiveForScreenshotObjects.Clear();
	}
}
