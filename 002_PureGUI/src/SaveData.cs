/*
 * Holds one saved layout: the map as a dictionary and as a string, the last id, flags, a key, the
 * layout state and a screenshot. CopyValues assigns each field, so afterwards both objects refer
 * to the same Map dictionary. CreateEmpty builds a placeholder whose State is Empty, with no map,
 * an id of zero and HasRemovedItems set to true.
 */
using UnityEngine;
using System.Collections.Generic;


/**
 * Stores structured save data
 */
public class SaveData
{
	public Dictionary<string, System.Object> Map;
	public string MapStr;
	public int LastId;
	public bool HasRemovedItems;
	public bool IsActive;

	public string Key;
	public LayoutState State;
	public string Screenshot = System.String.Empty;

	public SaveData ()
	{

	}

	/// <summary>
	/// Key and State are not set here and keep their defaults.
	/// </summary>
	public SaveData (string mapStr, int lastId, bool hasRemovedItems, bool isActive, Dictionary<string, System.Object> map, string screenshot)
	{
		this.Map = map;
		this.MapStr = mapStr;
		this.LastId = lastId;
		this.HasRemovedItems = hasRemovedItems;
		this.IsActive = isActive;
		this.Screenshot = screenshot;
	}

	internal void CopyValues(SaveData copyFrom)
	{
		Map = copyFrom.Map;
		MapStr = copyFrom.MapStr;
		LastId = copyFrom.LastId;
		HasRemovedItems = copyFrom.HasRemovedItems;
		IsActive = copyFrom.IsActive;

		Key = copyFrom.Key;
		State = copyFrom.State;
		Screenshot = copyFrom.Screenshot;
	}

	internal static SaveData CreateEmpty(string key)
	{
		SaveData ret = new SaveData(null, 0, true, false, null, null);
		ret.State = LayoutState.Empty;
		ret.Key = key;

		return ret;
    }
}
