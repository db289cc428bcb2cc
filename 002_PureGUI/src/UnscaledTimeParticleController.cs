using UnityEngine;

/// <summary>
/// Advances the particle systems under its GameObject by unscaled time, so effects keep playing
/// while the game time is slowed or paused. ParticleIsSimulate stops the advance.
/// </summary>
public class UnscaledTimeParticleController : MonoBehaviour
{
	public bool ParticleIsSimulate = true;

	private ParticleSystem[] _particles;

	private void Awake()
	{
		_particles = GetComponentsInChildren<ParticleSystem>(true);
	}

	private void Update()
	{
		if (!ParticleIsSimulate)
		{
			return;
		}
		for (int i = 0; i < _particles.Length; i++)
		{
			_particles[i].Simulate(Time.unscaledDeltaTime, false, false);
		}
	}

	/// <summary>
	/// Starts every particle system over from its beginning.
	/// </summary>
	public void ResetParticles()
	{
		for (int i = 0; i < _particles.Length; i++)
		{
			_particles[i].Clear(false);
			_particles[i].Simulate(0f, false, true);
			_particles[i].Play(false);
		}
	}
}
