/*
 * Static switches and helpers that battle debug code reads: two boolean flags, a set of unit class
 * ids whose paths should be shown, and wrappers that take a marker cube or a bubble from the
 * shared object pool and hand it back. Each Release method passes the same key strings and prefab
 * type as its matching Request method, so objects should be released through the pair they came
 * from.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


public class BattleVisualDebugHelper {

	#region DamageFlags
	public static bool DamageAndHP = false;
	#endregion

	#region TurretDebug
	public static bool ShowTurretTarget = false;


	#endregion

	#region unit path

	/// <summary>
	/// Used as a set: AddUnitToShowPath skips ids already present, so an id is stored at most once
	/// and one RemoveUnit call clears it.
	/// </summary>
	private static List<int> UnitsForPath = new List<int>();


	public static void AddUnitToShowPath(int classId)
	{
		if(!UnitsForPath.Contains(classId))
		{
			UnitsForPath.Add(classId);
		}
	}

	public static void RemoveUnit(int classId)
	{
		UnitsForPath.Remove(classId);
	}

	public static bool PathEnabledForUnit(int classId)
	{
		return UnitsForPath.Contains(classId);
	}

	#endregion

	#region prefabRequests
	public static GameObject RequestDefaultCube(Vector3 pos)
	{
		ObjectPrefabType pt = ObjectPrefabType.MapObject;
		return ObjectsPool.instance.request_obj_instance("7777777","1",pos,Quaternion.identity,pt);
	}

	public static void ReleaseDefaultCube(GameObject item)
	{
		if(item == null)
		{
			return;
		}	
		ObjectPrefabType pt = ObjectPrefabType.MapObject;
		ObjectsPool.instance.disable_obj(item,"7777777","1",pt);
	}

	public static GameObject RequestDefaultBubbleAndSetup(Vector3 pos,Transform objTransform)
	{
		ObjectPrefabType pt = ObjectPrefabType.Bubble;
		GameObject go =  ObjectsPool.instance.request_obj_instance("800002","1",pos,Quaternion.identity,pt);
		// A null from the pool is passed straight back, skipping the bubble setup below.
		if(go == null)
		{
			return null;
		}
		BubblesRotation bubble = go.GetComponent<BubblesRotation>();
		bubble.no_obj_transform_position = pos;
		bubble.obj_transform = objTransform;
		bubble.bubble_offset = new Vector3(0,2,0);
		UIFormManager.Instance.AttachBubble(go,"MainBubbles");
		return go;
	}
	public static void ReleaseDefaultBubble(GameObject item)
	{
		if(item == null)
		{
			return;
		}	
		ObjectPrefabType pt = ObjectPrefabType.Bubble;
		ObjectsPool.instance.disable_obj(item,"800002","1",pt);
	}

	public static void UpdateHint(GameObject item,string val)
	{
		if(item == null)
		{
			return;
		}	

		// Objects without a HintBubble component are left unchanged.
		HintBubble bubble = item.GetComponent<HintBubble>();
		if(bubble == null)
		{
			return;
		}
		bubble.UpdateHint(val);
	}
	#endregion
}
