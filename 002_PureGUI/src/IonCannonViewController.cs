/*
 * Drives a cannon turret's visuals through three attack modes, plus a looping barrel recoil while
 * it attacks. SetChargeValue picks a mode transition. A non-smooth change samples the target clip
 * poses at once. A smooth change stores the transition in AnimationCallback, and Update runs that
 * callback once the state reaches ANIMATION_PLAY. Smooth changes into DISABLE first blend the
 * pivots back to rest. During an attack, Update advances a shared recoil timer, plays a shot sound
 * each SHOT_TIME period and shows the damage effect after the first period. Init must run on the
 * first OnEnable before the cached particle and Animation references are used.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class IonCannonViewController : EffectsControllerBase {
    private const string ACTIVE_DEACTIVATE_ANIMATION_NAME = "active_deactivate";
    private const string AIR_GROUND_SWITCH_ANIMATION_NAME = "air_ground";
    private const string ATTACK_ANIMATION_NAME = "attack";
    /// <summary>
    /// Length in seconds of one recoil cycle, and also the interval between shot sounds.
    /// </summary>
    private const float SHOT_TIME = 0.25f;

    private const string SwitchGroundAndAir_GroundOnly_SOUND = "buildings.tap_casual";
    private const string FromDisableToActive_SOUND = "14100.activation";
    private const string FronActiveToDisable_SOUND = "15100.activation";

    public GameObject AnimationRootObject;
    private Animation m_rootAnimationCached;

    public Transform HRotate;
    public Transform VRotate;
    public Transform[] StvolTransformArr;
    public GameObject[] ParticleObjArr;
    /// <summary>
    /// Filled in Init with the same indexes as ParticleObjArr, so entry i is the ParticleSystem on
    /// ParticleObjArr[i].
    /// </summary>
    private ParticleSystem[] ParticleCachedArr;
    public GameObject DamageEffect;
    public AnimationCurve GunRollbackOffsetCurve;

    /// <summary>
    /// FREE_MOVE means idle. PREPARE_TO_PLAY_ANIMATION blends the pivots over
    /// PrepareAnimationTimeInSec. ANIMATION_PLAY runs any pending AnimationCallback and then drops
    /// back to FREE_MOVE.
    /// </summary>
    private enum ANIMATION_STATE_ENUM { FREE_MOVE, PREPARE_TO_PLAY_ANIMATION, ANIMATION_PLAY };
    private ANIMATION_STATE_ENUM m_currentState = ANIMATION_STATE_ENUM.FREE_MOVE;

    public enum ATTACK_TYPE_ENUM { DISABLE, GROUND_ONLY, GROUND_AND_AIR };
    /// <summary>
    /// SetChargeValue compares requests against this value, so a newly enabled cannon assumes
    /// GROUND_ONLY until told otherwise.
    /// </summary>
    private ATTACK_TYPE_ENUM m_currentAttackType = ATTACK_TYPE_ENUM.GROUND_ONLY;

    private float m_currentPrepareAnimationTime;
    private Quaternion m_prepareStartHRotation;
    private Quaternion m_prepareStartVRotation;
    /// <summary>
    /// Set to -30 degrees about X when leaving GROUND_AND_AIR for DISABLE, and to identity
    /// otherwise.
    /// </summary>
    private Quaternion m_prepareTargetVRotation;
    public float PrepareAnimationTimeInSec = 0.5f;

    /// <summary>
    /// Holds a deferred mode transition set by a smooth SetChargeValue call; Update invokes it once
    /// and then clears it.
    /// </summary>
    private Callback AnimationCallback;

    private bool m_isAttackNow;
    private float m_currentGunRollbackAnimationTime;
    public float GunRollbackAmplitude = 1f;
    /// <summary>
    /// Armed when an attack starts, so the damage effect appears only after the first full
    /// SHOT_TIME period has elapsed.
    /// </summary>
    private bool m_needActivateDamageEffect;

    private void OnEnable() {
        // The b_isInit guard makes the component lookups run only on the first enable.
        if (!b_isInit) { Init(); }
    }

    private void OnDisable() {
        StopAttackContinuousSoundImpl();
    }

    private bool b_isInit = false;
    private void Init() {
        // Every ParticleObjArr entry is expected to carry a ParticleSystem, because
        // SetupBulletParticle indexes both arrays together.
        ParticleCachedArr = new ParticleSystem[ParticleObjArr.Length];
        for (int i = 0; i < ParticleObjArr.Length; i++) {
            ParticleCachedArr[i] = ParticleObjArr[i].GetComponent<ParticleSystem>();
        }

        m_rootAnimationCached = AnimationRootObject.GetComponent<Animation>();

        b_isInit = true;
    }

    private void Update() {
        // The blend block runs before the ANIMATION_PLAY block, so on the frame the blend
        // finishes, the pending callback fires in the same Update.
        if (m_currentState == ANIMATION_STATE_ENUM.PREPARE_TO_PLAY_ANIMATION ) {
            m_currentPrepareAnimationTime += Time.deltaTime;

            // Quaternion.Lerp clamps its factor to 0..1, so overshoot on the last frame is
            // harmless. For example, with 0.5 s and 0.2 s elapsed, the factor is 0.4.
            float animationTime = m_currentPrepareAnimationTime / PrepareAnimationTimeInSec;
            
            HRotate.localRotation = Quaternion.Lerp(m_prepareStartHRotation, Quaternion.identity, animationTime);
            VRotate.localRotation = Quaternion.Lerp(m_prepareStartVRotation, m_prepareTargetVRotation, animationTime);

            if (m_currentPrepareAnimationTime >= PrepareAnimationTimeInSec) {
                // At the end both pivots snap to identity, including VRotate even when its blend
                // target was -30 degrees.
                HRotate.localRotation = Quaternion.identity;
                VRotate.localRotation = Quaternion.identity;

                m_currentState = ANIMATION_STATE_ENUM.ANIMATION_PLAY;
            }
        }

        // SetChargeValue also sets this state directly for smooth changes into an active mode, so
        // the callback runs on the next Update without any blend.
        if ( m_currentState == ANIMATION_STATE_ENUM.ANIMATION_PLAY ) {
            if (AnimationCallback != null) {
                Debug.LogWarning("AnimationPlayed");
                AnimationCallback();
                AnimationCallback = null;
            }
            m_currentState = ANIMATION_STATE_ENUM.FREE_MOVE;
        }

        if (m_isAttackNow) {
            m_currentGunRollbackAnimationTime += Time.deltaTime;

            // The ratio is taken before the timer wraps, so on the crossing frame it can exceed 1.
            // For example, 0.26 s gives 1.04.
            float animationTime = m_currentGunRollbackAnimationTime / SHOT_TIME;

            if (m_currentGunRollbackAnimationTime >= SHOT_TIME) {
                PlayShootSound();
                // Keeping the remainder stops the period from drifting. The 0.26 s above becomes
                // 0.01 s.
                m_currentGunRollbackAnimationTime %= SHOT_TIME;

                // This happens once per StartAttackContinuousffectsImpl call, on the first
                // completed period.
                if (m_needActivateDamageEffect) {
                    m_needActivateDamageEffect = false;
                    DamageEffect.SetActive(true);
                }
            }
            // The curve is sampled half a cycle ahead and wrapped into 0..1. Continuing the
            // example, 1.04 + 0.5 = 1.54 becomes 0.54, and at attack start the sample point is
            // 0.5.
            float animationTimeWithHalfOffset = animationTime + 0.5f;
            if (animationTimeWithHalfOffset > 1f) {
                animationTimeWithHalfOffset--;
            }
            // All barrels get the same recoil offset.
            for (int i = 0; i < StvolTransformArr.Length; i++ ) {
                GunRollbackOffset(StvolTransformArr[i], animationTimeWithHalfOffset);
            }

        }
    }

    /// <summary>
    /// Points every particle object at the target and sets their lifetimes to match the distance.
    /// It then places the damage effect at the target, turned to face back toward this cannon's
    /// position.
    /// </summary>
    public void ScaleRayToTarget(Vector3 in_position) {
        for (int i = 0; i < ParticleObjArr.Length; i++) {
            ParticleObjArr[i].transform.LookAt(in_position);
        }

        SetupBulletParticle(in_position);

        DamageEffect.transform.position = in_position;
        Vector3 DamageForwardVector = transform.position - in_position;
        DamageEffect.transform.rotation = Quaternion.LookRotation(DamageForwardVector);
    }

    /// <summary>
    /// The lifetime comes from the first particle's start speed and its distance to the target, and
    /// is applied to all particles. For example, 20 units at speed 40 gives 0.5 s. The method
    /// returns early if Init has not run or there are no particles.
    /// </summary>
    private void SetupBulletParticle(Vector3 in_position) {
        if ((ParticleCachedArr == null) || (ParticleCachedArr.Length == 0)) { return; }
        ParticleSystem particleZero = ParticleCachedArr[0];
        
        float distance = Vector3.Distance(ParticleObjArr[0].transform.position, in_position);
        float lifeTime = distance / particleZero.startSpeed;
        particleZero.startLifetime = lifeTime;
        for (int i = 1; i < ParticleObjArr.Length; i++) {
            ParticleCachedArr[i].startLifetime = lifeTime;
        }
    }

    /// <summary>
    /// Only the local Z position is overwritten; X and Y are kept.
    /// </summary>
    private void GunRollbackOffset(Transform in_gunTransform, float in_animationTime) {
        float offsetValue = GunRollbackOffsetCurve.Evaluate(in_animationTime) * GunRollbackAmplitude;

        Vector3 gunPosition = in_gunTransform.localPosition;
        gunPosition.z = offsetValue;
        in_gunTransform.localPosition = gunPosition;
    }

    /// <summary>
    /// The timer restarts at 0 and one shot sound plays immediately, so sounds follow at start and
    /// then every SHOT_TIME. The damage effect is hidden until the first period ends.
    /// </summary>
    public override void StartAttackContinuousffectsImpl() {
        m_isAttackNow = true;
        m_needActivateDamageEffect = true;
        DamageEffect.SetActive(false);
        m_currentGunRollbackAnimationTime = 0f;
        PlayShootSound();
        StartAttackContinuousSoundImpl();
    }

    /// <summary>
    /// After stopping the root Animation, the attack clip's end pose is sampled onto
    /// AnimationRootObject. The barrels are set to the curve value at 0 times the amplitude.
    /// </summary>
    public override void StopAttackContinuousffectsImpl() {
        m_isAttackNow = false;
        DamageEffect.SetActive(false);
        m_rootAnimationCached.Stop();
        ResetAnimationClipByName(AnimationRootObject, m_rootAnimationCached.GetClip(ATTACK_ANIMATION_NAME), true);
        for (int i = 0; i < StvolTransformArr.Length; i++) {
            GunRollbackOffset(StvolTransformArr[i], 0f);
        }
        StopAttackContinuousSoundImpl();
    }
    
    /// <summary>
    /// Samples a clip directly onto an object without playing it: its end pose when in_rewindOnEnd
    /// is true, otherwise its first frame. If either argument is null, it does nothing.
    /// </summary>
    public static void ResetAnimationClipByName(GameObject in_gameObj, AnimationClip in_clip, bool in_rewindOnEnd) {
        if ( (in_clip != null) && (in_gameObj != null) ) {
            in_clip.SampleAnimation(in_gameObj, (in_rewindOnEnd == false) ? 0f : in_clip.length);
        }
    }
    
    private void PlayShootSound() {
        string soundName = "blaster_shot";
        DarkTonic.MasterAudio.MasterAudioHelper.Play3DSound(soundName, this.transform);
    }
    private void PlaySwitchEnableModeSound(bool in_toActive) {
        string soundName = (in_toActive == false) ? FronActiveToDisable_SOUND : FromDisableToActive_SOUND;
        DarkTonic.MasterAudio.MasterAudioHelper.Play3DSound(soundName, this.transform);
    }

    private void PlaySwitchAttackTypeSound() {
        string soundName = SwitchGroundAndAir_GroundOnly_SOUND;
        MasterAudioHelper.Play3DSound(soundName, this.transform);
    }
    
    /// <summary>
    /// Requesting the current mode returns without any change. A smooth change to DISABLE starts
    /// the pivot blend from the current rotations. Other smooth changes skip straight to
    /// ANIMATION_PLAY. A non-smooth change sets FREE_MOVE, which stops any running blend.
    /// </summary>
    public void SetChargeValue(ATTACK_TYPE_ENUM in_attackType, bool in_smooth) {
        if (m_currentAttackType == in_attackType) { return; }
        if (in_smooth == true) {
            if(in_attackType == ATTACK_TYPE_ENUM.DISABLE) {
                m_currentState = ANIMATION_STATE_ENUM.PREPARE_TO_PLAY_ANIMATION;
                m_currentPrepareAnimationTime = 0f;
                m_prepareStartHRotation = HRotate.localRotation;
                m_prepareStartVRotation = VRotate.localRotation;
                // m_currentAttackType still holds the previous mode here; it is only updated at
                // the end of the method.
                if (m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR) {
                    m_prepareTargetVRotation = Quaternion.Euler(-30f, 0f, 0f);
                } else {
                    m_prepareTargetVRotation = Quaternion.identity;
                }
            } else {
                m_currentState = ANIMATION_STATE_ENUM.ANIMATION_PLAY;
            }
        } else {
            m_currentState = ANIMATION_STATE_ENUM.FREE_MOVE;
        }


        // The six branches cover every ordered pair of distinct modes, and equal modes already
        // returned, so exactly one branch runs. In the smooth case the stored closure replaces any
        // pending callback.
        if ((in_attackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR) && (m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_ONLY)) {
            if (in_smooth == true) {
                AnimationCallback = delegate () { PlayAnimationFromGroundOnly2GroundAndAir(true); };
            } else {
                PlayAnimationFromGroundOnly2GroundAndAir(false);
            }
        } else if ((in_attackType == ATTACK_TYPE_ENUM.GROUND_ONLY) && (m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR)) {
            if (in_smooth == true) {
                AnimationCallback = delegate () { PlayAnimationFromGroundAndAir2GroundOnly(true); };
            } else {
                PlayAnimationFromGroundAndAir2GroundOnly(false);
            }
        } else if ((in_attackType == ATTACK_TYPE_ENUM.DISABLE) && (m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_ONLY)) {
            if (in_smooth == true) {
                AnimationCallback = delegate () { PlayAnimationFromGroundOnly2Disable(true); };
            } else {
                PlayAnimationFromGroundOnly2Disable(false);
            }
        } else if ((in_attackType == ATTACK_TYPE_ENUM.GROUND_ONLY) && (m_currentAttackType == ATTACK_TYPE_ENUM.DISABLE)) {
            if (in_smooth == true) {
                AnimationCallback = delegate () { PlayAnimationFromDisable2GroundOnly(true); };
            } else {
                PlayAnimationFromDisable2GroundOnly(false);
            }
        } else if ((in_attackType == ATTACK_TYPE_ENUM.DISABLE) && (m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR)) {
            if (in_smooth == true) {
                AnimationCallback = delegate () { PlayAnimationFromGroundAndAir2Disable(true); };
            } else {
                PlayAnimationFromGroundAndAir2Disable(false);
            }
        } else if ((in_attackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR) && (m_currentAttackType == ATTACK_TYPE_ENUM.DISABLE)) {
            if (in_smooth == true) {
                AnimationCallback = delegate () { PlayAnimationFromDisable2GroundAndAir(true); };
            } else {
                PlayAnimationFromDisable2GroundAndAir(false);
            }
        }
        // This is updated last because every branch above compares against the old mode.
        m_currentAttackType = in_attackType;
    }

    /// <summary>
    /// The smooth path queues active_deactivate to play backward from near its end, then queues
    /// air_ground forward. The non-smooth path applies the first frame of active_deactivate and
    /// then the end of air_ground; the later sample wins on any property both clips animate.
    /// </summary>
    private void PlayAnimationFromDisable2GroundAndAir(bool in_smooth) {
        if (in_smooth == true) {
            AnimationState enableAnimation = m_rootAnimationCached.PlayQueued(ACTIVE_DEACTIVATE_ANIMATION_NAME);
            enableAnimation.speed = -1f;
            enableAnimation.normalizedTime = 0.99f;
            m_rootAnimationCached.PlayQueued(AIR_GROUND_SWITCH_ANIMATION_NAME);
            PlaySwitchEnableModeSound(true);
        } else {
            ResetAnimationClipByName(AnimationRootObject, m_rootAnimationCached.GetClip(ACTIVE_DEACTIVATE_ANIMATION_NAME), false);
            ResetAnimationClipByName(AnimationRootObject, m_rootAnimationCached.GetClip(AIR_GROUND_SWITCH_ANIMATION_NAME), true);
        }
    }

    /// <summary>
    /// Mirror of the enable path. Air_ground plays backward from near its end, then
    /// active_deactivate plays forward. Instantly, this means air_ground's first frame followed by
    /// active_deactivate's end pose.
    /// </summary>
    private void PlayAnimationFromGroundAndAir2Disable(bool in_smooth) {
        if (in_smooth == true) {
            AnimationState disableAnimation = m_rootAnimationCached.PlayQueued(AIR_GROUND_SWITCH_ANIMATION_NAME);
            disableAnimation.speed = -1f;
            disableAnimation.normalizedTime = 0.99f;
            m_rootAnimationCached.PlayQueued(ACTIVE_DEACTIVATE_ANIMATION_NAME);
            PlaySwitchEnableModeSound(false);
        } else {
            ResetAnimationClipByName(AnimationRootObject, m_rootAnimationCached.GetClip(AIR_GROUND_SWITCH_ANIMATION_NAME), false);
            ResetAnimationClipByName(AnimationRootObject, m_rootAnimationCached.GetClip(ACTIVE_DEACTIVATE_ANIMATION_NAME), true);
        }
    }
    /// <summary>
    /// Plays active_deactivate backward from its end at once, without queuing; the instant path
    /// applies its first frame.
    /// </summary>
    private void PlayAnimationFromDisable2GroundOnly(bool in_smooth) {
        if(in_smooth == true) {
            AnimationState enableAnimation = m_rootAnimationCached[ACTIVE_DEACTIVATE_ANIMATION_NAME];
            enableAnimation.speed = -1.0f;
            enableAnimation.normalizedTime = 1f;
            m_rootAnimationCached.Play(ACTIVE_DEACTIVATE_ANIMATION_NAME);
            PlaySwitchEnableModeSound(true);
        } else {
            ResetAnimationClipByName(AnimationRootObject, m_rootAnimationCached.GetClip(ACTIVE_DEACTIVATE_ANIMATION_NAME), false);
        }
    }
    /// <summary>
    /// Plays active_deactivate forward from its start; the instant path applies its end pose.
    /// </summary>
    private void PlayAnimationFromGroundOnly2Disable(bool in_smooth) {
        if(in_smooth == true) {
            AnimationState disableAnimation = m_rootAnimationCached[ACTIVE_DEACTIVATE_ANIMATION_NAME];
            disableAnimation.speed = 1;
            disableAnimation.normalizedTime = 0.0f;
            m_rootAnimationCached.Play(ACTIVE_DEACTIVATE_ANIMATION_NAME);
            PlaySwitchEnableModeSound(false);
        } else {
            ResetAnimationClipByName(AnimationRootObject, m_rootAnimationCached.GetClip(ACTIVE_DEACTIVATE_ANIMATION_NAME), true);
        }
    }
    /// <summary>
    /// Plays air_ground backward from its end; the instant path applies its first frame.
    /// </summary>
    private void PlayAnimationFromGroundAndAir2GroundOnly(bool in_smooth) {
        if(in_smooth == true) {
            AnimationState groundOnlyAnimation = m_rootAnimationCached[AIR_GROUND_SWITCH_ANIMATION_NAME];
            groundOnlyAnimation.speed = -1f;
            groundOnlyAnimation.normalizedTime = 1f;
            m_rootAnimationCached.Play(AIR_GROUND_SWITCH_ANIMATION_NAME);
            PlaySwitchAttackTypeSound();
        } else {
            ResetAnimationClipByName(AnimationRootObject, m_rootAnimationCached.GetClip(AIR_GROUND_SWITCH_ANIMATION_NAME), false);
        }
    }
    /// <summary>
    /// Plays air_ground forward from its start; the instant path applies its end pose.
    /// </summary>
    private void PlayAnimationFromGroundOnly2GroundAndAir(bool in_smooth) {
        if(in_smooth == true) {
            AnimationState enableGroundAndAirAnimation = m_rootAnimationCached[AIR_GROUND_SWITCH_ANIMATION_NAME];
            enableGroundAndAirAnimation.speed = 1;
            enableGroundAndAirAnimation.normalizedTime = 0.0f;
            m_rootAnimationCached.Play(AIR_GROUND_SWITCH_ANIMATION_NAME);
            PlaySwitchAttackTypeSound();
        } else {
            ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.GetComponent<Animation>().GetClip(AIR_GROUND_SWITCH_ANIMATION_NAME), true);
        }
    }

    public void StartAttackContinuousSoundImpl() {

    }

    public void StopAttackContinuousSoundImpl() {

    }
}
