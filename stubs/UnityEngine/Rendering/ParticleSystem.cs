// Stands in for the Unity engine: ParticleSystem; it keeps its settings and the particles emitted or set, and simulates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float lifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public uint randomSeed { get; set; }
            public Color32 startColor { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public uint randomSeed { get; set; }
            public Color32 startColor { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { curveScalar = constant; curve = null; }

            public MinMaxCurve(float multiplier, AnimationCurve curve) { curveScalar = multiplier; this.curve = curve; }

            public float curveScalar { get; set; }
            public AnimationCurve curve { get; set; }
            public float constant { get { return curveScalar; } set { curveScalar = value; } }
        }

        // A view of the system's emission settings, as in Unity.
        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rate { get { return m_System.m_Rate; } set { m_System.m_Rate = value; } }
        }

        readonly List<Particle> m_Particles = new List<Particle>();
        internal bool m_EmissionEnabled = true;
        internal MinMaxCurve m_Rate = new MinMaxCurve(10f);

        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startDelay { get; set; }
        public Color startColor { get; set; } = Color.white;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        /// <summary>
        /// Affects only this system, whereas in Unity Play(), Stop(), Pause() and Clear() without
        /// an argument include child systems.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { foreach (ParticleSystem ps in Family(withChildren)) ps.Play(); }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { foreach (ParticleSystem ps in Family(withChildren)) ps.Stop(); }
        public void Pause() { isPlaying = false; }
        public void Pause(bool withChildren) { foreach (ParticleSystem ps in Family(withChildren)) ps.Pause(); }
        public void Clear() { m_Particles.Clear(); }
        public void Clear(bool withChildren) { foreach (ParticleSystem ps in Family(withChildren)) ps.Clear(); }
        /// <summary>
        /// Only time changes here; Unity also emits and moves particles over that span.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true) { foreach (ParticleSystem ps in Family(withChildren)) { if (restart) ps.time = 0f; ps.time += t; } }

        IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        // Particles start at the system's place with its start settings, moving along its forward.
        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
                m_Particles.Add(new Particle
                {
                    position = transform.position, velocity = transform.forward * startSpeed, startSize = startSize,
                    startLifetime = startLifetime, lifetime = startLifetime, startColor = startColor, axisOfRotation = Vector3.forward,
                });
        }

        public void Emit(EmitParams emitParams, int count)
        {
            // Unset fields of emitParams give zero here, unlike Unity, which falls back to the
            // system's own start settings for any value not set.
            for (int i = 0; i < count; i++)
                m_Particles.Add(new Particle
                {
                    position = emitParams.position, velocity = emitParams.velocity, startSize = emitParams.startSize,
                    startLifetime = emitParams.startLifetime, lifetime = emitParams.startLifetime, startColor = emitParams.startColor,
                    rotation = emitParams.rotation, rotation3D = emitParams.rotation3D, angularVelocity = emitParams.angularVelocity,
                    angularVelocity3D = emitParams.angularVelocity3D, axisOfRotation = emitParams.axisOfRotation, randomSeed = emitParams.randomSeed,
                });
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Mathf.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) m_Particles.Add(particles[i]);
        }
    }
}
