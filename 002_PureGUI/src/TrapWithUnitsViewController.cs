/*
 * Shows a trap's mode with particles. Air mode emits one glow at each AirPlafonGlowPositions
 * entry, then pauses them. Ground mode emits an arrow and a glow at the next
 * GroundLightArrowPositions entry whenever a timer reaches the arrow system's start lifetime.
 * SetTrapMode caches emit templates once, then toggles both effect sets, and OnEnable reapplies
 * the stored mode.
 */
using UnityEngine;


public class TrapWithUnitsViewController : EffectsControllerBase
{
    public enum TRAP_MODE_ENUM
    {
        TURN_OFF = 0,
        GROUND_DEFENCE,
        AIR_DEFENCE,
        /// <summary>
        /// These aliases share the defence modes' values.
        /// </summary>
        GROUND = GROUND_DEFENCE,
        AIR = AIR_DEFENCE
    }

    public GameObject AirPlafonObj;
    public ParticleSystem AirPlafonGlowPS;
    public Vector3 [] AirPlafonGlowPositions;
    public ParticleSystem GroundLightArrowPS;
    public ParticleSystem GroundLightGlowPS;
    public Vector3[] GroundLightArrowPositions;

    private bool m_isInit = false; 
    /// <summary>
    /// Emit templates read once from each system. Only the position changes per emit.
    /// </summary>
    private ParticleSystem.EmitParams m_airPlafonGlowParticleRef;
    private ParticleSystem.EmitParams m_groundLightArrowParticleRef;
    private ParticleSystem.EmitParams m_groundLightGlowParticleRef;

    private TRAP_MODE_ENUM m_currentMode;
    /// <summary>
    /// Time since the last ground arrow emission.
    /// </summary>
    private float m_currentAirArrowLifeTime = 0f;
    private float m_groundLightArrowPulseTime;
    private int m_currentArrowLightIndex = 0;

    public bool UnscaledDeltaTime = false;

    /// <summary>
    /// Both helpers set AirPlafonObj, and the air call runs last, so that object is active only in
    /// AIR_DEFENCE. TURN_OFF deactivates both sets.
    /// </summary>
    public void SetTrapMode(TRAP_MODE_ENUM in_mode)
    {
        this.TryInit();
        
        this.m_currentMode = in_mode;
        this.SetActiveGroundLight(this.m_currentMode == TRAP_MODE_ENUM.GROUND_DEFENCE);
        this.SetActiveAirPlafons(this.m_currentMode == TRAP_MODE_ENUM.AIR_DEFENCE);
    }

    void TryInit()
    {
        if (this.m_isInit)
            return;
        
        this.m_isInit = true;
        this.m_airPlafonGlowParticleRef = ParticleHelper.GetReferenceParticleFromSystem(this.AirPlafonGlowPS);
        this.m_groundLightArrowParticleRef = ParticleHelper.GetReferenceParticleFromSystem(this.GroundLightArrowPS);
        this.m_groundLightGlowParticleRef = ParticleHelper.GetReferenceParticleFromSystem(this.GroundLightGlowPS);
        this.m_groundLightArrowParticleRef.axisOfRotation = Vector3.left;
        this.m_groundLightArrowParticleRef.rotation = 90f;
        // The pulse period equals the arrow lifetime, so with a lifetime of 1.5 s a new arrow
        // appears every 1.5 s.
        this.m_groundLightArrowPulseTime = this.GroundLightArrowPS.startLifetime;
    }

    private void OnEnable()
    {
        // Before any call, the stored mode is TURN_OFF, the enum's zero value.
        this.SetTrapMode(this.m_currentMode);
    }

    void Update()
    {
        if (this.m_currentMode == TRAP_MODE_ENUM.GROUND_DEFENCE)
        {
            // The unscaled path steps the ground systems by hand, independent of Time.timeScale.
            // Otherwise the systems run on their own and only the timer advances.
            if (this.UnscaledDeltaTime)
            {
                this.m_currentAirArrowLifeTime += Time.unscaledDeltaTime;
                this.GroundLightArrowPS.Simulate(Time.unscaledDeltaTime, false, false);
                this.GroundLightGlowPS.Simulate(Time.unscaledDeltaTime, false, false);
            }
            else
            {
                this.m_currentAirArrowLifeTime += Time.deltaTime;
            }


            if (this.m_currentAirArrowLifeTime >= this.m_groundLightArrowPulseTime)
            {
                this.m_currentAirArrowLifeTime = 0f;
                this.EmitNextArrowLight();
            }
        }

    }

    void SetActiveAirPlafons(bool in_isActive)
    {
        this.AirPlafonObj.SetActive(in_isActive);
        this.AirPlafonGlowPS.gameObject.SetActive(in_isActive);

        if (in_isActive)
        {
            // Clearing first keeps repeated activation from stacking glows. The pause below
            // freezes them in place.
            this.AirPlafonGlowPS.Clear();
            for (int i = 0; i < AirPlafonGlowPositions.Length; i++)
            {
                this.m_airPlafonGlowParticleRef.position = AirPlafonGlowPositions[i];
                this.AirPlafonGlowPS.Emit(this.m_airPlafonGlowParticleRef, 1);
            }

            this.AirPlafonGlowPS.Pause();
            ParticleHelper.RecalculateBoundsForSystem(AirPlafonGlowPS);
        }
    }

    void SetActiveGroundLight(bool in_isActive)
    {
        AirPlafonObj.SetActive(in_isActive);
        // Clearing happens on both activation and deactivation, so a mode switch drops existing
        // arrows.
        this.GroundLightArrowPS.Clear();
        this.GroundLightGlowPS.Clear();
        this.GroundLightArrowPS.gameObject.SetActive(in_isActive);
        this.GroundLightGlowPS.gameObject.SetActive(in_isActive);
        if (in_isActive)
        {
            this.EmitNextArrowLight();
        }
    }

    void EmitNextArrowLight()
    {
        var position = this.GroundLightArrowPositions[this.m_currentArrowLightIndex];
        this.m_groundLightArrowParticleRef.position = position;
        this.m_groundLightGlowParticleRef.position = position;
        this.GroundLightArrowPS.Emit(this.m_groundLightArrowParticleRef, 1);
        this.GroundLightGlowPS.Emit(this.m_groundLightGlowParticleRef, 1);
        this.m_currentArrowLightIndex++;
        // The index wraps, so with three positions the emissions go 0, 1, 2, 0.
        if (m_currentArrowLightIndex >= this.GroundLightArrowPositions.Length)
        {
            this.m_currentArrowLightIndex = 0;
        }
    }

    public override void OnGUISetupImpl(MapObject in_logicMapObject)
    {
        // This is set before the cast, so it stays on even when the object is not a
        // TrapWithUnitsBattleMapObject.
        this.UnscaledDeltaTime = true;
        var mapObject = in_logicMapObject as TrapWithUnitsBattleMapObject;
        if(mapObject == null)
            return;

        var canGrabAir = mapObject.CanAttackAir();
        this.SetTrapMode(canGrabAir ? TRAP_MODE_ENUM.AIR_DEFENCE : TRAP_MODE_ENUM.GROUND_DEFENCE);
    }

    public override void OnDestroyImpl()
    {
        // Air mode resumes the glows paused in SetActiveAirPlafons. Setting TURN_OFF stops Update
        // from emitting more arrows.
        switch (this.m_currentMode)
        {
            case TRAP_MODE_ENUM.AIR_DEFENCE:
                this.AirPlafonGlowPS.Play();
                break;
            case TRAP_MODE_ENUM.GROUND_DEFENCE:
                //Ground light off immediatly because it is not long lifetime
                this.m_currentMode = TRAP_MODE_ENUM.TURN_OFF;
                break;
        }
    }
}
