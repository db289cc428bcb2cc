/*
 * Plays a dissolve effect on dying units. ApplyUnitDeathEffect looks up the unit's class ID and
 * then the animation name in tables built once from the asset, starts a shared update job if none
 * is running, and adds a worker. Each worker waits out the start delay, asks
 * GameObjectMaterialSwitchMgr to swap the unit's renderers to incineration materials, requests the
 * effect prefab, then drives _IncinerationLevel through a property block until done. Finished
 * workers stay in the set as no-ops until ClearUnitFromDeathEffect removes them; it restores the
 * materials and kills the job once the set is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class UnitDeathEffectMgr : SubsystemMgrBase<UnitDeathEffectMgr>
{
	/// <summary>
	/// Holds one class's descriptor plus its effects indexed by animation name.
	/// </summary>
	class UnitClassDeathEffect
	{
		public UnitDeathEffectHolder.UnitClassDeathEffectDesc		m_classDesc;
		public Dictionary<string, UnitDeathEffectHolder.UnitDeathEffectDesc>	m_DeathEffectDescByAnimationDictionary 
			= new Dictionary<string, UnitDeathEffectHolder.UnitDeathEffectDesc>();
	}

	class UnitDeathEffectWorker
	{
		enum UNIT_DEATH_EFFECT_STATE_ENUM : int
		{
			WAIT = 0,
			INCINERATION = 1,
			DONE = 2,
		}

		/// <summary>
		/// Shared by all workers; the shader property ID is looked up on the first
		/// SetupIncinerationMaterials call.
		/// </summary>
		static private bool s_shaderPropsInit;
		
		/// <summary>
		/// A weak reference, so the worker does not keep the unit alive; every use checks for a
		/// null Target.
		/// </summary>
		public System.WeakReference m_UnitGameObjectWptr;

		private UnitDeathEffectHolder.UnitClassDeathEffectDesc	m_descByClass;
		private UnitDeathEffectHolder.UnitDeathEffectDesc	m_desc;

		private UNIT_DEATH_EFFECT_STATE_ENUM		m_state;
		private float								m_curentStateTime;

		private MaterialPropertyBlock				m_MPB;
		private GameObjectMaterialSwitchMgr.EffectChangeHolder[]		m_holderArray;

		public UnitDeathEffectWorker(Unit in_unit, UnitDeathEffectHolder.UnitClassDeathEffectDesc in_descByClass, UnitDeathEffectHolder.UnitDeathEffectDesc in_desc)
		{
			// The delay and length are summed and scaled by 1000 before being added to Now():
			// delay 0.5 and length 1.5 give Now() + 2000.
			long state_lifetime = GameObjectState.Now() + (long)((in_desc.IncinerationStartDelay + in_desc.IncinerationTimeLength) * 1000);
			in_unit.SetDestroyActiveTill(state_lifetime);

			m_UnitGameObjectWptr = new System.WeakReference(in_unit);
			m_descByClass = in_descByClass;
			m_desc = in_desc;
		}

		/// <summary>
		/// Stays -1 until the first incineration setup.
		/// </summary>
		static private int s_ashLevelPropID = -1;

		public void	Stop()
		{
			RestoreBaseMaterials();
		}

		/// <summary>
		/// Steps through WAIT, INCINERATION and DONE; once DONE, every call returns at once.
		/// </summary>
		public void	Update(float in_dt)
		{
			if (m_state == UNIT_DEATH_EFFECT_STATE_ENUM.DONE)
				return ;

			m_curentStateTime += in_dt;

			switch (m_state)
			{
				case UNIT_DEATH_EFFECT_STATE_ENUM.WAIT:
					if (m_curentStateTime > m_desc.IncinerationStartDelay)
					{
						// The overshoot carries into the next state: with a delay of 1.0 and 1.03
						// elapsed, incineration starts 0.03 in.
						m_curentStateTime -= m_desc.IncinerationStartDelay;
						m_state = UNIT_DEATH_EFFECT_STATE_ENUM.INCINERATION;

						SetupIncinerationMaterials();

						Unit unitMapObject = m_UnitGameObjectWptr.Target as Unit;
						if (unitMapObject != null)
						{

							Transform	tr = unitMapObject.BasicTransform;
							if (tr)
							{
								ObjectsPool.instance.request_effect_instantiation(
									m_desc.EffectPrefabName,
									"1",
									tr.position,
									tr.localRotation,
									unitMapObject.ObjectId,
									null,
									string.Empty,	//in_sound_to_play,
									m_desc.EffectPrefabTimelength,//in_effect_duration,
									false,	//in_on_path,
									false	//in_attach_after_effect
								);
							}
						}

						// Re-enters with zero dt to set the first incineration value at once; the
						// strictly-greater check means the carried time is above 0, so an
						// IncinerationTimeLength of 0 goes straight to DONE without dividing.
						Update(0f);
					}
					break;
				case UNIT_DEATH_EFFECT_STATE_ENUM.INCINERATION:
					if (m_curentStateTime > m_desc.IncinerationTimeLength)
					{
						m_state = UNIT_DEATH_EFFECT_STATE_ENUM.DONE;
						SetIncinerationValue(1f);
					}
					else
					{
						// Example: 0.75 elapsed of a 1.5 length gives 0.5.
						SetIncinerationValue(m_curentStateTime/m_desc.IncinerationTimeLength);
					}
					break;
			}
		}

		private void SetupIncinerationMaterials()
		{
			if (!s_shaderPropsInit)
			{
				s_shaderPropsInit = true;
				s_ashLevelPropID = Shader.PropertyToID("_IncinerationLevel");
			}

			Unit unitMapObject = m_UnitGameObjectWptr.Target as Unit;

			if (unitMapObject != null)
			{
				GameObject unitGO = unitMapObject.GameObject;
				// Any damage view controller on the unit is cleared before the incineration
				// materials are installed.
				ReleaseDamageControllerMaterials(unitGO);

				var changes = SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.SetupMaterialEffectToGameObject(unitGO, GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM.INCINERATION, false);
				// With no changes, m_holderArray stays null and SetIncinerationValue does nothing.
				if (changes != null  && changes.Count > 0)
				{
					m_MPB = new MaterialPropertyBlock();
					m_holderArray = new GameObjectMaterialSwitchMgr.EffectChangeHolder[changes.Count];
					changes.CopyTo(m_holderArray);
					//assign materials and save holders only for a particular renderer
					if (m_descByClass.IncinerationMaterial_second != null)
					{
						for (int i = 0; i < m_holderArray.Length; i++)
						{
							var renderer = m_holderArray[i].renderer;
							if (renderer.sharedMaterial.mainTexture == m_descByClass.IncinerationMaterial_second.mainTexture)
							{
								renderer.sharedMaterial = m_descByClass.IncinerationMaterial_second;
							}
							else
							{
								renderer.sharedMaterial = m_descByClass.IncinerationMaterial;
							}


						}
					}
					else
					{
						for (int i = 0; i < m_holderArray.Length; i++)
						{
							m_holderArray[i].renderer.sharedMaterial = m_descByClass.IncinerationMaterial;
						}
					}
					
				}
			}
		}

		private void ReleaseDamageControllerMaterials(GameObject in_go)
		{
			UniversalDamageViewControllerBase ctrl = in_go.GetComponent<UniversalDamageViewControllerBase>();
			if (ctrl != null)
			{
				ctrl.Clear();
			}
		}


		/// <summary>
		/// Dropping the holders first makes later SetIncinerationValue calls no-ops; the switch
		/// manager is asked to remove the effect only while the unit and its GameObject still
		/// exist.
		/// </summary>
		private void RestoreBaseMaterials()
		{
			m_MPB = null;
			m_holderArray = null;

			Unit unitMapObject = m_UnitGameObjectWptr.Target as Unit;
			if (unitMapObject != null)
			{
				GameObject unitGO = unitMapObject.GameObject;
				if (unitGO != null)
				{
					SubsystemMgrBase<GameObjectMaterialSwitchMgr>.instance.RemoveEffectMaterialFromGameObject(unitGO, GameObjectMaterialSwitchMgr.EFFECT_TYPE_ENUM.INCINERATION);
				}
			}
		}

		private void SetIncinerationValue(float in_value)
		{
			if (m_holderArray != null)
			{
				// Maps 0 to 1 onto -0.3 to 1: an input of 0.5 gives 0.35. One block is shared by
				// every renderer.
				in_value = Mathf.Lerp(-0.3f,1f, in_value);
				m_MPB.SetFloat(s_ashLevelPropID, in_value);
				for (int i = 0; i < m_holderArray.Length; i++)
				{
					m_holderArray[i].renderer.SetPropertyBlock(m_MPB);
				}
			}
		}

	}

	/// <summary>
	/// Filled only by FillUnitDeathEffectMap; keyed by unit class ID.
	/// </summary>
	private Dictionary<int, UnitClassDeathEffect>	m_unitDeathEffectDescDictionary = new Dictionary<int, UnitClassDeathEffect>();


	private HashSet<UnitDeathEffectWorker>		m_UnitDeathEffectWorkerSet = new HashSet<UnitDeathEffectWorker>();
	/// <summary>
	/// Null while no job runs; created by the first effect applied after startup or after the set
	/// emptied.
	/// </summary>
	private Job									m_UpdateJob;
	
	public override void OnMgrCreated()
	{
		FillUnitDeathEffectMap();
	}
	
	/// <summary>
	/// Units whose class or animation has no entry are ignored.
	/// </summary>
	public void ApplyUnitDeathEffect(Unit in_unitMapObject, string in_animationName)
	{
		UnitClassDeathEffect effectDescContainer;
		if (m_unitDeathEffectDescDictionary.TryGetValue(in_unitMapObject.ClassId, out effectDescContainer))
		{
			UnitDeathEffectHolder.UnitDeathEffectDesc effectDesc;
			if (effectDescContainer.m_DeathEffectDescByAnimationDictionary.TryGetValue(in_animationName, out effectDesc))
			{
				if (m_UpdateJob == null)
				{
					m_UpdateJob = Job.make(Update());
				}

				UnitDeathEffectWorker effectWorker = new UnitDeathEffectWorker(in_unitMapObject, effectDescContainer.m_classDesc, effectDesc);
				m_UnitDeathEffectWorkerSet.Add(effectWorker);
			}
		}
	}
	
	public void ClearUnitFromDeathEffect(Unit in_unitMapObject)
	{
		foreach (var worker in m_UnitDeathEffectWorkerSet)
		{
			// Only the first worker for the unit is handled, and the loop breaks right after the
			// Remove because continuing to enumerate a modified HashSet would throw.
			if ((worker.m_UnitGameObjectWptr.Target as Unit) == in_unitMapObject)
			{
				worker.Stop();

				m_UnitDeathEffectWorkerSet.Remove(worker);
				if (m_UnitDeathEffectWorkerSet.Count == 0)
				{
					JobHelper.kill_job(m_UpdateJob);
					m_UpdateJob = null;
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// A missing asset leaves the tables empty, so no effect ever plays; a duplicate ClassID or
	/// AnimationName makes Dictionary.Add throw.
	/// </summary>
	private void FillUnitDeathEffectMap()
	{
		UnitDeathEffectHolder data = Resources.Load<UnitDeathEffectHolder>("Other/UnitDeathEffectHolder");
		if (data == null)
		{
			return;
		}

		List<UnitDeathEffectHolder.UnitClassDeathEffectDesc>	descArray = data.ElementsList;
		for (int c = 0; c < descArray.Count; ++c)
		{
			UnitDeathEffectHolder.UnitClassDeathEffectDesc classDesc = descArray[c];
			UnitClassDeathEffect unitClassEffect = new UnitClassDeathEffect();
			unitClassEffect.m_classDesc = classDesc;
			List<UnitDeathEffectHolder.UnitDeathEffectDesc> effectsDescArray = classDesc.ElementsList;
			for (int e = 0; e < effectsDescArray.Count; ++e)
			{
				UnitDeathEffectHolder.UnitDeathEffectDesc effectDesc = effectsDescArray[e];
				unitClassEffect.m_DeathEffectDescByAnimationDictionary.Add(
					effectDesc.AnimationName,
					effectDesc
				);
			}
			m_unitDeathEffectDescDictionary.Add(
				classDesc.ClassID,
				unitClassEffect
			);
		}
	}
	
	
	
	/// <summary>
	/// All workers get the same dt, and the set is enumerated, so it must not change during a tick.
	/// </summary>
	private IEnumerator Update()
	{
		while(true)
		{
			float dt = Time.deltaTime;


			foreach (var worker in m_UnitDeathEffectWorkerSet)
			{
				worker.Update(dt);
			}
			yield return null;
		}
	}
}
