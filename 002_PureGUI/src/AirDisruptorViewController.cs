/*
 * Drives the charge-up visuals and sounds of an air disruptor weapon as a three-phase timeline.
 * Attack-state callbacks from the base class start and stop the timeline and reset its clock.
 * Update turns the elapsed time into an IDLE, CHARGING or RELEASING phase, and SetChargeValue maps
 * a 0-to-1 charge value onto blinker speeds, light-particle tint and scroll, and particle sizes. A
 * lazily created material property block carries the light-particle shader values between frames.
 * Phase changes toggle renderers and emitters and start or stop the looping charging sound, and
 * each damage-effect callback fires one pulse shot.
 */
using UnityEngine;

public class AirDisruptorViewController : EffectsControllerBase
{
    public AirDisruptorViewControllerPropHolder PropHolder;

    public LightBlinker GlassWaveBlinker;

    public Renderer LightParticlesRender;
    public ParticleSystem BlueOrbParticle;
    public ParticleSystem RedRingParticle;
    public Transform ShotTransform;

    private const float SHOT_TIMELENGHT = 1f;
    private const float CHARGE_TIMELENGHT = 4f;
    private const float IDLE_TIMELENGHT = 0.5f;
    private const float RELEASE_TIMELENGHT = 0.5f;

    private const string SHOT_SOUND_NAME = "10900.pulse";
    private const string CHARGIND_SOUND_NAME = "10900.charging";
    private const string RELEASIND_SOUND_NAME = "10900.releasing";

    /// <summary>
    /// Length of the idle window. Charging starts once the clock passes this value, and charge
    /// progress is measured from it.
    /// </summary>
    private const float m_idleStateEndTime = 1f;

    private bool m_isInit;

    /// <summary>
    /// Gate for Update: while false, no timeline time accumulates and no visuals change.
    /// </summary>
    private bool m_isFXAnimationNow;
    /// <summary>
    /// Set when the attack state is left, so the next change to IDLE turns the timeline off instead
    /// of waiting for another charge.
    /// </summary>
    private bool m_stopAfterReleasing;
    /// <summary>
    /// Becomes true the first time CHARGING is entered, so a later clock reset plays a release
    /// before idling. It is false after entering attack or clearing.
    /// </summary>
    private bool m_needShowRelease;
    private float m_currentChargeTime;
    private CHARGE_STATE m_currentChargeState;
    private MaterialPropertyBlock m_lightParticlesMatPropBlock;
    private float m_currentLightParticlesOffsetValue;

    private bool m_uniqueIDHasGiven;
    /// <summary>
    /// Counter shared by all instances; each controller takes the next value once, on its first
    /// shot.
    /// </summary>
    static int s_globalAirDisruptorControllerID;
    int m_localAirDisruptorControllerID;
    DarkTonic.MasterAudio.PlaySoundResult m_chargingSound;

    /// <summary>
    /// Runs once per instance. Sets identity tiling with zero offset and a fully transparent tint,
    /// so the light particles start invisible. If the renderer or its material is missing, it logs
    /// an error and leaves the property block unset.
    /// </summary>
    private void TryInit()
    {
        if (m_isInit)
            return;

        m_isInit = true;
        if (LightParticlesRender != null && LightParticlesRender.sharedMaterial != null)
        {
            m_lightParticlesMatPropBlock = new MaterialPropertyBlock();
            m_lightParticlesMatPropBlock.Clear();
            m_lightParticlesMatPropBlock.SetVector(ShaderPropertyIDHolder.MainTextureUV, new Vector4(1.0f, 1.0f, 0.0f, 0.0f));
            m_lightParticlesMatPropBlock.SetColor(ShaderPropertyIDHolder.TintColor, new Color(1.0f, 1.0f, 1.0f, 0.0f));
            LightParticlesRender.SetPropertyBlock(m_lightParticlesMatPropBlock);
        }
        else
        {
            zalleZo.Error(this, "!!! Render or material is empty on object: " + gameObject.name);
        }
    }

    /// <summary>
    /// Enabling and disabling both reset to idle with the sound stopped, so a reactivated object
    /// does not resume mid-charge.
    /// </summary>
    private void OnEnable()
    {
        ClearCharging();
    }

    private void OnDisable()
    {
        ClearCharging();
    }

    private void Update()
    {
        if (!m_isFXAnimationNow)
            return;

        TryInit();

        // Phase selection, e.g. with m_needShowRelease true, 0.3 s gives RELEASING, 0.7 s IDLE and
        // 2 s CHARGING. With it false, the first 1 s is IDLE.
        m_currentChargeTime += Time.deltaTime;

        CHARGE_STATE chargeState;
        if (m_currentChargeTime < RELEASE_TIMELENGHT && m_needShowRelease)
        {
            chargeState = CHARGE_STATE.RELEASING;
        }
        else if (m_currentChargeTime < m_idleStateEndTime)
        {
            chargeState = CHARGE_STATE.IDLE;
        }
        else
        {
            chargeState = CHARGE_STATE.CHARGING;
        }

        // Side effects run only on a phase change, not every frame, so the charging sound starts
        // once per charge.
        if (m_currentChargeState != chargeState)
        {
            m_currentChargeState = chargeState;
            SetChargePartsVisibleByState(chargeState);
            if (chargeState == CHARGE_STATE.IDLE && m_stopAfterReleasing)
            {
                m_isFXAnimationNow = false;
            }
            else if (chargeState == CHARGE_STATE.CHARGING)
            {
                m_needShowRelease = true;
                PlayChargingSound();
            }
            else if (chargeState == CHARGE_STATE.RELEASING)
            {
                MasterAudioHelper.Play3DSound(RELEASIND_SOUND_NAME, transform);
            }
        }

        switch (chargeState)
        {
            case CHARGE_STATE.RELEASING:
                // Falls from 1 to 0 over the release window, e.g. 0.25 s gives 1 - 0.25/0.5 = 0.5.
                float releaseValue = 1.0f - m_currentChargeTime / RELEASE_TIMELENGHT;
                SetChargeValue(releaseValue, Time.deltaTime, chargeState);
                break;

            case CHARGE_STATE.IDLE:
                SetChargeValue(0.0f, Time.deltaTime, chargeState);
                break;

            case CHARGE_STATE.CHARGING:
                // Rises from 0 at 1 s to 1 at 5 s, e.g. 3 s gives (3-1)/4 = 0.5. Later it goes
                // above 1, and the Lerp-based outputs hold at their maximum.
                float chargingValue = (m_currentChargeTime - m_idleStateEndTime) / CHARGE_TIMELENGHT;
                SetChargeValue(chargingValue, Time.deltaTime, chargeState);
                break;
        }
    }

    public override void StartAttackRepeatableEffectsImpl()
    {
        // After a charge, restarting the clock lands inside the release window, so Update shows
        // RELEASING before the next idle and charge.
        m_currentChargeTime = 0.0f;
    }

    public override void OnEnterAttackStateImpl()
    {
        m_isFXAnimationNow = true;
        m_needShowRelease = false;
        m_stopAfterReleasing = false;
    }

    /// <summary>
    /// Stopping depends on the phase. In IDLE the timeline ends at once. In CHARGING the clock is
    /// moved into the release window, so the release plays and the following IDLE ends it. In
    /// RELEASING the release continues and the following IDLE ends it.
    /// </summary>
    public override void OnLeaveAttackStateImpl()
    {
        m_stopAfterReleasing = true;
        if (m_currentChargeState == CHARGE_STATE.IDLE)
        {
            m_isFXAnimationNow = false;
            m_currentChargeTime = 0.0f;
        }

        if (m_currentChargeState == CHARGE_STATE.CHARGING)
        {
            m_currentChargeTime = ConvertChargeTimeToRelease(m_currentChargeTime);
            StopChargingSound();
        }
    }

    public override void OnInstantiateDamageEffectImpl()
    {
        DoShot();
    }

    private void ClearCharging()
    {
        TryInit();

        m_isFXAnimationNow = false;
        m_stopAfterReleasing = false;
        m_needShowRelease = false;
        m_currentChargeTime = 0.0f;
        SetChargePartsVisibleByState(CHARGE_STATE.IDLE);
        m_currentChargeState = CHARGE_STATE.IDLE;
        StopChargingSound();
    }

    /// <summary>
    /// Maps charge time onto release time at a 2:1 rate, kept between 0 and 1 and scaled to the
    /// release window. For example, 2 s gives (1 - 1*0.5) * 0.5 = 0.25, so the release starts halfway
    /// through. At 3 s or later the result is 0, so the full release is shown.
    /// </summary>
    private float ConvertChargeTimeToRelease(float in_time)
    {
        return Mathf.Clamp01(1.0f - (in_time - m_idleStateEndTime) * 0.5f) * RELEASE_TIMELENGHT;
    }

    private void SetChargeValue(float in_value, float in_dt, CHARGE_STATE in_state)
    {
        float glassSpeed = Mathf.Lerp(PropHolder.GlassWaveSpeed.x, PropHolder.GlassWaveSpeed.y, in_value);
        float glassIntervalSpeed = Mathf.Lerp(PropHolder.GlassWaveIntervalSpeed.x, PropHolder.GlassWaveIntervalSpeed.y, in_value);
        GlassWaveBlinker.SetSpeedMultiplayer(glassSpeed, glassIntervalSpeed);

        float forwardLightValue;
        if (in_state == CHARGE_STATE.CHARGING)
        {
            // While charging, the tint reaches full opacity at LightParticlesFadeValue; e.g. with
            // 0.25, a value of 0.1 gives alpha 0.4.
            forwardLightValue = Mathf.Min(in_value / PropHolder.LightParticlesFadeValue, 1.0f);
        }
        else
        {
            forwardLightValue = Mathf.Min(in_value, 1.0f);
        }
        m_lightParticlesMatPropBlock.SetColor(ShaderPropertyIDHolder.TintColor, new Color(1.0f, 1.0f, 1.0f, forwardLightValue));

        // The scroll offset advances at a speed lerped by charge and is wrapped into [0, 1) so it
        // stays bounded. It is applied as a negative V offset.
        m_currentLightParticlesOffsetValue += in_dt * Mathf.Lerp(PropHolder.LightParticlesSpeed.x, PropHolder.LightParticlesSpeed.y, in_value);
        if (m_currentLightParticlesOffsetValue >= 1.0f)
            m_currentLightParticlesOffsetValue %= 1.0f;
        m_lightParticlesMatPropBlock.SetVector(ShaderPropertyIDHolder.MainTextureUV, new Vector4(1.0f, 1.0f, 0.0f, -m_currentLightParticlesOffsetValue));

        LightParticlesRender.SetPropertyBlock(m_lightParticlesMatPropBlock);

        BlueOrbParticle.startSize = Mathf.Lerp(PropHolder.BlueOrbSize.x, PropHolder.BlueOrbSize.y, in_value);
        // The red ring turns on only while charging past the threshold;
        // SetChargePartsVisibleByState turns it off on every phase change.
        if (in_state == CHARGE_STATE.CHARGING && in_value >= PropHolder.RedRingTurnOnValue)
        {
            RedRingParticle.startSize = Mathf.Lerp(PropHolder.RedRingSize.x, PropHolder.RedRingSize.y, in_value);
            RedRingParticle.EnableEmission(true);
        }
    }

    /// <summary>
    /// IDLE hides the light particles and stops the orb; CHARGING and RELEASING show both.
    /// </summary>
    private void SetChargePartsVisibleByState(CHARGE_STATE in_state)
    {
        RedRingParticle.EnableEmission(false);
        if (in_state == CHARGE_STATE.IDLE)
        {
            LightParticlesRender.enabled = false;
            BlueOrbParticle.EnableEmission(false);
        }
        else
        {
            LightParticlesRender.enabled = true;
            BlueOrbParticle.EnableEmission(true);
        }
    }

    /// <summary>
    /// Gives this controller a fixed ID on first use, e.g. the first instance to shoot gets 1 and
    /// the second gets 2. The ID is passed with each shot effect request.
    /// </summary>
    private void TryGetUniqueID()
    {
        if (m_uniqueIDHasGiven)
            return;

        m_uniqueIDHasGiven = true;
        ++s_globalAirDisruptorControllerID;
        m_localAirDisruptorControllerID = s_globalAirDisruptorControllerID;
    }

    private void DoShot()
    {
        TryGetUniqueID();
        MasterAudioHelper.Play3DSound(SHOT_SOUND_NAME, transform);
        ObjectsPool.instance.request_effect_instantiation("Disruptor_shot", "1", ShotTransform.transform.position, ShotTransform.transform.rotation, m_localAirDisruptorControllerID, null, string.Empty, 1.0f, false, false);
    }

    private void PlayChargingSound()
    {
        m_chargingSound = MasterAudioHelper.Play3DSoundAndGetSoundPtr(CHARGIND_SOUND_NAME, transform);
    }

    /// <summary>
    /// Stops the acting variation if there is one and clears the handle, so calls after the first
    /// do nothing.
    /// </summary>
    private void StopChargingSound()
    {
        if (m_chargingSound != null && m_chargingSound.ActingVariation != null)
        {
            m_chargingSound.ActingVariation.Stop(false);
        }
        m_chargingSound = null;
    }

    private enum CHARGE_STATE
    {
        IDLE,
        CHARGING,
        RELEASING
    }
}
