/*
 * Animates a two-gun flash with two particle systems, with one particle per gun point taken from
 * the first two helpers of the base class. InitImpl emits the particles at the points. UpdateImpl
 * then fires every BLINK_TIME seconds and does three things on each tick. It moves the particles,
 * it alternates the blink particles between full size and zero, and it switches the muzzle
 * particles between full and a reduced size while aiming them along each gun's rotation. Time is
 * either scaled or unscaled, copied from a parent BasicEffectSetter when one exists.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BasicEffectGetterRaptor : BasicEffectGetterBase
{
    public ParticleSystem BlinkParticle;
    public ParticleSystem MuzzleParticle;
    public bool UnscaledDeltaTime = false; 

    private const float BLINK_TIME = 0.05f;

    /// <summary>
    /// Two slots each, one per gun point; m_helpers must hold at least two entries.
    /// </summary>
    private ParticleSystem.Particle[] m_BlinkParticles = new ParticleSystem.Particle[2];
    private ParticleSystem.Particle[] m_MuzzleParticles = new ParticleSystem.Particle[2];

    private float m_currentBlinkTime;
    private float m_blinkParticleStartSize = 1.0f;
    private float m_muzzleParticleStartSize = 1.0f;
    private float m_muzzleParticleHideSize = 1.0f;
    private bool m_blinkVisible = true;

    /// <summary>
    /// The setter parents the pooled effect under itself, so its time mode is read from the parent.
    /// </summary>
    void Start()
    {
        if (this.gameObject.transform.parent != null)
        {
            var basicEffectSetter = this.gameObject.transform.parent.GetComponent<BasicEffectSetter> ();
            if (basicEffectSetter != null)
            {
                UnscaledDeltaTime = basicEffectSetter.UnscaledDeltaTime;
            }
        }
    }
    /// <summary>
    /// One particle is placed at each point in local space, and the start sizes are kept as the
    /// full sizes; the muzzle hide size is 30% of full.
    /// </summary>
    protected override void InitImpl()
    {
        var leftPoint = GetLocalPos(m_helpers[0].instancePlaceTransform);
        var rightPoint = GetLocalPos(m_helpers[1].instancePlaceTransform);

        BlinkParticle.Emit(2);
        BlinkParticle.time = 0;
        BlinkParticle.GetParticles(m_BlinkParticles);
        m_BlinkParticles[0].position = leftPoint;
        m_BlinkParticles[1].position = rightPoint;
        BlinkParticle.SetParticles(m_BlinkParticles, 2);
        m_blinkParticleStartSize = m_BlinkParticles[0].startSize;

        MuzzleParticle.Emit(2);
        MuzzleParticle.time = 0;
        MuzzleParticle.GetParticles(m_MuzzleParticles);
        m_MuzzleParticles[0].position = leftPoint;
        m_MuzzleParticles[1].position = rightPoint;
        MuzzleParticle.SetParticles(m_MuzzleParticles, 2);
        m_muzzleParticleStartSize = m_MuzzleParticles[0].startSize;
        m_muzzleParticleHideSize = m_muzzleParticleStartSize * 0.3f;
    }

    /// <summary>
    /// Only one tick runs per frame, and subtracting BLINK_TIME keeps the remainder, e.g. 0.07 s
    /// accumulated gives one tick and leaves 0.02 s.
    /// </summary>
    protected override void UpdateImpl()
    {
        if(UnscaledDeltaTime)
        {
            m_currentBlinkTime += Time.unscaledDeltaTime;
        }
        else
        {
            m_currentBlinkTime += Time.deltaTime;
        }

        if (m_currentBlinkTime > BLINK_TIME)
        {
            var leftPoint = GetLocalPos(m_helpers[0].instancePlaceTransform);
            var rightPoint = GetLocalPos(m_helpers[1].instancePlaceTransform);
            m_currentBlinkTime -= BLINK_TIME;

            // Hidden blink particles are shrunk to zero and their positions are left unchanged.
            if (m_blinkVisible)
            {
                m_BlinkParticles[0].position = leftPoint;
                m_BlinkParticles[1].position = rightPoint;
                m_BlinkParticles[0].startSize = m_BlinkParticles[1].startSize = m_blinkParticleStartSize;
            }
            else
            {
                m_BlinkParticles[0].startSize = m_BlinkParticles[1].startSize = 0;
            }
            BlinkParticle.SetParticles(m_BlinkParticles, 2);
            // The flag flips before the muzzle size is chosen, so when the blink particles were
            // just shown the muzzle uses the hide size, and when they were just hidden it uses
            // full size.
            m_blinkVisible = !m_blinkVisible;
            // Particles are structs, so the copies are edited and written back into the array
            // before SetParticles.
            var parL = m_MuzzleParticles[0];
            var parR = m_MuzzleParticles[1];

            parL.position = leftPoint;
            parR.position = rightPoint;

            float angle;
            Vector3 axis;
            GetRotateAxis(ref m_helpers[0].instancePlaceTransform, ref m_helpers[0].transformHierarchy, out angle, out axis);
            parL.rotation = angle;
            parL.axisOfRotation = axis;

            GetRotateAxis(ref m_helpers[1].instancePlaceTransform, ref m_helpers[1].transformHierarchy, out angle, out axis);
            parR.rotation = angle;
            parR.axisOfRotation = axis;

            var scale = !m_blinkVisible ? m_muzzleParticleHideSize: m_muzzleParticleStartSize;
            parR.startSize = parL.startSize = scale;
            
            m_MuzzleParticles[0] = parL;
            m_MuzzleParticles[1] = parR;

            MuzzleParticle.SetParticles(m_MuzzleParticles, 2);
        }
    }

    /// <summary>
    /// Pausing stops the systems' own simulation, which leaves the particles to be moved and
    /// resized only by UpdateImpl.
    /// </summary>
    protected override void StopUpdateImpl()
    {
        BlinkParticle.Pause();
        MuzzleParticle.Pause();
    }
}
