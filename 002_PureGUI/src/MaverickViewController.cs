/// <summary>
/// Animates a unit's jet flames and a one-shot fly-away motion, and spawns explosion effects. The
/// base class's special-move and animation-change callbacks only set flags. Each frame, Update
/// advances the jet amplitude and a noise phase for each flame, then SetJetAmp rescales the flames.
/// A StartFly method picks trajectory parameters, after which Update moves a 0..1 progress value
/// that SetFlyValue turns into a pose. TryInit has to run before SetJetAmp because it allocates the
/// noise array, so ResetJetAnimations and OnEnable call it first.
/// </summary>
public class MaverickViewController : EffectsControllerBase
{
    /// <summary>
    /// Supplies every curve, range and time length read here; its JetFlameStartScale is indexed in
    /// step with JetFlameTransform.
    /// </summary>
    public MaverickViewControllerPropHolder PropHolder;
    public UnityEngine.Transform ExplosionOnGroundFXTransform;
    public UnityEngine.Transform ExplosionOnAirFXTransform;
    /// <summary>
    /// One entry per flame; m_jetFlameNoiseValue gets the same length in TryInit and is indexed by
    /// the same i.
    /// </summary>
    public UnityEngine.Transform[] JetFlameTransform;
    public UnityEngine.Transform FlyRootTransform;
    public UnityEngine.GameObject TrailGameObj;

    private bool m_isInit;
    /// <summary>
    /// Seconds into the jet ramp or into the special idle curve; in ramp mode Update clamps it to
    /// SwitchJetAnimationTimeLenght at the top and resets at zero.
    /// </summary>
    private float m_currentJetAmplitudeTime;
    /// <summary>
    /// Per-flame phase kept in [0, 1) and fed to NoiseScaleJetCurve; TryInit gives each flame a
    /// random start so the flames do not pulse in unison.
    /// </summary>
    private float[] m_jetFlameNoiseValue;
    /// <summary>
    /// Gates all jet work in Update; it stays true after the jet is stopped so the amplitude can
    /// ramp back down before ResetJetAnimations clears it.
    /// </summary>
    private bool m_jetAnimationIsActive;
    /// <summary>
    /// Chooses the ramp direction: time counts up while true and down while false.
    /// </summary>
    private bool m_jetIsActive;

    private bool m_usingCustomAmpAnimationNow;
    /// <summary>
    /// Time of the last key of SpecialIdleAnimationAmpCurve, cached once by TryInit; reaching it
    /// ends the idle_2 playback.
    /// </summary>
    private float m_specialIdleAnimationAmpCurveTimeLenght;

    /// <summary>
    /// Trajectory parameters set by StartFlyDefaultMinimal or StartFlyRandom and read by
    /// SetFlyValue each frame.
    /// </summary>
    private float m_heightMul = 1;
    private float m_sideOffsetMul = 1;
    private float m_spiralTurnCount = 1;
    private float m_spiralOffsetAmplitude = 1;
    private UnityEngine.Quaternion m_sideOffsetDirectionRotation = UnityEngine.Quaternion.identity;

    /// <summary>
    /// Fly progress from 0 to 1, advanced by Update and clamped at 1.
    /// </summary>
    private float m_currentFlyAnimationValue;
    
    /// <summary>
    /// Once set, SetJetAmp and ResetFlyAnimation return without touching transforms.
    /// </summary>
    private bool m_objectIsDestroyed;
    /// <summary>
    /// True means no flight is running; it starts true so Update leaves FlyRootTransform alone
    /// until a StartFly call.
    /// </summary>
    private bool m_flyAnimationDone = true;

    public override void OnStartSpecialMoveEffectImpl(MapObject obj)
    {
        // Resetting zeroes the amplitude time, so each special move ramps up from zero scale.
        this.ResetJetAnimations();

        this.m_jetAnimationIsActive = true;
        this.m_jetIsActive = true;
    }

    public override void OnStopSpecialMoveEffectImpl(MapObject obj)
    {
        // Only reverses the ramp; Update keeps running and counts time down until the amplitude
        // reaches 0, then resets.
        this.m_jetIsActive = false;
    }

    public override void OnAnimationChangeImpl(MapObject in_target, string animationName)
    {
        // idle_2 plays the authored amplitude curve from its start instead of the linear switch
        // ramp.
        if (animationName == "idle_2")
        {
            ResetJetAnimations();
            this.m_jetAnimationIsActive = true;
            this.m_usingCustomAmpAnimationNow = true;
        }

        // run cuts the flames to zero at once, with no ramp-down.
        if (animationName == "run")
        {
            this.ResetJetAnimations();
        }
    }

    private void ResetJetAnimations()
    {

        // Makes sure the noise array exists before SetJetAmp loops over it.
        this.TryInit();

        this.m_jetIsActive = false;
        this.m_jetAnimationIsActive = false;
        this.m_usingCustomAmpAnimationNow = false;
        this.m_currentJetAmplitudeTime = 0f;
        // Amplitude 0 scales every flame to zero, whatever its noise value.
        this.SetJetAmp(0);
    }

    private void OnEnable()
    {
        this.TryInit();
        // Each enable starts with the flames off and the fly root back at its origin with the
        // trail hidden.
        this.ResetJetAnimations();
        this.ResetFlyAnimation();
    }

    private void OnDestroy()
    {
        this.m_objectIsDestroyed = true;
    }

    private void Update()
    {
        if (this.m_jetAnimationIsActive == true)
        {
            float dTime = UnityEngine.Time.deltaTime;
            float currentAmpValue;

            // Animation without switch on
            if (this.m_usingCustomAmpAnimationNow == true)
            {
                // Curve mode: the amplitude is read straight from the curve, and when the last key
                // time is reached ResetJetAnimations also ends the custom mode.
                this.m_currentJetAmplitudeTime += dTime;
                currentAmpValue = this.PropHolder.SpecialIdleAnimationAmpCurve.Evaluate(this.m_currentJetAmplitudeTime);
                if (this.m_currentJetAmplitudeTime >= this.m_specialIdleAnimationAmpCurveTimeLenght)
                {
                    this.ResetJetAnimations();
                }
            }
            else
            {
                if (m_jetIsActive == true)
                {
                    this.m_currentJetAmplitudeTime += dTime;
                }
                else
                {
                    this.m_currentJetAmplitudeTime -= dTime;
                }

                // Linear ramp. For example, with SwitchJetAnimationTimeLenght 0.5 and a time of
                // 0.25, the amplitude is 0.5.
                currentAmpValue = this.m_currentJetAmplitudeTime / this.PropHolder.SwitchJetAnimationTimeLenght;
                if (currentAmpValue <= 0)
                {
                    this.ResetJetAnimations();
                    // Returning here skips SetJetAmp, because the reset has already set the
                    // amplitude to 0.
                    return;
                }

                if (currentAmpValue > 1)
                {
                    // Capping the time keeps a later ramp-down from starting beyond full scale, so
                    // fading out takes at most SwitchJetAnimationTimeLenght.
                    this.m_currentJetAmplitudeTime = this.PropHolder.SwitchJetAnimationTimeLenght;
                }
            }

            // Each phase moves by deltaTime times NoiseScaleAnimationSpeed and wraps at 1; for
            // example, 0.95 + 0.1 gives 1.05, which wraps to 0.05.
            float noiseddTime = dTime * this.PropHolder.NoiseScaleAnimationSpeed;
            float currentNoiseValueOffset;
            for (int i = 0; i < this.JetFlameTransform.Length; i++)
            {
                currentNoiseValueOffset = this.m_jetFlameNoiseValue[i] + noiseddTime;
                currentNoiseValueOffset %= 1f;

                this.m_jetFlameNoiseValue[i] = currentNoiseValueOffset;
            }

            this.SetJetAmp(currentAmpValue);
        }

        if (this.m_flyAnimationDone == false)
        {
            float dTime = UnityEngine.Time.deltaTime;
            // Progress reaches 1 after FlyAnimationReferenceTime seconds; at 2 seconds and 60 fps
            // that takes about 120 frames.
            this.m_currentFlyAnimationValue += dTime / this.PropHolder.FlyAnimationReferenceTime;

            // Clamping to 1 and still calling SetFlyValue leaves the root on the exact end pose of
            // the curves before the trail is hidden.
            if (this.m_currentFlyAnimationValue >= 1f)
            {
                this.m_currentFlyAnimationValue = 1f;
                this.m_flyAnimationDone = true;
                this.TrailGameObj.SetActive(false);
            }

            this.SetFlyValue(this.m_currentFlyAnimationValue);
        }
    }


    private void SetJetAmp(float in_jetAmplitude)
    {
        if (this.m_objectIsDestroyed == true)
        {
            return;
        }

        float currentAmp;
        for (int i = 0; i < this.JetFlameTransform.Length; i++)
        {
            // Scale = NoiseScaleJetCurve(phase) × amplitude × start scale; a curve value of 0.8,
            // amplitude 0.5 and start scale (1,2,1) give (0.4,0.8,0.4).
            currentAmp = this.PropHolder.NoiseScaleJetCurve.Evaluate(this.m_jetFlameNoiseValue[i]);
            currentAmp *= in_jetAmplitude;
            this.JetFlameTransform[i].localScale = currentAmp * this.PropHolder.JetFlameStartScale[i];
        }
    }

    // Make the flyer turn more slightly
    public void StartFlyDefaultMinimal()
    {
        // Deterministic variant: takes the low end of every range and no heading rotation.
        this.m_flyAnimationDone = false;
        this.m_currentFlyAnimationValue = 0f;

        this.m_heightMul = this.PropHolder.HeightMulRange.x;
        this.m_sideOffsetMul = this.PropHolder.SideMulRange.x;
        this.m_spiralOffsetAmplitude = this.PropHolder.SpiralOffsetAmplitudeRange.x;
        this.m_spiralTurnCount = this.PropHolder.SpiralTurnCountRange.x;
        this.m_sideOffsetDirectionRotation = UnityEngine.Quaternion.AngleAxis(0f, UnityEngine.Vector3.up);

        this.TrailGameObj.SetActive(true);
    }

    public void StartFlyRandom()
    {
        this.m_flyAnimationDone = false;
        this.m_currentFlyAnimationValue = 0f;

        // Each parameter is drawn from its x..y range.
        this.m_heightMul = UnityEngine.Random.Range(this.PropHolder.HeightMulRange.x, this.PropHolder.HeightMulRange.y);
        this.m_sideOffsetMul = UnityEngine.Random.Range(this.PropHolder.SideMulRange.x, this.PropHolder.SideMulRange.y);
        this.m_spiralOffsetAmplitude = UnityEngine.Random.Range(this.PropHolder.SpiralOffsetAmplitudeRange.x, this.PropHolder.SpiralOffsetAmplitudeRange.y);
        this.m_spiralTurnCount = UnityEngine.Random.Range(this.PropHolder.SpiralTurnCountRange.x, this.PropHolder.SpiralTurnCountRange.y);
        System.Random rnd =  new System.Random();
        // Flips the spiral direction about half the time.
        if (rnd.NextDouble() > 0.5)
        {
            this.m_spiralTurnCount = -this.m_spiralTurnCount;
        }

        // Random heading around the up axis, applied as the root's base local rotation in
        // SetFlyValue.
        this.m_sideOffsetDirectionRotation = UnityEngine.Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), UnityEngine.Vector3.up);

        this.TrailGameObj.SetActive(true);
    }

    private void SetFlyValue(float in_value)
    {
        // The pose is rebuilt from the local origin on every call, so the Translate and Rotate
        // calls below do not pile up across frames.
        this.FlyRootTransform.localPosition = UnityEngine.Vector3.zero;
        this.FlyRootTransform.localRotation = this.m_sideOffsetDirectionRotation;
        var vec = UnityEngine.Vector3.zero;
        // Height and side offset are applied along the local axes after the heading rotation,
        // because Translate defaults to Space.Self.
        vec.y = this.m_heightMul * this.PropHolder.HeightVelocityCurve.Evaluate(in_value);
        vec.z = this.m_sideOffsetMul * this.PropHolder.SplineAngleCurve.Evaluate(in_value);
        this.FlyRootTransform.Translate(vec);

        // Pitch from MoveRotationAngleCurve, then a yaw of curve × progress × 360 × turns; for
        // example, curve 1, progress 0.5 and 2 turns give 360°.
        this.FlyRootTransform.Rotate(UnityEngine.Vector3.right, this.PropHolder.MoveRotationAngleCurve.Evaluate(in_value), UnityEngine.Space.Self);
        this.FlyRootTransform.Rotate(UnityEngine.Vector3.up, this.PropHolder.SpiralMoveAmplitudeCurve.Evaluate(in_value) * in_value * 360 * m_spiralTurnCount, UnityEngine.Space.Self);
        // A sideways push along the freshly yawed local x, so the offset sweeps around the path as
        // a spiral.
        this.FlyRootTransform.Translate(new UnityEngine.Vector3(this.PropHolder.SpiralMoveAmplitudeCurve.Evaluate(in_value) * this.m_spiralOffsetAmplitude, 0, 0), UnityEngine.Space.Self);

    }

    private void ResetFlyAnimation()
    {
        if (this.m_objectIsDestroyed == true)
        {
            return;
        }

        this.m_currentFlyAnimationValue = 0f;
        this.m_flyAnimationDone = true;
        // Only the position is reset here; the rotation keeps the last value SetFlyValue wrote.
        this.FlyRootTransform.localPosition = UnityEngine.Vector3.zero;
        this.TrailGameObj.SetActive(false);
    }

    private void TryInit()
    {
        // Runs once per component; m_isInit is never cleared, so the noise phases carry over when
        // the object is re-enabled.
        if (this.m_isInit == true)
        {
            return;
        }

        this.m_isInit = true;
        this.m_jetFlameNoiseValue = new float[this.JetFlameTransform.Length];
        for (int i = 0; i < this.JetFlameTransform.Length; i++)
        {
            this.m_jetFlameNoiseValue[i] = UnityEngine.Random.Range(0f, 1f);
        }

        // Reads keys[length - 1], so the curve needs at least one key.
        this.m_specialIdleAnimationAmpCurveTimeLenght = this.PropHolder.SpecialIdleAnimationAmpCurve.keys[this.PropHolder.SpecialIdleAnimationAmpCurve.length - 1].time;
    }

    public void MakeExplosion(int in_objectId, bool in_isOnAir)
    {
        // The position comes from the ground or air transform; the rotation is taken from
        // ExplosionOnGroundFXTransform in both cases.
        var pos = (in_isOnAir == false) ? this.ExplosionOnGroundFXTransform.position : this.ExplosionOnAirFXTransform.position;
        var rot = this.ExplosionOnGroundFXTransform.rotation;

        // The effect name follows the same ground/air choice; the request goes through the shared
        // ObjectsPool instance.
        ObjectsPool.instance.request_effect_instantiation((in_isOnAir == false) ? this.PropHolder.ExplosionOnGroundEffectName : this.PropHolder.ExplosionOnAirEffectName, "1", pos, rot, in_objectId, null, string.Empty, 2.5f, false, false);
    }
}
