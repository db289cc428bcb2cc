/*
 * Replaces a particle system's contents with one burst of particles flying outward in a ring in
 * the XY plane. It emits a single particle to copy the system's configured speed and size. It then
 * builds ParticleCount copies around the circle, each with jittered angle, speed and size, and
 * writes them back in one call.
 */
using UnityEngine;

public class ParticleRingExplosion : MonoBehaviour 
{
    public int ParticleCount = 20;
    public float RandomAngleInDegrees = 10f;
    public float RandomVelocityK = 0.1f;
    public float RandomSizeK = 0.1f;
    private bool m_isInit = false;
    private ParticleSystem m_particle;

    private void TryInit()
    {
        if (!m_isInit)
        {
            m_isInit = true;
            m_particle = gameObject.GetComponent<ParticleSystem>();
        }
    }

    public void StartParticleExplosion()
    {
        TryInit();
        if (m_particle == null)
        {
            return;
        }
        // Clearing first makes the freshly emitted template the only particle, so index 0 is
        // guaranteed to be it.
        m_particle.Clear();
        m_particle.time = 0f;

        ParticleSystem.Particle template;
        ParticleSystem.Particle[] cachedParticleList = new ParticleSystem.Particle[1];
        m_particle.Emit(1);
        m_particle.GetParticles(cachedParticleList);
        template = cachedParticleList[0];

        float currentAngle = 0;
        // With ParticleCount 20 the step is 2π/20, which is 18 degrees; with 0 the array is empty
        // and the loop never runs.
        float stepAngle = Mathf.PI * 2 / ParticleCount;
        float randomAngle = Mathf.Deg2Rad * RandomAngleInDegrees;

        var templateVelocity = template.velocity.magnitude;
        var templateSize = template.startSize;
        ParticleSystem.Particle[] arr = new ParticleSystem.Particle[ParticleCount];
        ParticleSystem.Particle buffer = template;
        for (int i=0; i < ParticleCount; i++)
        {
            var randAngleDelta = Random.Range(-randomAngle, randomAngle);
            // The random offset is added to the running angle, so jitter accumulates from particle
            // to particle instead of centring on each slot.
            currentAngle += randAngleDelta;
            var vel = new Vector3(Mathf.Cos(currentAngle), Mathf.Sin(currentAngle), 0);
            // Speed is template speed times (1 + r), with r in ±RandomVelocityK; a speed of 5 and
            // K of 0.1 gives 4.5 to 5.5.
            buffer.velocity = vel * (templateVelocity + templateVelocity * Random.Range(-RandomVelocityK, RandomVelocityK));
            buffer.axisOfRotation = Vector3.forward;
            // Rotation about the forward axis, in degrees, lines each particle up with its flight
            // direction.
            buffer.rotation = currentAngle * Mathf.Rad2Deg;
            buffer.startSize = templateSize + templateSize * Random.Range(-RandomSizeK, RandomSizeK);
            arr[i] = buffer;
            currentAngle += stepAngle;
        }
        // The template particle is not kept; the array replaces every live particle.
        m_particle.SetParticles(arr, ParticleCount);
    }
}
