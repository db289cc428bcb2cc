/*
 * Controls a flying unit's visuals: wing colour, rage sounds, delayed beam shots and a death
 * explosion. SetTransformationState switches the rage look and requests a wing trigger, which
 * waits until the Animator is initialized. StartAttackRepeatableEffectsImpl starts a coroutine job
 * that, after a short delay, spawns a beam stretched from the muzzle to the current target.
 * Destroy only marks the explosion, which is spawned on the next OnDisable. In GUI mode the rage
 * look toggles every few unscaled seconds.
 */
using UnityEngine;
using System.Collections;

public class RavenViewController : EffectsControllerBase {
	private const string BLUE_SHOT_EFFECT_NAME = "raven_shot_effect_blue";
	private const string RED_SHOT_EFFECT_NAME = "raven_shot_effect_red";
	/// <summary>
	/// Seconds from attack start to the shot spawn.
	/// </summary>
	private const float SHOT_START_DELAY = 0.43f;
	/// <summary>
	/// Length of the shot mesh along Z at scale 1, used to stretch the shot to the target distance.
	/// </summary>
	private const float SHOT_GEOMERTY_LENGHT = 4f;
	private const float SHOT_LIFETIME_LENGHT = 1f;

	private const string DEATH_EXPLOSION_NAME = "raven_explosion";
	private const string DEATH_EXPLOSION_ONRAGE_NAME = "raven_explosion_red";

	private const string DEATH_EXPLOSION_SOUND_NAME = "2002000.explosion";

	private const string WINGS_TO_BLUE = "BlueTrigger";
	private const string WINGS_TO_RED = "RedTrigger";

	private const string RageSound_Name = "raven_attack_voice";
	private const string RageOnSoundName = "raven_rage_on";
	private const string RageOffSoundName = "raven_rage_off";
	/// <summary>
	/// During rage the voice plays on every third shot.
	/// </summary>
	private const int IntervalBetweenRageSoundAttack = 3;

	public Animator WingsAnimator;
	public GameObject BlinkObj;
	public Transform StartShootTransform;
	public Transform ExplosionTransform;

	private static bool s_needInitParams = true;
	private static int s_wingsToBlueID = -1;
	private static int s_wingsToRedID = -1;
    
	private bool m_isTransformationStateNow;

	private bool m_needPlayAnimation;

	private Job m_shotJob;
	private AttackerBattleMapObject m_target;

	private bool m_needDeathExplosionOnDisable;


	private int m_rageAttackCounter;

	private bool m_guiNow;
	private float m_currentStateTime;
	private float GUI_STATE_TIME = 6f;

    void OnEnable()
	{
		TryPlayWingsAnimation();
    }

    void OnDisable()
    {
    	m_target = null;
    	ClearShotJob();
    	if(m_needDeathExplosionOnDisable)
    	{
    		MakeDeathExplosion();
    		m_needDeathExplosionOnDisable = false;
    	}
    	// Re-requests the wing trigger so the next OnEnable restores the current colour.
    	m_needPlayAnimation = true;
		if(m_guiNow)
			SetupForUI(false);
    }

	private void ClearShotJob()
	{
		JobHelper.kill_job(m_shotJob);
		m_shotJob = null;
	}

	void Update()
    {
    	if(m_guiNow)
		{
			m_currentStateTime += Time.unscaledDeltaTime;
			if(m_currentStateTime > GUI_STATE_TIME)
			{
				// Keeps the leftover time, so the toggles stay on a steady period.
				m_currentStateTime %= GUI_STATE_TIME;
					SetTransformationState(!m_isTransformationStateNow);
				}
			}
    }

	public void OnBlinkAnimationComplite()
	{
		BlinkObj.SetActive(false);
	}

	public void SetTransformationState(bool in_transformationEnable)
	{
		if(in_transformationEnable != m_isTransformationStateNow)
		{
		m_isTransformationStateNow = in_transformationEnable;
		// The trigger is set only once the Animator is initialized; until then the request stays
		// pending for OnEnable.
		m_needPlayAnimation = true;
			TryPlayWingsAnimation();
			MasterAudioHelper.Play3DSound(in_transformationEnable ? RageOnSoundName : RageOffSoundName, transform);


			if(in_transformationEnable)
			{
				BlinkObj.SetActive(true);

				// Each rage period restarts the voice count.
				m_rageAttackCounter = 0;
			}
        }
	}

	private void TryPlayWingsAnimation()
	{
		if(m_needPlayAnimation && WingsAnimator.isInitialized)
		{
			m_needPlayAnimation = false;
			if(s_needInitParams)
			{
				s_needInitParams = false;
				s_wingsToBlueID = UnityEngine.Animator.StringToHash(WINGS_TO_BLUE);
				s_wingsToRedID = UnityEngine.Animator.StringToHash(WINGS_TO_RED);
			}

			int targetAnimationID = m_isTransformationStateNow ? s_wingsToRedID : s_wingsToBlueID;
			// Both triggers are reset first, so a pending one cannot fire after the new one.
			WingsAnimator.ResetTrigger(s_wingsToBlueID);
			WingsAnimator.ResetTrigger(s_wingsToRedID);
			WingsAnimator.SetTrigger(targetAnimationID);
		}
	}

	public override void OnDestroyImpl()
	{
		ClearShotJob();
		// The explosion is deferred to OnDisable and uses the rage flag as it stands then.
		m_needDeathExplosionOnDisable = true;
	}

	private void MakeDeathExplosion()
	{
		Vector3 point = ExplosionTransform.position;

		GameObject explosion;
		// The rage flag picks the red or the normal explosion effect.
		explosion = ObjectsPool.instance.request_effect_instantiation(m_isTransformationStateNow ? DEATH_EXPLOSION_ONRAGE_NAME : DEATH_EXPLOSION_NAME, "1", point, Quaternion.identity, GetInstanceID());

		MasterAudioHelper.Play3DSound(DEATH_EXPLOSION_SOUND_NAME, transform);
	}

	public override void OnGUISetupImpl(MapObject in_mapObject)
	{
		base.OnGUISetupImpl(in_mapObject);
		m_guiNow = true;
		SetupForUI(true);
	}

	private void SetupForUI(bool in_active)
	{
		UVAnimationMover uvMover = WingsAnimator.gameObject.GetComponent<UVAnimationMover>();
		if(uvMover != null)
		{
			uvMover.UseUnscaleTimeSource = in_active;
		}

        LookAtTransform lookAt = BlinkObj.GetComponent<LookAtTransform>();
		if(lookAt != null)
		{
			lookAt.SetGuiMode(true);
		}
	}

	public override void OnTargetChangeImpl(AttackerBattleMapObject in_attacker)
    {
        m_target = in_attacker;
    }

	public override void StartAttackRepeatableEffectsImpl()
	{
		// Any shot still waiting is cancelled, so only the latest attack spawns one.
		ClearShotJob();

		if(m_target != null)
		{
			m_shotJob = Job.make(MakeShot());
		}
	}

	private IEnumerator MakeShot()
	{
		yield return new WaitForSeconds(SHOT_START_DELAY);

		// The target checks come after the delay because the attacker may have been cleared or
		// retargeted meanwhile.
		if(m_target == null)
		{
			yield break;
		}

		MapObject targetMapObj = m_target.Target;
		if(targetMapObj == null)
		{
			yield break;
		}
		
		if(targetMapObj.GameObject == null || targetMapObj.GameObject == null)
		{
			yield break;
		}

		Vector3 targetPosition = Vector3.zero;
		// Aims at the damage point when one is set, else at the target's root position.
		if(targetMapObj.DamagePoint != null)
		{
			targetPosition = targetMapObj.DamagePoint.position;
		}
		else
		{
			targetPosition = targetMapObj.GameObject.transform.position;
		}

		Vector3 startPosition = StartShootTransform.position;
		GameObject shotObj;
		shotObj = ObjectsPool.instance.request_effect_instantiation(m_isTransformationStateNow ? RED_SHOT_EFFECT_NAME : BLUE_SHOT_EFFECT_NAME,  "1", startPosition, Quaternion.identity, GetInstanceID());
		if(shotObj != null && shotObj != null)
		{
			Vector3 direction = startPosition - targetPosition;
			// Z scale stretches the shot across the gap, e.g. a distance of 10 gives 10 / 4 = 2.5.
			Vector3 shotScale = new Vector3(1f, 1f, direction.magnitude/ SHOT_GEOMERTY_LENGHT);
			shotObj.transform.localScale = shotScale;

			// direction points from the target to the start, so it is negated to face the target.
			Quaternion localRotation = Quaternion.LookRotation(-direction);
			shotObj.transform.localRotation = localRotation;
		}




		if(m_isTransformationStateNow)
		{
			m_rageAttackCounter++;
			if(m_rageAttackCounter >= IntervalBetweenRageSoundAttack)
			{
				m_rageAttackCounter = 0;
				MasterAudioHelper.Play3DSound(RageSound_Name, transform);
			}
		}
	}
}
