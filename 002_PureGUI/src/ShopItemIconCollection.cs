/*
 * Caches one instantiated icon object per item code. Load returns the cached object if present;
 * otherwise it finds a prefab by category, instantiates it and stores it. Unload only deactivates
 * and unparents an object, leaving it in the cache, and HideIcons deactivates every cached icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopItemIconCollection : MonoSingleton<ShopItemIconCollection>
{
	private Dictionary<string, GameObject> icons = new Dictionary<string, GameObject>();
	
	public void Unload(GameObject obj)
	{
		if (obj == null) return;

		obj.SetActive(false);

		// Passing false moves the object to the scene root keeping its local values rather than
		// its world position.
		obj.transform.SetParent(null, false);
	}
	
	public GameObject Load(string code, ShopCategory category, string version = "1")
	{
		GameObject obj = null;
		
		// The cache is keyed by code only, so a later call with another category or version
		// returns the first object.
		if (icons.TryGetValue(code, out obj))
		{
			return obj;
		}

		GameObject prefab = null;
		
		switch (category) 
		{					
		case ShopCategory.Decorations:
			prefab = ResourcesManager.FindPrefabForDecorObj(code, version);						
			break;		
		case ShopCategory.Shield:
		case ShopCategory.FoodUpgrades:		
			prefab = ResourcesManager.FindPrefabForOtherObj(code, version);				
			break;					
		default:		
			prefab = ResourcesManager.FindPrefabForShopItemObj(code, version);
			// Other categories fall back to the general object lookup.
			if(prefab == null)
			{
				prefab = ResourcesManager.FindPrefabForObject(code, version);
			}
			break;
		}
		
		if (prefab == null)
		{
			// Failures are not cached, so a later call searches again.
			return null;
		}
		
		var lod = prefab.GetComponent<LODScript>();
		
		if (lod != null)
		{
			// For prefabs with an LODScript, the copy is also prepared for GUI rendering.
			obj = UnityEngine.Object.Instantiate(lod.gameObject) as GameObject;
			FormUtility.PrepareForGuiRenderer(obj, null, false);
		}
		else
		{
			obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
		}

		icons.Add(code, obj);
		
		return obj;
	}
	
	public void HideIcons() 
	{		
		foreach(KeyValuePair<string, GameObject> kv in icons) 
		{			
			if (kv.Value != null)
			{
				kv.Value.SetActive(false);
			}
		}
	}
	
	public void Clear()
	{
	}
}
