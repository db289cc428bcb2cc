/*
 * Helpers for Unity particle systems: capture one freshly emitted particle as EmitParams, switch
 * emission on or off, and force bounds to be recomputed.
 */
using UnityEngine;

public static class ParticleHelper
{
	public static ParticleSystem.EmitParams GetReferenceParticleFromSystem(ParticleSystem in_particleSystem)
	{
		ParticleSystem.Particle origin;
		ParticleSystem.Particle[] emittedParticles = new ParticleSystem.Particle[ 1 ];

		// Clearing first leaves the new particle as the only one, so the single-slot buffer
		// receives it. The second Clear removes it so the sample never shows.
		in_particleSystem.Clear();
		in_particleSystem.Emit(1);
		in_particleSystem.GetParticles(emittedParticles);

		origin = emittedParticles[ 0 ];

		in_particleSystem.Clear();
		return GetEmitParams( origin );
	}

	/// <summary>
	/// Copies the per-particle fields into EmitParams so a later Emit can recreate a particle with
	/// the same start values.
	/// </summary>
	public static ParticleSystem.EmitParams GetEmitParams(ParticleSystem.Particle origin)
	{
		ParticleSystem.EmitParams buffer = new ParticleSystem.EmitParams();

		buffer.angularVelocity = origin.angularVelocity;
		buffer.angularVelocity3D = origin.angularVelocity3D;
		buffer.axisOfRotation = origin.axisOfRotation;
		buffer.position = origin.position;
		buffer.randomSeed = origin.randomSeed;
		buffer.rotation = origin.rotation;
		buffer.rotation3D = origin.rotation3D;
		buffer.startColor = origin.startColor;
		buffer.startLifetime = origin.startLifetime;
		buffer.startSize = origin.startSize;
		buffer.velocity = origin.velocity;
		
		return buffer;
	}

	public static void EnableEmission(this ParticleSystem target, bool value)
	{
		if (target == null) return;
		// The emission module is a struct that writes through to its system, so setting enabled on
		// this copy changes the system.
		var emission = target.emission;
		emission.enabled = value;
	}

	public static void RecalculateBoundsForSystem(ParticleSystem in_particleSystem)
	{
		// A zero-length step without restart, children included, makes Unity recompute bounds
		// without advancing the effect.
		in_particleSystem.Simulate(0f, withChildren:true, restart:false);
	}
}
