/*
 * Loads the UniversalDamageHolder prefab once in OnMgrCreated and indexes its arrays into
 * dictionaries: building setups by code and by class ID, damage amplification by class ID, and
 * flash shader variants by source shader. The create methods add damage view components to an
 * object's GameObject. The building version picks its setup by code first, then by class ID, then
 * falls back to the holder's standard setup. GetAmpByCode turns a code into a class ID and falls
 * back to the standard amplification.
 */
using System.Collections.Generic;
using UnityEngine;

public class UniversalDamageMgr : SubsystemMgrBase<UniversalDamageMgr>
{
	private UniversalDamageHolder m_damageHolder;
	private Dictionary<int, UniversalDamageHolder.UniversalDamageBuildingSetup> m_specialBuildingSetupByCodeDictionary;
	private Dictionary<int, UniversalDamageHolder.UniversalDamageBuildingSetup> m_specialBuildingSetupByClassIDDictionary;
	private Dictionary<int, float> m_specialDamageAmplByClassIDDictionary;

	private Dictionary<Shader, Shader> m_flashShaderPairDictionary;

	public override void OnMgrCreated ()
	{
		GameObject	go = ResourcesManager.FindPrefabForOtherObj("UniversalDamageHolder", "1");
		m_damageHolder = go.GetComponent<UniversalDamageHolder>();

		// Without the holder component, none of the dictionaries is built and they stay null.
		if (m_damageHolder != null)
		{
			var	specialBuildingSetupByCode = m_damageHolder.SpecialBuildingSetupByCodeArray;
			m_specialBuildingSetupByCodeDictionary = new Dictionary<int, UniversalDamageHolder.UniversalDamageBuildingSetup>(specialBuildingSetupByCode.Length);
			for (int i = 0; i < specialBuildingSetupByCode.Length; i++)
			{
				UniversalDamageHolder.UniversalDamageBuildingSetup setup = specialBuildingSetupByCode[i];
				// Dictionary.Add throws if two setups share a code.
				m_specialBuildingSetupByCodeDictionary.Add(setup.Code, setup);
			}

			var	specialBuildingSetupByClassID = m_damageHolder.SpecialBuildingSetupByClassIDArray;
			m_specialBuildingSetupByClassIDDictionary = new Dictionary<int, UniversalDamageHolder.UniversalDamageBuildingSetup>(specialBuildingSetupByClassID.Length);
			for (int i = 0; i < specialBuildingSetupByClassID.Length; i++)
			{
				UniversalDamageHolder.UniversalDamageBuildingSetup setup = specialBuildingSetupByClassID[i];
				// This array is keyed by its entries' Code field, but the lookup uses ClassId, so
				// here Code is matched against class IDs.
				m_specialBuildingSetupByClassIDDictionary.Add(setup.Code, setup);
			}

			var	specialDamageAmplByClassID = m_damageHolder.SpecialDamageAmpSetupByClassIDArray;
			m_specialDamageAmplByClassIDDictionary = new Dictionary<int, float>();
			for (int i = 0; i < specialDamageAmplByClassID.Length; i++)
			{
				UniversalDamageHolder.UniversalDamageAmpSetup setup = specialDamageAmplByClassID[i];
				m_specialDamageAmplByClassIDDictionary.Add(setup.Code, setup.DamageAmp);
			}

			var flashShaderPair = m_damageHolder.FlashShaderPairArray;
			m_flashShaderPairDictionary = new Dictionary<Shader, Shader>();
			for (int i = 0; i < flashShaderPair.Length; i++)
			{
				UniversalDamageHolder.FlashShaderPair pair = flashShaderPair[i];
				// Maps each source shader to its flash variant; a repeated source shader makes Add
				// throw.
				m_flashShaderPairDictionary.Add(pair.SourceShader, pair.FlashVariantShader);
			}
		}
	}

	/// <summary>
	/// Returns null when the object has no GameObject. A setup matched by code wins even when a
	/// setup for the class also exists.
	/// </summary>
	public UniversalDamageViewControllerForBuilding	CreateUniversalDamageViewControllerForBuilding(BattleMapObject in_object)
	{
		UniversalDamageViewControllerForBuilding ctrl = null;

		GameObject go = in_object.GameObject;
		if (go != null)
		{
			ctrl = go.AddComponent<UniversalDamageViewControllerForBuilding>();

			UniversalDamageHolder.UniversalDamageBuildingSetup	setup =null;
			//first check for special setup by code
			if (!m_specialBuildingSetupByCodeDictionary.TryGetValue(in_object.Code, out setup))
			{
				//check for special by class
				if ( !m_specialBuildingSetupByClassIDDictionary.TryGetValue(in_object.ClassId, out setup))
				{
					//use sandard setup
					setup = m_damageHolder.StandartBuildingSetup;
				}
			}

			ctrl.Setup = setup;
		}
		return ctrl;
	}

	public UniversalDamageViewControllerForUnit CreateUniversalDamageViewControllerForUnit(BattleMapObject in_object)
	{
		UniversalDamageViewControllerForUnit ctrl = null;

		GameObject go = in_object.GameObject;
		if (go != null)
		{
			// Unlike the building controller, the unit controller gets no setup assigned here.
			ctrl = go.AddComponent<UniversalDamageViewControllerForUnit>();
		}
		return ctrl;
	}

	public float GetAmpByCode(int in_code)
	{
		// The code is turned into a class ID first, so all codes of one class share one
		// amplification value.
		int classID = LibProcessor.UnitClassByCode(in_code);
		float ampValue;
		if (!m_specialDamageAmplByClassIDDictionary.TryGetValue(classID, out ampValue))
		{
			ampValue = m_damageHolder.StandartDamageAmp;
		}

		return ampValue;
	}

	public UniversalDamageHolder GetHolder()
	{
		return m_damageHolder;
	}

	/// <summary>
	/// Returns the stored dictionary itself, so changes made by callers affect this manager.
	/// </summary>
	public Dictionary<Shader, Shader>	GetFlashShaderPairDictionary()
	{
		return m_flashShaderPairDictionary;
	}
}
