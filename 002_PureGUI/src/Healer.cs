/*
 * Healing unit that picks the nearest damaged target, or the nearest undamaged one while no
 * damaged one exists, and keeps a target once it has one. State changes also drive an engine tilt.
 * OnStateChanged sets a target (level while moving or roaming, tilted otherwise) and starts a
 * coroutine job. The job eases a 0-to-1 value toward that target and applies it to three named
 * engine transforms, which are found once per instantiation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Healer : UnitTargeted
{
	private const float STAY_WING_ROTATE = 100f;

	private const float STAY_ENGINE_ROTATE = 85f;

	private const float ROTATE_SPEED = 1.5f;

	private float m_currentEngineRotateValue;

	private bool m_targetEngineRotateState;

	private bool m_isEngineRotateNow;

	private Job m_EngineRotateJob;

	private bool m_engineTransformExist;

	private Transform m_engineL;

	private Transform m_engineR;

	private Transform m_engineC;

	private bool m_isInit;

	public Healer()
	{
	}

	/// <summary>
	/// Aims from the given transform, else the first shot point, else the offset position. It aims
	/// toward the target's damage point, else its unit offset position, else its map cell.
	/// </summary>
	protected override Quaternion GetTargetRotation(Transform fromTransform)
	{
		Vector3 vector;
		if (fromTransform != null)
		{
			vector = fromTransform.position;
		}
		else
		{
			vector = ((this.ShotPoints == null || this.ShotPoints.Length <= 0) ? this.GetPositionWithOffset() : this.ShotPoints[0].position);
		}
		Vector3 vector2;
		if (this.Target.DamagePoint != null)
		{
			vector2 = this.Target.DamagePoint.position - vector;
		}
		else if (this.Target is Unit)
		{
			vector2 = (this.Target as Unit).GetPositionWithOffset() - vector;
		}
		else
		{
			vector2 = this.Target.Position.ToVector3_XZ() - vector;
		}
		return Quaternion.LookRotation(vector2);
	}

	public override Vector3 GetRotateTo()
	{
		Vector3 rotateTo = base.GetRotateTo();
		Unit unit = this.Target as Unit;
		// Keeps the current height for unit targets so the model turns only horizontally.
		if (unit != null && this.ObjectTransform != null)
		{
			rotateTo.y = this.ObjectTransform.transform.position.y;
		}
		return rotateTo;
	}

	protected override int SetMinDistanceTargetLIST(int minDistance, List<MapObject> targets)
	{
		// The flag becomes 1 once a damaged candidate is known, including the current target while
		// it is still valid.
		int num = this.IsTargetOk() ? 1 : 0;
		for (int i = 0; i < targets.Count; i++)
		{
			MapObject mapObject = targets[i];
			if (!this.FilterTarget(mapObject))
			{
				if (this.TargetDamaged(mapObject))
				{
					// The first damaged candidate resets the best distance, so it beats any
					// undamaged one saved earlier. For example, an undamaged target at distance 2
					// is replaced by a damaged one at distance 7.
					if (num == 0)
					{
						minDistance = int.MaxValue;
					}
					minDistance = this.CheckAndSaveMinDistanceTarget(minDistance, mapObject);
					num = 1;
				}
				else if (num == 0)
				{
					minDistance = this.CheckAndSaveMinDistanceTarget(minDistance, mapObject);
				}
			}
		}
		return minDistance;
	}

	protected bool TargetDamaged(MapObject obj)
	{
		return obj.HP < obj.HPMax;
	}

	public override bool IsTargetOk()
	{
		return this.HasTarget() && this.TargetDamaged(this.Target);
	}

	public override void Activate(long time)
	{
		if (this.TargetIsOkAndReachable())
		{
			this.SetState(new HealingState(this), false);
		}
		else
		{
			this.SetState(new ActivationState(this), false);
		}
	}

	public override void SetTarget(MapObject target, long time)
	{
		// A target that is already held is not replaced by later calls.
		if (this.HasTarget())
		{
			return;
		}
		base.SetTarget(target, time);
	}

	protected override void StopAnimation()
	{
	}

	protected override bool SpecialAnimationCase()
	{
		if ((this.AnimationItem != null && this.AnimationItem.isPlaying) || (this.BasicAnimationItem != null && this.BasicAnimationItem.isPlaying))
		{
			return true;
		}
		// Always returns true. When no animation is playing, it starts a random idle animation on
		// both animation items.
		this.AnimationName = MapObject.SelectRandomAnimation(this.IdleAnimationsList);
		if (!string.IsNullOrEmpty(this.AnimationName))
		{
			if (this.AnimationItem != null)
			{
				this.AnimationItem.Play(this.AnimationName);
			}
			if (this.BasicAnimationItem != null)
			{
				this.BasicAnimationItem.Play(this.AnimationName);
			}
		}
		return true;
	}

	private void TryInit()
	{
		if (this.m_isInit)
		{
			return;
		}
		// Stays uninitialised while there is no GameObject, so the transform search is retried on
		// later calls.
		if (this.GameObject != null)
		{
			this.m_isInit = true;
			Transform[] componentsInChildren = this.GameObject.gameObject.GetComponentsInChildren<Transform>(true);
			Transform[] array = componentsInChildren;
			for (int i = 0; i < array.Length; i++)
			{
				Transform transform = array[i];
				if (transform.name == "engine_L_code")
				{
					this.m_engineL = transform;
				}
				if (transform.name == "engine_R_code")
				{
					this.m_engineR = transform;
				}
				if (transform.name == "engine_center_code")
				{
					this.m_engineC = transform;
				}
			}
			this.CheckEngineTransformExist();
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		this.m_isInit = false;
		this.ClearUpdateJob();
	}

	public override void OnStateChanged()
	{
		base.OnStateChanged();
		if (MonoSingleton<App>.isInstantinated)
		{
			this.TryInit();
			if (this.ObjState is MovingState || this.ObjState is RoamingState)
			{
				this.m_targetEngineRotateState = false;
			}
			else
			{
				this.m_targetEngineRotateState = true;
			}
			// A running rotation reads m_targetEngineRotateState every frame, so only the target
			// needs updating here. A new job is created only when no rotation is running.
			if (!this.m_isEngineRotateNow)
			{
				this.ClearUpdateJob();
				this.CreateEngineRotateJob();
			}
		}
	}

	private void CreateEngineRotateJob()
	{
		this.m_isEngineRotateNow = true;
		if (this.m_EngineRotateJob == null)
		{
			this.m_EngineRotateJob = new Job(this.UpdateEngineRotationRoutine());
		}
	}

	private void ClearUpdateJob()
	{
		this.m_isInit = false;
		JobHelper.kill_job(this.m_EngineRotateJob);
		this.m_EngineRotateJob = null;
	}

	public override void Clear()
	{
		this.ClearUpdateJob();
		base.Clear();
	}

	private IEnumerator UpdateEngineRotationRoutine()
	{
		if (!this.CheckEngineTransformExist())
		{
			yield break;
		}
		float dt = 0f;
		for (;;)
		{
			// At 1.5 units per second, a full swing from 0 to 1 takes about 0.67 s.
			dt = Time.deltaTime * 1.5f;
			this.m_currentEngineRotateValue += ((!this.m_targetEngineRotateState) ? (-dt) : dt);
			this.m_currentEngineRotateValue = Mathf.Clamp01(this.m_currentEngineRotateValue);
			float targetValue = (!this.m_targetEngineRotateState) ? 0f : 1f;
			this.SetRotationValue(this.m_currentEngineRotateValue);
			// Stops once within 0.1 of the target; the value is left where it is rather than set
			// exactly to the target.
			if (Mathf.Abs(targetValue - this.m_currentEngineRotateValue) < 0.1f)
			{
				break;
			}
			yield return null;
		}
		this.m_isEngineRotateNow = false;
	}

	private void SetRotationValue(float in_value)
	{
		this.TryInit();
		if (this.m_engineTransformExist)
		{
			// A value of 1 tilts the side engines 100 degrees and the centre engine 85 degrees
			// about the left axis; 0 leaves them unrotated.
			this.m_engineL.localRotation = Quaternion.AngleAxis(100f * in_value, Vector3.left);
			this.m_engineR.localRotation = this.m_engineL.localRotation;
			this.m_engineC.localRotation = Quaternion.AngleAxis(85f * in_value, Vector3.left);
		}
	}

	private bool CheckEngineTransformExist()
	{
		this.m_engineTransformExist = (this.m_engineL != null && this.m_engineR != null && this.m_engineC != null);
		return this.m_engineTransformExist;
	}
}
