/*
 * Picks one of up to three LOD GameObjects from the PerformanceMonitor status and reacts when that
 * status changes. Each status change kills any pending UpdateLOD job and starts a new one. The job
 * waits a random time, re-reads the status and switches LOD if it differs from _lastStatus.
 * Normally a switch only updates _active and _previous and raises LODChanged. With
 * ChangeModelForTests it also swaps active objects and copies animation progress. Shadow settings
 * and renderer lookups cover all three LOD slots at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LODScript : MonoBehaviour
{
	public GameObject LOD0;

	public GameObject LOD1;

	public GameObject LOD2;

	public GameObject CustomShadowCasterObject;

	public bool ChangeModelForTests;

	private GameObject _active;

	private GameObject _previous;

	/// <summary>
	/// The last PerformanceMonitor status acted on. UpdateLOD compares against it, so repeated
	/// events with the same status do not switch.
	/// </summary>
	private int _lastStatus;

	private Job _updateLODJob;

	public Callback LODChanged;

	private bool m_isCastShadows;

	public GameObject ActiveLOD
	{
		get
		{
			return this._active;
		}
	}

	public GameObject PreviousLOD
	{
		get
		{
			return this._previous;
		}
	}

	private void Awake()
	{
		// All LODs start inactive. Awake records the selected LOD in _active and _previous without
		// activating it.
		this.ResetAllLods();
		this._lastStatus = MonoSingleton<PerformanceMonitor>.get.CurrentStatus;
		this._active = this.GetActiveLOD(this._lastStatus);
		this._previous = this._active;
		MonoSingleton<PerformanceMonitor>.get.StatusChanged += new Callback(this.StatusChangedHandler);
	}

	private void ResetAllLods()
	{
		this.DisableLOD(this.LOD0);
		this.DisableLOD(this.LOD1);
		this.DisableLOD(this.LOD2);
	}

	private void DisableLOD(GameObject lod)
	{
		if (lod != null)
		{
			lod.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		if (MonoSingleton<PerformanceMonitor>.isInstantinated)
		{
			MonoSingleton<PerformanceMonitor>.get.StatusChanged -= new Callback(this.StatusChangedHandler);
		}
	}

	private void StatusChangedHandler()
	{
		// Only the newest status change is handled; a job still waiting from an earlier change is
		// killed first.
		JobHelper.kill_job(this._updateLODJob);
		this._updateLODJob = new Job(this.UpdateLOD());
	}

	private IEnumerator UpdateLOD()
	{
		// Random.Range with int arguments excludes the upper bound, so the wait is 0 to 999 ms of
		// real time. This spreads LOD switches across frames when many objects react to the same
		// status change.
		int interval = UnityEngine.Random.Range(0, 1000);
		long startedAt = (long)(Time.realtimeSinceStartup * 1000f);
		while ((long)(Time.realtimeSinceStartup * 1000f) - startedAt < interval)
		{
			yield return null;
		}
		int newStatus = MonoSingleton<PerformanceMonitor>.get.CurrentStatus;
		if (this._lastStatus != newStatus)
		{
			this.SwitchLOD(this.GetActiveLOD(newStatus));
			this._lastStatus = newStatus;
		}
		yield break;
	}

	private GameObject GetActiveLOD(int status)
	{
		// Status 1 or 2 picks LOD1 or LOD2 only if that slot is assigned; any other status, or an
		// empty slot, falls back to LOD0. For example, status 2 with LOD2 unset returns LOD0.
		if (status == 1 && this.LOD1 != null)
		{
			return this.LOD1;
		}
		if (status == 2 && this.LOD2 != null)
		{
			return this.LOD2;
		}
		return this.LOD0;
	}

	public void SwitchToBestLookLOD()
	{
		// SwitchLOD changes no active flags unless ChangeModelForTests is set, so LOD0 is
		// activated explicitly here.
		this.SwitchLOD(this.LOD0);
		if (this.LOD0 != null)
		{
			this.LOD0.SetActive(true);
		}
	}

	private void SwitchLOD(GameObject enabled)
	{
		// A null target or the current LOD is ignored, so _previous always holds a different,
		// non-null object after a switch.
		if (enabled == this._active || enabled == null)
		{
			return;
		}
		this._previous = this._active;
		this._active = enabled;
		if (this.ChangeModelForTests)
		{
			this._active.SetActive(true);
			this.SyncAnimation();
			// The new LOD is activated before the animation sync and the old one deactivated after
			// it, so the new LOD's Animation is playing when the old one stops.
			this._previous.SetActive(false);
		}
		else
		{
			this.OnLODChanged();
		}
	}

	private void SyncAnimation()
	{
		float normalizedTime = 0f;
		float normalizedSpeed = 0f;
		Animation component = this._previous.GetComponent<Animation>();
		Animation component2 = this._active.GetComponent<Animation>();
		Transform transform = base.transform.FindChild("_ObjectPrefab");
		Animation animation = null;
		if (transform != null)
		{
			Transform transform2 = transform.FindChild("basic");
			if (transform2 != null)
			{
				animation = transform2.GetComponent<Animation>();
			}
		}
		// Animation progress is copied only when both LODs have an Animation component. The
		// "_ObjectPrefab/basic" child animation, if found, gets the same time and speed.
		if (component != null && component2 != null)
		{
			normalizedTime = component[component.clip.name].normalizedTime;
			normalizedSpeed = component[component.clip.name].normalizedSpeed;
			component2[component2.clip.name].normalizedTime = normalizedTime;
			component2[component2.clip.name].normalizedSpeed = normalizedSpeed;
			component2.Play(component2.clip.name);
			if (animation != null)
			{
				animation[animation.clip.name].normalizedTime = normalizedTime;
				animation[animation.clip.name].normalizedSpeed = normalizedSpeed;
				animation.Play(animation.clip.name);
			}
			component.Stop();
		}
	}

	private void OnLODChanged()
	{
		if (this.LODChanged != null)
		{
			this.LODChanged();
		}
	}

	public void SetCastShadowsForAllLods(bool in_isCastShadows)
	{
		// Changes only when the requested value differs from the stored one. The stored flag
		// starts false, so a first call with false does nothing.
		if (this.m_isCastShadows != in_isCastShadows)
		{
			this.m_isCastShadows = in_isCastShadows;
			ShadowCastingMode shadowCastingMode = ShadowCastingMode.Off;
			// With a custom caster, that object casts shadows only and is toggled on or off, while
			// every LOD renderer is set to Off. Without one, the LOD renderers themselves are set
			// to On or Off.
			if (this.CustomShadowCasterObject != null)
			{
				this.CustomShadowCasterObject.SetActive(in_isCastShadows);
				LODScript.SetCastShadowsToGameObject(this.CustomShadowCasterObject, ShadowCastingMode.ShadowsOnly);
			}
			else
			{
				shadowCastingMode = (in_isCastShadows ? ShadowCastingMode.On : ShadowCastingMode.Off);
			}
			// The set removes duplicates when one GameObject fills several LOD slots. A null entry
			// reaches SetCastShadowsToGameObject, which skips it.
			HashSet<GameObject> hashSet = new HashSet<GameObject>(new GameObject[]
			{
				this.LOD0,
				this.LOD1,
				this.LOD2
			});
			foreach (GameObject current in hashSet)
			{
				LODScript.SetCastShadowsToGameObject(current, shadowCastingMode);
			}
		}
	}

	private static void SetCastShadowsToGameObject(GameObject in_object, ShadowCastingMode in_castingMode)
	{
		if (in_object != null)
		{
			Renderer component = in_object.GetComponent<Renderer>();
			if (component != null)
			{
				component.shadowCastingMode = in_castingMode;
			}
		}
	}

	public List<Renderer> GetRenderObjectsFromAllLods()
	{
		// The list keeps LOD order and skips empty slots and objects without a Renderer, so it
		// holds zero to three entries.
		List<Renderer> list = new List<Renderer>(3);
		if (this.LOD0 != null && this.LOD0.GetComponent<Renderer>() != null)
		{
			list.Add(this.LOD0.GetComponent<Renderer>());
		}
		if (this.LOD1 != null && this.LOD1.GetComponent<Renderer>() != null)
		{
			list.Add(this.LOD1.GetComponent<Renderer>());
		}
		if (this.LOD2 != null && this.LOD2.GetComponent<Renderer>() != null)
		{
			list.Add(this.LOD2.GetComponent<Renderer>());
		}
		return list;
	}
}
