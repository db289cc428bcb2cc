/*
 * Plays a twin-gun ray attack as timed prepare, shot and after-shot phases. DoFire builds one
 * OneSideShotEffect per gun on first use and restarts the clock. Update derives the phase from
 * elapsed time, lets TryChangeAttackState switch visibility and snapshot gun rotations at each
 * boundary, then gives both sides a 0–1 progress value. Stopping, disabling or passing the cycle's
 * end returns to NONE with the rays hidden.
 */
using UnityEngine;

public class ThorShotViewController : EffectsControllerBase
{
    /// <summary>
    /// Total cycle length in seconds. The after-shot phase gets whatever remains after
    /// StartFireDelay plus FireTimeLenght.
    /// </summary>
    const float ATTACK_TIME_LENGHT = 2.5f;

    public ThorShotViewControllerPropHolder PropHolder;
    public int EffectPartsIndex = 0;
    public Transform GunTransformL;
    public Transform GunTransformR;
    public Transform RootTransform;
    
    /// <summary>
    /// Both rays share this material after TryInitShot, so one UV update scrolls both of them.
    /// </summary>
    private Material m_rayLineRenderMat;

    private bool m_shotEffectIsInit = false;
    private ATTACK_STATE m_currentAttackState = ATTACK_STATE.NONE;
    private float m_currentAnimationTime = 0f;
    private OneSideShotEffect m_shotEffectSideL;
    private OneSideShotEffect m_shotEffectSideR;
    private float m_shotValue = 0f;
    private Vector2 m_rayUVOffset = Vector2.zero;
    private float m_afterShotTimeLenght = 1f;
    private float m_afterShotTimeStart = 1f;
    /// <summary>
    /// Depth of the target sweep. It stays 3 until OnTargetChangeImpl measures a real target.
    /// </summary>
    private float m_distanceToTarget = 3f;
    
    public override void StartAttackRepeatableEffectsImpl()
    {
        this.DoFire();
    }

    public override void StopAttackRepeatableEffectsImpl()
    {
        this.Reset();
    }

    /// <summary>
    /// NONE makes Update return early. The visibility calls are guarded because the sides exist
    /// only after the first DoFire.
    /// </summary>
    private void Reset()
    {
        this.m_currentAnimationTime = 0f;
        this.m_currentAttackState = ATTACK_STATE.NONE;
        if (this.m_shotEffectIsInit)
        {
            this.m_shotEffectSideL.SetRayVisibility(false);
            this.m_shotEffectSideR.SetRayVisibility(false);
            this.m_shotEffectSideL.SetTargetVisibility(false);
            this.m_shotEffectSideR.SetTargetVisibility(false);
        }
    }


    private void OnDisable()
    {
        this.Reset();
    }

    /// <summary>
    /// Takes the world distance from the target's object to RootTransform. A null attacker, target
    /// or target object keeps the previous distance.
    /// </summary>
    public override void OnTargetChangeImpl(AttackerBattleMapObject in_attacker)
    {
        if (in_attacker == null)
        {
            return;
        }

        if (in_attacker.Target == null)
        {
            return;
        }

        if (in_attacker.Target.GameObject == null)
        {
            return;
        }
        
        this.m_distanceToTarget =
            Vector3.Distance(in_attacker.Target.GameObject.transform.position, RootTransform.position);

    }

    /// <summary>
    /// Restarts from zero, even mid-cycle. The state is set directly, so the first Update sees no
    /// transition and the prepare lerp starts from the rotation saved at the last state change.
    /// </summary>
    public void DoFire()
    {
        this.TryInitShot();
        this.m_currentAnimationTime = 0f;
        this.m_currentAttackState = ATTACK_STATE.PREPARE_SHOT;
    }

    void TryInitShot()
    {
        if (this.m_shotEffectIsInit)
            return;

        this.m_shotEffectIsInit = true;
        this.m_shotEffectSideL = new OneSideShotEffect(PropHolder, EffectPartsIndex, GunTransformL,
            RootTransform, true);
        m_shotEffectSideR = new OneSideShotEffect(PropHolder, EffectPartsIndex, GunTransformR,
            RootTransform, false);

        // The left ray's material is assigned to the right renderer and kept here.
        m_rayLineRenderMat = this.m_shotEffectSideR.RayMaterial = this.m_shotEffectSideL.RayMaterial;

        // With StartFireDelay 0.5 and FireTimeLenght 1.5, the after-shot phase starts at 2.0 and
        // lasts 0.5 seconds.
        this.m_afterShotTimeStart = this.PropHolder.StartFireDelay + this.PropHolder.FireTimeLenght;
        this.m_afterShotTimeLenght = ATTACK_TIME_LENGHT - this.m_afterShotTimeStart;

        this.m_shotEffectSideL.SaveCurrentRotationOfGun();
        this.m_shotEffectSideR.SaveCurrentRotationOfGun();
    }

    void Update()
    {
        if (m_currentAttackState == ATTACK_STATE.NONE)
            return;
        
        float deltaTime = Time.deltaTime;
        m_currentAnimationTime += deltaTime;

        // The phase stays NONE once time reaches ATTACK_TIME_LENGHT, so TryChangeAttackState hides
        // everything and later updates stop. With the timings above, t = 0.3 falls in
        // PREPARE_SHOT, 1.25 in SHOT and 2.25 in AFTER_SHOT.
        ATTACK_STATE attackState = ATTACK_STATE.NONE;
        if (m_currentAnimationTime < PropHolder.StartFireDelay)
        {
            attackState = ATTACK_STATE.PREPARE_SHOT;
        }
        else
        {
            if (m_currentAnimationTime < this.m_afterShotTimeStart )
            {
                attackState = ATTACK_STATE.SHOT;
            }
            else
            {
                if (m_currentAnimationTime < ATTACK_TIME_LENGHT)
                {
                    attackState = ATTACK_STATE.AFTER_SHOT;
                }
            }
        }

        // This runs before the switch, so the snapshot and visibility change happen before the new
        // phase first moves the guns.
        TryChangeAttackState(attackState);
        
        switch (attackState)
        {
                case ATTACK_STATE.PREPARE_SHOT:
                    // At t = 0.3 of a 0.5 delay, the guns are 60% of the way from the snapshot to
                    // their first aim.
                    float prepareValue = m_currentAnimationTime/PropHolder.StartFireDelay;
                    m_shotEffectSideL.MoveGunTransformByState(true, this.m_distanceToTarget, prepareValue);
                    m_shotEffectSideR.MoveGunTransformByState(true, this.m_distanceToTarget, prepareValue);
                    break;

                case ATTACK_STATE.SHOT:
                    // At t = 1.25, (1.25 - 0.5) / 1.5 = 0.5, which is the middle of the sweep.
                    float shotValue = (m_currentAnimationTime - this.PropHolder.StartFireDelay) / PropHolder.FireTimeLenght;
                    m_shotValue = shotValue;
                    m_shotEffectSideL.TargetMove(shotValue, this.m_distanceToTarget);
                    m_shotEffectSideR.TargetMove(shotValue, this.m_distanceToTarget);
                    float rayScale = PropHolder.RayScaleWhileFireCurve.Evaluate(this.m_shotValue);
                    m_shotEffectSideL.RayScale(rayScale);
                    m_shotEffectSideR.RayScale(rayScale);

                    // Each offset wraps back into 0–1 once it passes 1, so 1.3 becomes 0.3.
                    m_rayUVOffset.x += deltaTime * PropHolder.OutlineShapeMoveSpeed;
                    if (m_rayUVOffset.x > 1f)
                    {
                        m_rayUVOffset.x %= 1f;
                    }

                    m_rayUVOffset.y += deltaTime * PropHolder.InlineShapeMoveSpeed;
                    if (m_rayUVOffset.y > 1f)
                    {
                        m_rayUVOffset.y %= 1f;
                    }


                    m_rayLineRenderMat.mainTextureOffset = m_rayUVOffset;
                    // Tiling grows with ray length to keep texture density constant along the
                    // beam. The left ray's length is used for both rays.
                    m_rayLineRenderMat.mainTextureScale = new Vector2(this.PropHolder.OutlineShapeScale,
                                                          this.PropHolder.InlineShapeScale) * m_shotEffectSideL.RayLenght;
                    break;

                case ATTACK_STATE.AFTER_SHOT:
                    // At t = 2.25, (2.25 - 2.0) / 0.5 = 0.5, which is halfway to the rest pose.
                    float AfterValue = (m_currentAnimationTime - m_afterShotTimeStart) / m_afterShotTimeLenght;
                    m_shotEffectSideL.MoveGunTransformByState(false, this.m_distanceToTarget, AfterValue);
                    m_shotEffectSideR.MoveGunTransformByState(false, this.m_distanceToTarget, AfterValue);
                    break;
        }

        
    }

    /// <summary>
    /// Each real change snapshots both gun rotations. SHOT shows the rays and targets and starts
    /// target emission. Every other phase hides the rays and stops emission, and only AFTER_SHOT
    /// keeps the targets visible.
    /// </summary>
    void TryChangeAttackState(ATTACK_STATE in_state)
    {
        if (this.m_currentAttackState == in_state)
            return;
        
        this.m_currentAttackState = in_state;
        this.m_shotEffectSideL.SaveCurrentRotationOfGun();
        this.m_shotEffectSideR.SaveCurrentRotationOfGun();


        if (in_state == ATTACK_STATE.SHOT)
        {
           this.m_shotEffectSideL.SetRayVisibility(true);
           this.m_shotEffectSideR.SetRayVisibility(true);
           this.m_shotEffectSideL.SetTargetVisibility(true);
           this.m_shotEffectSideR.SetTargetVisibility(true);

           this.m_shotEffectSideL.SetTargetPSEmmit(true);
           this.m_shotEffectSideR.SetTargetPSEmmit(true);
        }
        else
        {            
            this.m_shotEffectSideL.SetRayVisibility(false);
            this.m_shotEffectSideR.SetRayVisibility(false);
            this.m_shotEffectSideL.SetTargetPSEmmit(false);
            this.m_shotEffectSideR.SetTargetPSEmmit(false);
            if (in_state != ATTACK_STATE.AFTER_SHOT)
            {
                this.m_shotEffectSideL.SetTargetVisibility(false);
                this.m_shotEffectSideR.SetTargetVisibility(false);
            }
        }
    }

    enum ATTACK_STATE
    {
        NONE,
        PREPARE_SHOT,
        SHOT,
        AFTER_SHOT
    }
}

/// <summary>
/// Owns one gun's ray and target marker and aims them for ThorShotViewController.
/// </summary>
public class OneSideShotEffect
{
    Quaternion m_startGunRotation = Quaternion.identity;
    private bool m_isLeft = false;

    private ThorShotViewControllerPropHolder m_propHolder = null;
    private Transform m_gunTransform;

    GameObject m_rayObj;
    private LineRenderer m_rayLineRender;
    private Transform m_rayTransform;
    private float m_rayLenght;

    GameObject m_targetObj;
    Transform m_targetTransform;
    private ParticleSystem m_targetBlinkPS;
    private ParticleSystem m_targetFirePS;

    /// <summary>
    /// Instantiates Ray under the gun, TargetBlink under the target root and TargetFire under the
    /// blink marker, zeroing each local transform. All of them start hidden and not emitting.
    /// </summary>
    public OneSideShotEffect(ThorShotViewControllerPropHolder in_propHolder, int in_effectPartsIndex, Transform in_gunTransform, Transform in_targetRootTransform, bool in_isLeft)
    {
        this.m_propHolder = in_propHolder;
        ThorShotEffectParts rayParts = in_propHolder.ThorShotEffectPartsArray[in_effectPartsIndex];

        this.m_gunTransform = in_gunTransform;
        this.m_isLeft = in_isLeft;

        m_rayObj = GameObject.Instantiate(rayParts.Ray) as GameObject;
        this.m_rayTransform = m_rayObj.transform;
        this.m_rayTransform.parent = in_gunTransform;
        ResetTransformHelper(m_rayTransform);

        var offset = rayParts.RayOffset;
        // Mirrors the offset for the left gun, so (0.2, 0, 0) becomes (-0.2, 0, 0).
        if (in_isLeft)
            offset.x = -offset.x;
        this.m_rayTransform.localPosition = offset;

        this.m_rayLineRender = m_rayObj.GetComponent<LineRenderer>();

        m_rayObj.SetActive(false);

        m_targetObj = GameObject.Instantiate(rayParts.TargetBlink) as GameObject;
        m_targetTransform = m_targetObj.transform;
        m_targetTransform.parent = in_targetRootTransform;
        ResetTransformHelper(m_targetTransform);
        this.m_targetBlinkPS = m_targetObj.GetComponent<ParticleSystem>();

        var targetFire = GameObject.Instantiate(rayParts.TargetFire) as GameObject;
        var targetFireTransform = targetFire.transform;
        targetFireTransform.parent = this.m_targetTransform;
        ResetTransformHelper(targetFireTransform);
        this.m_targetFirePS = targetFire.GetComponent<ParticleSystem>();
        this.SetTargetPSEmmit(false);

        this.m_targetObj.SetActive(false);
    }

    public Material RayMaterial
    {
        get { return this.m_rayObj.GetComponent<Renderer>().material; }
        set { this.m_rayObj.GetComponent<Renderer>().material = value; }
    }
    
    /// <summary>
    /// Maps in_value 0–1 to t = -1..1. x is patternSize.x times t, and z is patternSize.y times the
    /// curve at |t|, signed by t and pushed out by in_distance. The left side reverses in_value and
    /// negates y, so at 0.75 the right side has t = 0.5 and the left has t = -0.5: mirrored in x
    /// with equal z. The gun and ray then face the marker, and the line's end point is set at the
    /// measured length.
    /// </summary>
    public void TargetMove(float in_value, float in_distance)
    {
        var patternSize = this.m_propHolder.TargetPatternDimension;
        
        if (this.m_isLeft)
        {
            in_value = 1f - in_value;
            patternSize.y = -patternSize.y;
        }

        Vector3 targetPos = Vector3.zero;
        var t = in_value * 2f - 1;
     
        targetPos.x = patternSize.x * t;
        targetPos.z = patternSize.y * this.m_propHolder.TargetMoveCurveY.Evaluate(Mathf.Abs(t));
        targetPos.z *= (t < 0) ? -1 : 1;
        targetPos.z += in_distance;
        targetPos.y = 0.5f;  
        
        m_targetTransform.localPosition = targetPos;
        m_gunTransform.LookAt(m_targetTransform);
        m_rayTransform.LookAt(m_targetTransform);
        var rayPos = m_rayTransform.position;
        m_rayLenght = Vector3.Distance(rayPos, m_targetTransform.position);
        m_rayLineRender.SetPosition(1, new Vector3(0, 0, m_rayLenght));
        
    }

    public void SaveCurrentRotationOfGun()
    {
        m_startGunRotation = m_gunTransform.localRotation;
    }

    /// <summary>
    /// Before the shot, TargetMove(0) yields the first aim, which is replaced by a lerp from the
    /// snapshot. After the shot, the gun lerps toward a fixed local rotation of 270 degrees about
    /// y.
    /// </summary>
    public void MoveGunTransformByState(bool in_isBeforeShotMove, float in_distance, float in_value)
    {
        if (in_isBeforeShotMove)
        {
            TargetMove(0f, in_distance);
            Quaternion currentLookAtRotation = m_gunTransform.localRotation;
            m_gunTransform.localRotation = Quaternion.Lerp(m_startGunRotation, currentLookAtRotation, in_value);
        }
        else
        {
            this.m_gunTransform.localRotation = Quaternion.Lerp(m_startGunRotation, Quaternion.Euler(0f,270f,0f), in_value);
        }
    }

    public void SetRayVisibility(bool in_isVisible)
    {
        this.m_rayObj.SetActive(in_isVisible);
    }

    public void SetTargetVisibility(bool in_isVisible)
    {
        this.m_targetObj.SetActive(in_isVisible);
    }

    public void SetTargetPSEmmit(bool in_emmit)
    {

        ParticleHelper.EnableEmission(this.m_targetFirePS, in_emmit);
        ParticleHelper.EnableEmission(this.m_targetBlinkPS, in_emmit);
    }
    
    public void UpdateTarget(float in_value)
    {
    }

    public float RayLenght
    {
        get { return this.m_rayLenght; }
    }
    
    void ResetTransformHelper(Transform in_transform)
    {
        in_transform.localRotation = Quaternion.identity;
        in_transform.localScale = Vector3.one;
        in_transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Width is 0.3 at the start and 0.5 at the end, times the curve value, so a value of 2 gives
    /// 0.6 and 1.0.
    /// </summary>
    public void RayScale(float in_float)
    {
        float minimalOuter = 0.3f;
        float minimalInline = 0.5f;
        
        float outer = minimalOuter * in_float;
        float inner = minimalInline * in_float;
        m_rayLineRender.SetWidth(outer, inner);
    }
}
