/*
 * Drives two effects for this unit: a pooled shot effect and a locally created idle particle
 * effect. The shot effect is requested from the pool on the first repeatable attack effect and
 * attached under ShotEffectRootTransform. Its controller then fires at the point last recorded by
 * OnTargetChangeImpl, and the effect goes back to the pool when continuous attack effects stop.
 * The idle effect is created on the first idle animation or GUI setup and parented under
 * IdleAnimationEffectLinkTransform. It is shown only while the idle animation plays, and Update
 * keeps it at a fixed upward offset every frame. In GUI mode it also restarts its particles once
 * per root animation clip length of unscaled time.
 */
using UnityEngine;

public class SeeresViewController : EffectsControllerBase
{
    private const string SEERES_SHOT_EFFECT_NAME = "seeres_shot_effect";
	private const string SEERES_IDLE_ANIMATION_NAME = "idle_2";
	private const float SEERES_IDLE_EFFECT_TIMELIVE = 5f;
	/// <summary>
	/// Distance the idle effect is moved up each frame from its parent's origin.
	/// </summary>
	private const float SEERES_IDLE_EFFECT_OFFSET = 0.3f;

	public Transform ShotEffectRootTransform;
	public Transform IdleAnimationEffectLinkTransform;

	public GameObject IdleEffectPrefObj;
	public Animation RootAnimation;

	/// <summary>
	/// Set before the pool request, so a request that returned null is not retried until
	/// TryBackShotEffectToPool clears it.
	/// </summary>
	private bool m_shotEffectIsInited = false;
	private GameObject m_shotEffect = null;
    private SeeresShotViewController m_shotController = null;
	/// <summary>
	/// Aim point for the next shot; keeps its previous value when the new target or its object is
	/// null.
	/// </summary>
	private Vector3 m_shotTargetPos = Vector3.zero;

	private GameObject m_idleEffect = null;
	private Transform m_idleEffectTransform = null;
	/// <summary>
	/// Marks that creation was attempted, even if it was skipped because the object was destroyed
	/// or no prefab was set.
	/// </summary>
	private bool m_idleEffectIsInit = false;
	/// <summary>
	/// True only when instantiation produced an object; Update touches the idle effect only while
	/// this is set.
	/// </summary>
	private bool m_idleEffectIsExist = false;
	private bool m_isGUI = false;
	private float m_currentAnimationTime = 0f;
	/// <summary>
	/// Length in seconds of one idle cycle in GUI mode; filled from the root animation clip in
	/// OnGUISetupImpl.
	/// </summary>
	private float m_animationTimeLenght = 1f;
	/// <summary>
	/// Lets TryInitIdleEffect skip instantiating once Unity has destroyed this component.
	/// </summary>
	private bool m_objectIsDestroyed = false;

	private void OnDestroy()
	{
		m_objectIsDestroyed = true;
	}

	private void TryInitShotEffect()
	{
		if(m_shotEffectIsInited)
            return;

        m_shotEffectIsInited = true;

		// The name and "1" pair must match the disable_obj call in TryBackShotEffectToPool so the
		// object returns to the same pool slot.
		m_shotEffect = ObjectsPool.instance.request_obj_instance(SEERES_SHOT_EFFECT_NAME, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Effect);

		if(m_shotEffect != null)
		{
            TransformHelper.LinkAndResetTransform(ShotEffectRootTransform, m_shotEffect.transform);
            m_shotController = m_shotEffect.GetComponent<SeeresShotViewController>();
		}
	}

    private void TryBackShotEffectToPool()
	{
		if(m_shotEffectIsInited)
		{
            m_shotEffectIsInited = false;
			if(m_shotEffect != null)
			    ObjectsPool.instance.disable_obj(m_shotEffect, SEERES_SHOT_EFFECT_NAME, "1", ObjectPrefabType.Effect);

			m_shotEffect = null;
		    m_shotController = null;
		}
	}

	public override void OnTargetChangeImpl(AttackerBattleMapObject in_attacker)
	{
		if(in_attacker == null)
            return;

        if(in_attacker.Target == null
           || in_attacker.Target.GameObject == null)
        {
            return;
        }

        // Aims at the target's damage point when it has one, otherwise at its object's pivot.
        if(in_attacker.Target.DamagePoint != null)
            m_shotTargetPos = in_attacker.Target.DamagePoint.position;
        else
            m_shotTargetPos = in_attacker.Target.GameObject.transform.position;
	}

	public override void StopAttackContinuousffectsImpl()
	{
        TryBackShotEffectToPool();
	}

    public override void StartAttackRepeatableEffectsImpl()
    {
        TryInitShotEffect();
        if(m_shotController == null)
            return;

		m_shotController.ShotTo(m_shotTargetPos);
	}

	public void Update()
	{
		if(m_idleEffectIsExist)
		{
			// Resetting to zero before translating keeps the offset from adding up over frames, so
			// the effect always sits 0.3 units from its parent.
			m_idleEffectTransform.localPosition = Vector3.zero;
			
			if(m_isGUI)
			{
				// Unscaled delta keeps the GUI cycle running even when Time.timeScale is zero.
				float dt = Time.unscaledDeltaTime;
				m_currentAnimationTime += dt;
				if(m_currentAnimationTime >= m_animationTimeLenght)
				{
					UnscaledTimeParticleController particleController = m_idleEffect.GetComponent<UnscaledTimeParticleController>();
					particleController.ResetParticles();
						
					// Keeps the overshoot instead of zeroing: with length 2 and time 2.3, the next
					// cycle starts at 0.3, so resets stay in step with the clip loop.
					m_currentAnimationTime = m_currentAnimationTime % m_animationTimeLenght;
				}
				
				// In GUI mode the offset runs along the shot root's local up axis; otherwise it
				// uses world up.
				m_idleEffectTransform.Translate(new Vector3(0f, SEERES_IDLE_EFFECT_OFFSET, 0f), ShotEffectRootTransform);
            }
            else
            {
				m_idleEffectTransform.Translate(new Vector3(0f, SEERES_IDLE_EFFECT_OFFSET, 0f), Space.World);
            }
		}
	}

    public override void OnAnimationChangeImpl(MapObject in_target, string animationName)
    {
        // Only the idle clip shows the effect, and each entry restarts its particles; any other
        // clip hides it without destroying it.
        if(animationName == SEERES_IDLE_ANIMATION_NAME)
        {
            TryInitIdleEffect();
		    if(m_idleEffect != null)
		    {
			    m_idleEffect.SetActive(true);
			    UnscaledTimeParticleController particleController = m_idleEffect.GetComponent<UnscaledTimeParticleController>();
				particleController.ResetParticles();
			}
        }else
        {
		    if(m_idleEffect != null)
			    m_idleEffect.SetActive(false);
        }
    }

    public override void OnGUISetupImpl(MapObject in_logicMapObject)
    {
        // GUI setup may come before any idle animation, so the effect is created here as well.
        TryInitIdleEffect();
        m_isGUI = true;
        m_currentAnimationTime = 0f;
        // Reads the length of the clip set as the default clip on RootAnimation, so that clip must
        // be assigned.
        m_animationTimeLenght = RootAnimation[RootAnimation.clip.name].length;
    }

    private void TryInitIdleEffect()
    {
        if(m_idleEffectIsInit)
            return;

		// Set before the checks below, so a destroyed object or missing prefab is tried only once.
		m_idleEffectIsInit = true;

		if(m_objectIsDestroyed)
            return;

        if(IdleEffectPrefObj == null)
            return;

        m_idleEffect = GameObject.Instantiate(IdleEffectPrefObj) as GameObject;
		if(m_idleEffect != null)
		{
			m_idleEffectIsExist = true;
			UnscaledTimeParticleController particleController = m_idleEffect.GetComponent<UnscaledTimeParticleController>();
			particleController.ParticleIsSimulate = false;

			m_idleEffectTransform = m_idleEffect.transform;
			// Parented and then reset so the effect starts at the link transform's origin before
			// Update applies the offset.
			m_idleEffectTransform.parent = IdleAnimationEffectLinkTransform;
			TransformHelper.ResetTransform(m_idleEffectTransform);		
		}
    }
}
