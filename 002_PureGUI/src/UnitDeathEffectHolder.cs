/*
 * Asset data for unit death effects. Each unit class has its incineration materials and a list of
 * per-animation entries giving the start delay, incineration length and an effect prefab with its
 * duration. UnitDeathEffectMgr indexes these by ClassID and AnimationName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "UnitDeathEffectHolder", menuName = "UnitDeathEffectHolder", order = 320)]
public class UnitDeathEffectHolder : ScriptableObject
{
	[Serializable]
	public class UnitClassDeathEffectDesc
	{
		public int ClassID;
		public List<UnitDeathEffectDesc> ElementsList;
		public Material IncinerationMaterial;
		/// <summary>
		/// When this is set, renderers whose main texture matches this material's main texture use
		/// it, and the other renderers use IncinerationMaterial.
		/// </summary>
		public Material IncinerationMaterial_second;
	}


	[Serializable]
	public class UnitDeathEffectDesc
	{
		public string AnimationName;

		public float IncinerationStartDelay;
		public float IncinerationTimeLength;

		public string EffectPrefabName;
		public float EffectPrefabTimelength;
	}

	public List<UnitClassDeathEffectDesc> ElementsList;
}
