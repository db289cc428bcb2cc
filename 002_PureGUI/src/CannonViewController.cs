/*
 * Animates a cannon's recoil and shot effects for an attacking unit. The first OnEnable or attack
 * start instantiates the shot-effect prefab and runs its Setup under the gun transform. Each
 * attack start replaces any pending job with one that waits PropHolder.ShotDelay seconds and then
 * calls StartShot. StartShot fires the particles and a tracer toward the target's damage point,
 * then arms the animation. Update then advances time, moving turret, gun and shell along the prop
 * holder curves and sizing the muzzle lines until the shot length is reached.
 */
using UnityEngine;
using System.Collections;

public class CannonViewController : EffectsControllerBase
{
	public CannonViewControllerPropHolder PropHolder;
	
	public GameObject ShotEffectReference;
	
	public Transform TurretTransform;
	public Transform GunTransform;
	public Transform ShellTransform;
	
	public Vector3[] ShotGlowParticlePos;
	public Vector3[] ShellParticlePos;
	
	public Vector3 SmokePosition;
	
	public Vector3[] MuzzleCenterPos;
	public Vector3 MuzzleSidePos;
	
	public float TurretMoveAmp = 1.0f;
	public float GunMoveAmp = 1.0f;
	public float ShellMoveAmp = 1.0f;
	
	public float ShotMuzzleCenterSize = 1.0f;
	public float ShotMuzzleSideSize = 1.0f;

    /// <summary>
    /// When set, the animation ignores Time.timeScale and keeps playing while the game is slowed or
    /// paused.
    /// </summary>
    public bool UnscaledDeltaTime;
	
	/// <summary>
	/// True while no shot animation runs; Update does nothing in that state.
	/// </summary>
	private bool m_animationIsComplite = true;
	private float m_currentAnimationTime;
	
	private CannonShotController m_shotEffect = null;
	private Job         m_startShotDelayJob = null;
	
	private bool m_isInited = false;
	
	private Unit m_target;
	
	/// <summary>
	/// Runs only once: the shot effect is created on the first call and reused on later enables.
	/// </summary>
	private void TryInit()
	{
		if (m_isInited == true)
		{
			return;
		}
		
		m_isInited = true;
		
		if (m_shotEffect == null)
		{
			GameObject effectGameObject = Instantiate(ShotEffectReference) as GameObject;
			m_shotEffect = effectGameObject.GetComponent<CannonShotController>();
			m_shotEffect.Setup(GunTransform,
				               ShotGlowParticlePos, 
				               ShellParticlePos, 
				               SmokePosition, 
				               MuzzleCenterPos, 
				               MuzzleSidePos, 
							   ShotMuzzleCenterSize, 
				               ShotMuzzleSideSize);
		}
	}
	
	private void OnEnable()
	{
		TryInit();
	}
	
	public override void OnDestroyImpl()
	{
		ClearShotDelayJob();
	}

	private void Update()
	{
		if (m_animationIsComplite == false)
		{
            float deltaTime;

            if (UnscaledDeltaTime)
            {
                deltaTime = Time.unscaledDeltaTime;
            }
            else
            {
                deltaTime = Time.deltaTime;
            }

			m_currentAnimationTime += deltaTime;
			
			// Normalized time, not clamped: with length 0.8 and elapsed 0.82 the final frame gets
			// 1.025.
			float clampedAnimationStep = m_currentAnimationTime / PropHolder.ShotAnimationTimeLenght;
			
			SetCannonAnimation(clampedAnimationStep);
			m_shotEffect.SetCannonFXAnimation(clampedAnimationStep);
			
			// Reset only after the final frame is applied, so the last pose is whatever the curves
			// return at or just past 1.
			if (m_currentAnimationTime >= PropHolder.ShotAnimationTimeLenght)
			{
				m_currentAnimationTime = 0.0f;
				m_animationIsComplite = true;
			}
		}
    }
	
	public override void StartAttackRepeatableEffectsImpl()
	{
		TryInit();
				
		// Cancels a still-pending delayed shot, so rapid repeats do not stack extra shots.
		ClearShotDelayJob();
		m_startShotDelayJob = Job.make(StartShotDelayRoutine());
	}

	public override void OnTargetChangeImpl(AttackerBattleMapObject in_target)
	{
		if (in_target != null)
		{
			// A target that is not a Unit makes the cast yield null, so no trail is drawn for it.
			m_target = in_target.Target as Unit;
		}
		else
		{
			m_target = null;
		}
	}

	private void ClearShotDelayJob()
	{
		JobHelper.kill_job(m_startShotDelayJob);
		m_startShotDelayJob = null;
	}
	
	private IEnumerator StartShotDelayRoutine()
	{
		yield return new WaitForSeconds(PropHolder.ShotDelay);
		
		StartShot();
	}
	
	/// <summary>
	/// Restarts the animation from zero even if a previous shot is still animating.
	/// </summary>
	public void StartShot()
	{
		m_currentAnimationTime = 0.0f;
		m_animationIsComplite = false;

		m_shotEffect.StartShotCannonFX();
		
		if (m_target != null)
		{			
			Transform damagePoint = m_target.DamagePoint;

			if (damagePoint != null)
			{
                m_shotEffect.StartShotCannonTrail(damagePoint.position);
			}
		}
	}
	
	private void SetCannonAnimation(float in_value)
	{
		// Turret and gun slide along local Z and the shell along local Y, each curve output scaled
		// by its amplitude.
		float turretOffset = TurretMoveAmp * PropHolder.TurretMoveCurve.Evaluate(in_value);
		TurretTransform.localPosition = new Vector3(0.0f, 0.0f, turretOffset);
		
		float gunOffset = GunMoveAmp * PropHolder.GunMoveCurve.Evaluate(in_value);
		GunTransform.localPosition = new Vector3(0.0f, 0.0f, gunOffset);
		
		float shellOffset = ShellMoveAmp * PropHolder.ShellMoveCurve.Evaluate(in_value);
		ShellTransform.localPosition = new Vector3(0.0f, shellOffset , 0.0f);
	}
}
