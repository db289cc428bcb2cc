/*
 * Animates a twin-gun attacker: it turns its body toward the current target, and for each shot it
 * plays a short timed sequence of muzzle flashes, gun recoil and fading bullet trails from two
 * barrels, emitting one hit particle at the end of each trail. Attack-state hooks from
 * EffectsControllerBase start, stop or reset this sequence, and OnTargetChangeImpl supplies the
 * target that Update aims at and that BuildBulletTrail shoots at. Shot progress is shared between
 * these entry points and Update through m_shotTime and m_shotComplited.
 */
using UnityEngine;

public class DragonflyViewController : EffectsControllerBase {
    public float ShotAnimationTime = 1f;
    public bool UnscaledDeltaTime;
    public Transform BodyTransform;
    public Transform GunTransform;
    public GameObject MuzzleR;
    public GameObject MuzzleL;
    public GameObject BulletTrailR;
    public GameObject BulletTrailL;
    public ParticleSystem DamageParticleSystem;
    public AnimationCurve GunRollbackOffsetCurve;
    public AnimationCurve GunMuzzleEnableCurve;
    public AnimationCurve TrailTransparencyCurve;

    private Material m_trailMaterial;
    private Material m_shotMaterial;

    /// <summary>
    /// Seconds since the current shot began; the shot curves are sampled in seconds, not in
    /// normalized time.
    /// </summary>
    private float m_shotTime;
    private float TARGET_ROTATION_SPEED = 1;
    private float GUN_BODY_DISTANCE = 0.4f;
    /// <summary>
    /// A 0..1 blend weight between the rest pose and facing the target, moved by
    /// TARGET_ROTATION_SPEED per second.
    /// </summary>
    private float m_lookAtTargetValue;
    private MapObject m_target;
    private int m_tintColorShaderPropID;

    private LineRenderer m_lineRenderR;
    private LineRenderer m_lineRenderL;

    /// <summary>
    /// True while no shot is running; Update advances m_shotTime only while this is false.
    /// </summary>
    private bool m_shotComplited = true;

    private bool m_isInit;

    private void Awake() {
        TryInit();
    }

    private void TryInit() {
        if (m_isInit) {
            return;
        }
        m_isInit = true;

        m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");

        m_trailMaterial = BulletTrailR.GetComponent<LineRenderer>().material;
        // Both trails share one material instance, so a single tint write in TrailTransparency
        // fades both of them.
        BulletTrailL.GetComponent<LineRenderer>().material = m_trailMaterial;
        
        m_shotMaterial = DamageParticleSystem.GetComponent<Renderer>().material;
        int queue = m_trailMaterial.renderQueue;
        // Putting the hit particles one render-queue slot after the trails draws them over the
        // trails.
        m_shotMaterial.renderQueue = queue + 1;

        m_lineRenderR = BulletTrailR.GetComponent<LineRenderer>();
        m_lineRenderL = BulletTrailL.GetComponent<LineRenderer>();
    }

    /// <summary>
    /// Shoots at any transform, treating it as a unit so that both trails end exactly at its
    /// position; a null transform is ignored.
    /// </summary>
    public void DoShotToTargetTransform(Transform in_targetTransform) {
        if (in_targetTransform == null) {
            return;
        }

        ResetShotAnimation();
        // ResetShotAnimation marks the shot as complete, so the flag has to be cleared after that
        // call to start the new shot.
        m_shotComplited = false;

        BuildBulletTrail(true, in_targetTransform.position);
    }

    public override void OnLeaveAttackStateImpl() {
        base.OnLeaveAttackStateImpl();
        ResetShot();
    }

    /// <summary>
    /// Returns the view to idle: it drops the target, straightens the body, applies each shot
    /// curve's value at time 0 and stops the shot.
    /// </summary>
    private void ResetShot() {
        m_target = null;
        BodyTransform.localRotation = Quaternion.identity;
        GunMuzzleEnable(0f);
        GunRollbackOffset(0);
        TrailTransparency(0f);
        ResetShotAnimation();
    }

    public override void StartAttackRepeatableEffectsImpl() {
        ResetShotAnimation();
        m_shotComplited = false;
        // This overload needs a target that has a DamagePoint; without one, the shot timer still
        // runs but no new trail or particle is built.
        BuildBulletTrail();
    }

    public override void StopAttackRepeatableEffectsImpl() {
        ResetShotAnimation();
    }

    public override void StopAttackContinuousffectsImpl() {
        m_target = null;
    }

    public override void OnTargetChangeImpl(AttackerBattleMapObject in_attacker) {
        if (in_attacker == null) {
            return;
        }

        if (in_attacker.Target != null) {
            // Starting the blend weight at 0 makes the body turn smoothly toward a new target
            // instead of snapping to it.
            m_lookAtTargetValue = 0f;
            m_target = in_attacker.Target;
        } else {
            m_target = null;
        }
    }

    private void OnDisable() {
        ResetShot();
    }

    public void Update() {
        float deltaTime = UnscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime;

        if (!m_shotComplited) {
            m_shotTime += deltaTime;
            GunMuzzleEnable(m_shotTime);
            GunRollbackOffset(m_shotTime);
            TrailTransparency(m_shotTime);

            // Once the shot duration has passed the sequence stops, and the last values applied
            // stay in place until the next shot or reset.
            if (m_shotTime >= ShotAnimationTime) {
                ResetShotAnimation();
            }
        }

        if (m_target == null) {
            m_lookAtTargetValue -= deltaTime * TARGET_ROTATION_SPEED;
            m_lookAtTargetValue = Mathf.Clamp01(m_lookAtTargetValue);
            // Without a target the weight decays toward 0, so the body eases back to its rest
            // rotation; at speed 1 this takes about one second.
            BodyTransform.localRotation = Quaternion.Lerp(Quaternion.identity, BodyTransform.localRotation, m_lookAtTargetValue);
        } else {
            m_lookAtTargetValue += deltaTime * TARGET_ROTATION_SPEED;
            m_lookAtTargetValue = Mathf.Clamp01(m_lookAtTargetValue);
            // Aims at the target's DamagePoint when it has one, and otherwise at its map position
            // converted with ToVector3_XZ.
            Vector3 lookPos = (m_target.DamagePoint != null) ? m_target.DamagePoint.position : m_target.Position.ToVector3_XZ();
            Vector3 dir = lookPos - BodyTransform.position;
            Quaternion rotation = Quaternion.LookRotation(dir);
            // The lerp starts from the current rotation each frame, so while the weight is below 1
            // the body closes only part of the remaining gap per frame.
            BodyTransform.rotation = Quaternion.Lerp(BodyTransform.rotation, rotation, m_lookAtTargetValue);
        }
    }

    private void ResetShotAnimation() {
        m_shotTime = 0.0f;
        m_shotComplited = true;
    }

    private void GunRollbackOffset(float in_animationTime) {
        float value = GunRollbackOffsetCurve.Evaluate(in_animationTime);
        Vector3 localPosition = GunTransform.localPosition;
        localPosition.z = value;
        GunTransform.localPosition = localPosition;
    }

    private void GunMuzzleEnable(float in_animationTime) {
        float value = GunMuzzleEnableCurve.Evaluate(in_animationTime);
        bool doEnable = value > 0.0f;
        MuzzleR.SetActive(doEnable);
        MuzzleL.SetActive(doEnable);
    }

    private void TrailTransparency(float in_animationTime) {
        Color color = Color.white;
        color.a = TrailTransparencyCurve.Evaluate(in_animationTime);
        // Alpha at or near zero disables both line renderers instead of drawing invisible trails.
        if (color.a > float.Epsilon) {
            m_lineRenderL.enabled = m_lineRenderR.enabled = true;
            m_trailMaterial.SetColor(m_tintColorShaderPropID, color);
        } else {
            m_lineRenderL.enabled = m_lineRenderR.enabled = false;
        }
    }
    
    private void BuildBulletTrail() {
        if (m_target == null || m_target.DamagePoint == null) {
            return;
        }
        bool targetIsUnit = m_target is Unit;
        Vector3 damagePointInWorldSpace = m_target.DamagePoint.position;

        BuildBulletTrail(targetIsUnit, damagePointInWorldSpace);
    }

    private void BuildBulletTrail(bool in_targetIsUnit, Vector3 in_damagePointInWorldSpace) {
        TryInit();

        Vector3 secondRayDestination, firstRayDestination;
        if (in_targetIsUnit) {
            // For unit targets, both trails meet at the damage point.
            firstRayDestination = secondRayDestination = in_damagePointInWorldSpace;
        } else {
            // For other targets, both trails run parallel along the body-to-target vector
            // shortened by GUN_BODY_DISTANCE; e.g. a target 5 units away gives a 4.6-unit offset
            // added to each barrel position.
            Vector3 targetVector = in_damagePointInWorldSpace - BodyTransform.position;
            targetVector -= targetVector.normalized * GUN_BODY_DISTANCE;
            Quaternion lookRotation = Quaternion.LookRotation(targetVector);
            Quaternion backupBodyTransformRotation = BodyTransform.localRotation;
            // The body is turned to face the target for a moment so that the barrel positions are
            // read in the aiming pose; the old local rotation is restored afterwards.
            BodyTransform.rotation = lookRotation;

            firstRayDestination = BulletTrailL.transform.position + targetVector;
            secondRayDestination = BulletTrailR.transform.position + targetVector;
            BodyTransform.localRotation = backupBodyTransformRotation;
        }

        m_lineRenderR.SetPosition(0, BulletTrailR.transform.position);
        m_lineRenderR.SetPosition(1, secondRayDestination);

        m_lineRenderL.SetPosition(0, BulletTrailL.transform.position);
        m_lineRenderL.SetPosition(1, firstRayDestination);

        // The hit particles start from the particle system's reference settings, which
        // EmitParticleAtPosition then overrides for each hit.
        ParticleSystem.EmitParams ep = ParticleHelper.GetReferenceParticleFromSystem(DamageParticleSystem);
        EmitParticleAtPosition(secondRayDestination, ep);
        EmitParticleAtPosition(firstRayDestination, ep);
    }

    private void EmitParticleAtPosition(Vector3 endPosLineRenderR, ParticleSystem.EmitParams ep) {
        // EmitParams is a struct passed by value, so the changes made here stay inside this call.
        ep.position = endPosLineRenderR;
        ep.velocity = Vector3.zero;
        ep.startSize = 1.5f;
        ep.startLifetime = 0.5f;
        ep.startColor = Color.white;
        DamageParticleSystem.Emit(ep, 1);
    }
}
