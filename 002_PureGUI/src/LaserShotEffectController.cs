/*
 * Drives a laser tower's shot effect. It instantiates the effect object named by the prop holder
 * prefab, parents it under RayTransform, tints its materials with MainColor and fades them with
 * curves over a repeating AttackTimeInterval cycle. StartAttackContinuousffectsImpl enters
 * WAIT_FOR_FIRST_ATTACK, and the effect appears once the timer reaches
 * EffectAnimationDelayFromStartAttack. StopAttackContinuousffectsImpl enters PLAY_ATTACK_TO_END,
 * which hides the effect and returns to SLEEP after that delay. The repeatable start and stop
 * calls arm or cancel a single shot sound. While visible, the ray and glow are turned toward the
 * camera every frame.
 */
using UnityEngine;

public class LaserShotEffectController : EffectsControllerBase {

	public GameObject PropHolderPref;
	public ObjectPropertiesCommon prop;
	public Color MainColor;
	public Transform RayTransform;

	private enum LASER_TOWER_ATTACK_STATE_ENUM { SLEEP, WAIT_FOR_FIRST_ATTACK, ATTACK, PLAY_ATTACK_TO_END };

	private LaserShotEffectPropHolder m_propHolder;
	private LaserShotEffectTransformHolder m_transformHolder;
	private GameObject m_laserEffectObj;
	private Transform m_cameraTransform;
	private Transform m_laserRayTransform;

	private ParticleSystem m_damageEffectParticle;

	private Material m_ShotGlowMat;
	private Material m_ShotBlinkMat;
	private Material m_RayMat;
	private Material m_DamageParticleMat;

	private int m_tintColorShaderPropID;
	private float m_currentAttackTime = 0f;
	private LASER_TOWER_ATTACK_STATE_ENUM m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.SLEEP;
	private bool m_needPlaySound = false;

	private void Awake() {
		// Uses the game camera when its singleton exists, otherwise the first camera Unity
		// reports.
		if(MonoSingleton<GameCamera>.isInstantinated) {
			m_cameraTransform = MonoSingleton<GameCamera>.@get.viewControl.mainCamera.transform;
		}
		else {
			m_cameraTransform = Camera.allCameras[0].transform;
		}

		m_propHolder = PropHolderPref.GetComponent<LaserShotEffectPropHolder>();

		m_laserEffectObj = GameObject.Instantiate(m_propHolder.LaserShotEffectTransformHolderObj);
		
		TransformHelper.LinkAndResetTransform(RayTransform, m_laserEffectObj.transform);
		m_laserEffectObj.SetActive(false);

		m_transformHolder = m_laserEffectObj.GetComponent<LaserShotEffectTransformHolder>();

		m_laserRayTransform = m_transformHolder.Ray.transform;
		// Publishes the ray as the only entry in the shared properties' continuous-attack laser
		// list.
		prop.LasersContinuousAttack = new Transform[1] { m_laserRayTransform };

		m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");
		m_damageEffectParticle = m_transformHolder.DamageParticle.GetComponent<ParticleSystem>();

		// Renderer.material returns per-renderer instances, so the tinting here does not change
		// the shared material assets.
		SetupElementMaterials();

		// Applies the curve values at time 0 before any attack runs.
		SetAnimationValue(0f);
	}

	private void OnDisable() {
		SetAnimationValue(0f);
		m_needPlaySound = false;
	}

	private void Update() {
		if (m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.SLEEP) {
			return;
		}

		m_currentAttackTime += Time.deltaTime;
		// Wraps the timer into one cycle. For example, with a 1 s interval, 1.02 s becomes 0.02 s.
		if (m_currentAttackTime > m_propHolder.AttackTimeInterval) {
			m_currentAttackTime -= m_propHolder.AttackTimeInterval;
		}
		// Shifts the phase by the delay and wraps negatives. For example, with interval 1 and
		// delay 0.3, time 0.1 gives -0.2, which becomes 0.8.
		float currentConfigAnimationTime = m_currentAttackTime - m_propHolder.EffectAnimationDelayFromStartAttack;
		if (currentConfigAnimationTime < 0) {
			currentConfigAnimationTime += m_propHolder.AttackTimeInterval;
		}

		// On the switch to ATTACK the animation time is forced to 0, so the curves start from
		// their beginning on the first visible frame.
		if (m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.WAIT_FOR_FIRST_ATTACK && m_currentAttackTime >= m_propHolder.EffectAnimationDelayFromStartAttack) {
			m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.ATTACK;
			currentConfigAnimationTime = 0f;

			m_laserEffectObj.SetActive(true);
		}

		if (m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.PLAY_ATTACK_TO_END) {
			// The stop call reset the timer to 0, so the effect keeps animating until the delay
			// has passed again and then sleeps.
			if (m_currentAttackTime > m_propHolder.EffectAnimationDelayFromStartAttack) {
				m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.SLEEP;
				SetAnimationValue(0f);
				m_laserEffectObj.SetActive(false);
			}
		}

		// The sound waits until the delay has passed and the first attack has begun. It then plays
		// once per StartAttackRepeatableEffectsImpl call.
		if(m_needPlaySound && ( m_currentAttackTime > m_propHolder.EffectAnimationDelayFromStartAttack ) ) {
			if(m_effectState != LASER_TOWER_ATTACK_STATE_ENUM.WAIT_FOR_FIRST_ATTACK) {
				m_needPlaySound = false;
				DarkTonic.MasterAudio.MasterAudioHelper.Play3DSound(m_propHolder.ShotSoundName, this.transform);
			}
		}

		
		
		// Both visible states animate and billboard, so the effect keeps fading during the
		// wind-down.
		if (m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.ATTACK ||
		    m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.PLAY_ATTACK_TO_END) {
			SetAnimationValue(currentConfigAnimationTime);

			TransformHelper.RotateLaserGroupBillboard(m_laserRayTransform, m_cameraTransform);
			TransformHelper.RotateBillboard(m_transformHolder.GlowGroupTransform, m_cameraTransform);
		}
	}

	public override void StartAttackRepeatableEffectsImpl() {
		m_needPlaySound = true;
	}

	public override void StopAttackRepeatableEffectsImpl() {
		// Resetting the timer realigns the cycle with the next repeatable start.
		m_currentAttackTime = 0f;
		m_needPlaySound = false;
	}

	public override void StartAttackContinuousffectsImpl() {
		// Starts from the time-0 curve values with the timer at 0; the ray object is re-enabled
		// only if the holder was found.
		SetAnimationValue(0f);
		m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.WAIT_FOR_FIRST_ATTACK;
		m_currentAttackTime = 0f;
		if (m_transformHolder != null) {
			m_transformHolder.Ray.SetActive(true);
		}
	}

	public override void StopAttackContinuousffectsImpl() {
		// The ray object is hidden immediately, while the glow and other parts keep animating
		// until the wind-down ends.
		m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.PLAY_ATTACK_TO_END;
		m_currentAttackTime = 0f;
		if (m_transformHolder != null) {
			m_transformHolder.Ray.SetActive(false);
		}
	}

	private void SetupElementMaterials() {
		m_ShotGlowMat = m_transformHolder.ShotGlow.GetComponent<Renderer>().material;
		m_ShotBlinkMat = m_transformHolder.ShotBlink.GetComponent<Renderer>().material;
		m_RayMat = m_transformHolder.Ray.GetComponent<Renderer>().material;
		m_DamageParticleMat = m_damageEffectParticle.GetComponent<Renderer>().material;

		m_ShotGlowMat.SetColor(m_tintColorShaderPropID, MainColor);
		m_ShotBlinkMat.color = MainColor;
		m_RayMat.color = MainColor;
		// The damage particle material draws one render queue step after the ray.
		m_DamageParticleMat.renderQueue = m_RayMat.renderQueue + 1;
	}
	
	/// <summary>
	/// The RGB always stays MainColor. Glow alpha comes from GlowOpacityCurve through the
	/// _TintColor property, and the ray, blink and damage particle share the alpha from
	/// RayAndBlinkOpacityCurve.
	/// </summary>
	private void SetAnimationValue(float in_animationTime) {
		Color glowColor = MainColor;
		glowColor.a = m_propHolder.GlowOpacityCurve.Evaluate(in_animationTime);
		m_ShotGlowMat.SetColor(m_tintColorShaderPropID, glowColor);

		Color rayAndBlinkColor = MainColor;
		rayAndBlinkColor.a = m_propHolder.RayAndBlinkOpacityCurve.Evaluate(in_animationTime);
		m_RayMat.color = rayAndBlinkColor;
		m_ShotBlinkMat.color = rayAndBlinkColor;
		
		m_DamageParticleMat.color = rayAndBlinkColor;
	}
}
