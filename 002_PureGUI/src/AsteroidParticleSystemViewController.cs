/*
 * Plays a two-layer mineral effect on an asteroid. One particle system blinks single particles at
 * random child-marked spots, and the other holds a frozen set of particles, one per child.
 * Enabling calls SetPlay, which builds the position lists once through TryInit, starts the hotspot
 * system and re-emits the bloom; disabling calls SetStop. While the state is PLAY, Update
 * accumulates time and emits one hotspot particle whenever a random 2 to 10 second wait runs out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AsteroidParticleSystemViewController : MonoBehaviour
{
    public ParticleSystem MineralHotspotPS;
    public ParticleSystem MineralBloomPS;

    /// <summary>
    /// When true, Update advances the hotspot system itself with Simulate on real time, so it keeps
    /// animating even while Time.timeScale slows or stops scaled time.
    /// </summary>
    public bool UnscaledDeltaTime = false;
    /// <summary>
    /// Lower and upper bounds, in seconds, of the random wait between hotspot blinks.
    /// </summary>
    private static readonly Vector2 BLINK_INTERVAL_TIME = new Vector2(2.0f, 10.0f);

    public enum PARTICLE_ANIMATION_STATE_ENUM
    {
        STOP = 0,
        PLAY = 1,
        PAUSE = 2
    }

    private bool m_isInit = false;
    private ParticleSystem.EmitParams m_mineralHotspotParticleRef;
    private ParticleSystem.EmitParams m_mineralBloomParticleRef;
    private PARTICLE_ANIMATION_STATE_ENUM m_currentAnimState = PARTICLE_ANIMATION_STATE_ENUM.STOP;
    private float m_currentMineralHotspotLifeTime;
    private float m_mineralHotspotPulseTime;
    private List<Vector3> m_MineralHotspotPositions = new List<Vector3>();
    private List<Vector3> m_MineralBloomPositions = new List<Vector3>();

    private float RandomBlinkTime
    {
        get
        {
            // Float Random.Range includes both ends, so each wait falls between 2 and 10 seconds
            // inclusive.
            return UnityEngine.Random.Range(BLINK_INTERVAL_TIME.x, BLINK_INTERVAL_TIME.y);
        }
    }

    private void OnEnable()
    {
        SetPlay();
    }

    private void OnDisable()
    {
        SetStop();
    }

    private void Update()
    {
        if (m_currentAnimState == PARTICLE_ANIMATION_STATE_ENUM.PLAY)
        {
            if ( UnscaledDeltaTime ) {
                m_currentMineralHotspotLifeTime += Time.unscaledDeltaTime;
                MineralHotspotPS.Simulate(Time.unscaledDeltaTime, false, false);

            } else {
                m_currentMineralHotspotLifeTime += Time.deltaTime;
            }

            // Example: with a pulse time of 4.3 s, one particle is emitted once 4.3 s have
            // accumulated; the timer then restarts at 0 and a new random wait is drawn.
            if ( m_currentMineralHotspotLifeTime >= m_mineralHotspotPulseTime ) {
                m_mineralHotspotPulseTime = RandomBlinkTime;
                m_currentMineralHotspotLifeTime = 0;

                // Integer Random.Range excludes the maximum, so with three children the index is
                // 0, 1 or 2.
                int positionIdx = UnityEngine.Random.Range(0, m_MineralHotspotPositions.Count);
                m_mineralHotspotParticleRef.position = m_MineralHotspotPositions[positionIdx];
                MineralHotspotPS.Emit(m_mineralHotspotParticleRef, 1);
            }
        }
    }

    public void SetStop()
    {
        m_currentAnimState = PARTICLE_ANIMATION_STATE_ENUM.STOP;
        // The state is already STOP at this point; only the particle calls are skipped while the
        // App singleton is absent or quitting.
        if (!App.isInstantinated || App.get.isQuit)
            return;

        MineralHotspotPS.Stop();
        MineralBloomPS.Stop();

        m_currentMineralHotspotLifeTime = 0;
    }

    public void SetPlay()
    {

        m_currentAnimState = PARTICLE_ANIMATION_STATE_ENUM.PLAY;

        TryInit();

        MineralHotspotPS.Play();

        ResetBloom();
    }

    public void SetPause()
    {
        m_currentAnimState = PARTICLE_ANIMATION_STATE_ENUM.PAUSE;

        MineralHotspotPS.Pause();
    }

    private void TryInit()
    {
        if (m_isInit)
        {
            return;
        }

        // Set before the work so later SetPlay calls reuse the position lists instead of appending
        // the same children again.
        m_isInit = true;

        if (MineralHotspotPS != null) {
            ParticleHelper.EnableEmission(MineralHotspotPS, false);

            int count = MineralHotspotPS.transform.childCount;
            for (int i = 0; i < count; ++i) {
                Transform childTransform = MineralHotspotPS.transform.GetChild(i);
                // Child local positions become the emit points; they are captured once, so
                // children moved later are not picked up.
                m_MineralHotspotPositions.Add(childTransform.transform.localPosition);
            }

            m_mineralHotspotParticleRef = ParticleHelper.GetReferenceParticleFromSystem(MineralHotspotPS);

            m_mineralHotspotPulseTime = RandomBlinkTime;
        }

        if ( MineralBloomPS != null ) {
            ParticleHelper.EnableEmission(MineralBloomPS, false);

            int count = MineralBloomPS.transform.childCount;
            for ( int i = 0; i < count; ++i ) {
                Transform childTransform = MineralBloomPS.transform.GetChild( i );
                m_MineralBloomPositions.Add( childTransform.transform.localPosition );
            }
 
            m_mineralBloomParticleRef = ParticleHelper.GetReferenceParticleFromSystem( MineralBloomPS );
        }
    }

    private void ResetBloom()
    {
        // Clearing first keeps repeated SetPlay calls from stacking a second set of bloom
        // particles.
        MineralBloomPS.Clear();
        int count = m_MineralBloomPositions.Count;
        for ( int i = 0; i < count; ++i ) {
            m_mineralBloomParticleRef.position = m_MineralBloomPositions[ i ];
            MineralBloomPS.Emit( m_mineralBloomParticleRef, 1 );
        }

        ParticleHelper.RecalculateBoundsForSystem( MineralBloomPS );
        // Pausing after the bounds are recalculated leaves the bloom particles fixed at their
        // child positions.
        MineralBloomPS.Pause();
    }
}
