/*
 * Animates a gatling tower during continuous attack: a job spins the gun transforms each frame,
 * and tracer particle systems are collected once and given staggered start delays. The start
 * override creates the rotation job if none exists and fills the tracer list on first use. The
 * stop override and OnDisable kill the job and reset the guns, and OnDisable also empties the list
 * so it is rebuilt next time. SetupTraceEffect does nothing until that list is filled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GatlingTowerViewController : EffectsControllerBase {

	public GameObject[] TraceParticleObjArray;
	public Transform[] GunTransforms;

	private float m_currentRotateValue;

	private Job m_rotationJob;
	private List<ParticleSystem> m_TraceParticleSystemsList = new List<ParticleSystem>();
	private bool m_particleSystemIsInit;
	/// <summary>
	/// Degrees per second, which is two full turns per second.
	/// </summary>
	private const float GUN_ROTATION_SPEED = 720.0f;
	private const float MAX_SPREAD_ANGLE = 15.0f;


	void OnDisable() {

		StopRotate();

		ClearParticleSystems();
	}

	private IEnumerator StartRotatingGunsAnimation() {
		int gunCount = GunTransforms.Length;

		while (true) {
			m_currentRotateValue += Time.deltaTime * GUN_ROTATION_SPEED;

			if (m_currentRotateValue > 360) {
				m_currentRotateValue -= 360;
			}

			float currentAngle = m_currentRotateValue;

			for (int i = 0; i < gunCount; i++) {
				GunTransforms[i].localRotation = Quaternion.AngleAxis(currentAngle, Vector3.forward);

				// Each next gun gets the negated angle, so neighbours spin opposite ways: at 90
				// degrees gun 0 gets 90, gun 1 gets -90 and gun 2 gets 90.
				currentAngle = -currentAngle;
			}

			yield return null;
		}
	}

	public override void StartAttackContinuousffectsImpl()
	{
		if (m_rotationJob == null) {
			m_rotationJob = Job.make( this.StartRotatingGunsAnimation() );
		}
		
		if( !m_particleSystemIsInit ) {
			m_particleSystemIsInit = true;
			
			for ( int i = 0; i < TraceParticleObjArray.Length; i ++ ) {
				ParticleSystem[] particles = TraceParticleObjArray[ i ].GetComponentsInChildren<ParticleSystem>( true );
				
				if ( particles.Length > 0 ) {
					// Only the first particle system found under each tracer object is used.
					m_TraceParticleSystemsList.Add( particles[ 0 ] );
				}
			}
			
			if ( m_TraceParticleSystemsList.Count > 0 ) {
				var partEmission = m_TraceParticleSystemsList[ 0 ].emission;

				// Example: 4 tracers at rate 10 give 40 per second, so start delays are 0, 0.025,
				// 0.05 and 0.075 s, spreading shots evenly; a zero rate becomes 1, spacing them 1
				// s apart.
				float rate = m_TraceParticleSystemsList.Count * partEmission.rate.curveScalar;
				rate = rate == 0? 1:rate;

				float spawnTime = 1 / rate;
				
				float toNextStartTime = 0;
				
				foreach ( ParticleSystem particle in m_TraceParticleSystemsList ) {
					particle.startDelay = toNextStartTime;
					
					toNextStartTime += spawnTime;
				}
			}
		}
	}
	
	
	public override void StopAttackContinuousffectsImpl()
	{
		StopRotate();
	}
	
	private void StopRotate() {
		if (m_rotationJob != null) {
			m_rotationJob.kill();

			m_rotationJob = null;
		}

		for (int i = 0; i < GunTransforms.Length; i++) {
			GunTransforms[i].localRotation = Quaternion.identity;
		}
	}

	public void SetupTraceEffect( Vector3 in_position )
	{
		if ( m_TraceParticleSystemsList.Count == 0 ) {
			return;
		}

		float distance = Vector3.Distance( m_TraceParticleSystemsList[ 0 ].transform.position, in_position );
		// Lifetime equals travel time to the target, e.g. 20 units at speed 40 gives 0.5 s, so
		// tracers end at the target; every system uses the first one's position and speed.
		float lifeTime = distance / m_TraceParticleSystemsList[ 0 ].startSpeed;

		foreach ( ParticleSystem particle in m_TraceParticleSystemsList ) {
			particle.startLifetime = lifeTime;
		}
	}
	
	
	private void ClearParticleSystems()
	{
		m_particleSystemIsInit = false;
		m_TraceParticleSystemsList.Clear();
	}
	
}
