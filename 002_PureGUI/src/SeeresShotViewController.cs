/*
 * Plays a shot toward a world point: after ShotLagFromStart a trail particle is emitted that
 * covers the distance in distance times ShotTimeLenghtPerCell seconds, the damage systems start
 * after a matching delay, and Update moves and scales an arrow along the path until the flight
 * time is up, then triggers the ring explosion. ShotTo cancels any pending delayed start before
 * scheduling a new one. OnDisable cancels the pending start and stops, clears and rewinds every
 * particle system. m_shotComplite is false only while a shot is in flight and gates all the work
 * in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SeeresShotViewController : MonoBehaviour
{
	public float ShotLagFromStart;
	public float ShotTimeLenghtPerCell;
	public float DamageTimeOffset;
	
	public AnimationCurve ArrowOpacityCurve;

	public ParticleSystem StartShotPS;
	public ParticleSystem TrailPS;
	
	public ParticleSystem DamagePS1;
	public ParticleSystem DamagePS2;
	
	public ParticleSystem ExplosionRingPS;
	public ParticleRingExplosion ExplosionRingScript;
	
	public Transform DamageTransform;
	public Transform ArrowTransform;
	
	private float m_currentShotTime;
	
	/// <summary>
	/// True means Update does nothing; StartShotTo clears it and Update sets it again when the
	/// flight time runs out.
	/// </summary>
	private bool m_shotComplite = true;
	
	private Vector3 m_targetPosition = Vector3.zero;
	private float m_shotSpeed;
	private float m_shotDistance;
	/// <summary>
	/// Flight time in seconds for the current shot.
	/// </summary>
	private float m_correctedShotTimeLenght = 1f;
	private Job m_differedStartShotJob;

	void OnDisable()
	{
		ResetEffect( );
	}

	/// <summary>
	/// Any earlier shot still waiting out its lag is cancelled, so only the latest target fires.
	/// </summary>
	public void ShotTo( Vector3 in_targetPosition )
	{
		KillShotJob( );
		m_differedStartShotJob = Job.make( StartShotToDiffered( in_targetPosition ) );
	}
	
	IEnumerator StartShotToDiffered( Vector3 in_targetPosition )
	{
		yield return new WaitForSeconds( ShotLagFromStart );
		StartShotTo( in_targetPosition );
	}
	
	void StartShotTo( Vector3 in_targetPosition )
	{
		Transform thisTransform = transform;
		m_targetPosition = in_targetPosition;
		m_shotDistance = Vector3.Magnitude( in_targetPosition - thisTransform.position );
		// Example: distance 4 and 0.25 per cell give a 1 second flight at speed 4.
		m_correctedShotTimeLenght = m_shotDistance * ShotTimeLenghtPerCell;
		
		// Damage starts DamageTimeOffset after the arrow arrives; a zero-length flight gives zero
		// delay.
		float dumageDelay = m_correctedShotTimeLenght + DamageTimeOffset;
		if( m_correctedShotTimeLenght > float.Epsilon )
		{
			m_shotSpeed = m_shotDistance / m_correctedShotTimeLenght;
			
			// The damage point sits at the target distance along local Z, which points at the
			// target once Update turns the object.
			DamageTransform.localPosition = new Vector3( 0f, 0f, m_shotDistance);
			
			ClearShotPS( );

			// One particle with lifetime equal to the flight time and velocity along local Z, so
			// it reaches the target as it dies.
			ParticleSystem.Particle particle = new ParticleSystem.Particle( );
					particle.startLifetime = m_correctedShotTimeLenght;
					particle.lifetime = m_correctedShotTimeLenght;
					particle.velocity = new Vector3( 0f, 0f, m_shotSpeed );
			TrailPS.Emit( ParticleHelper.GetEmitParams( particle ), 1 );
			TrailPS.Play( true );
			
			StartShotPS.Emit( 1 );
			StartShotPS.Play( );
		}
		else
		{
			dumageDelay = 0f;
		}

		DamagePS1.startDelay = dumageDelay;
		DamagePS1.Play( );
		
		DamagePS2.startDelay = dumageDelay;
		DamagePS2.Play( );
		
		m_currentShotTime = 0f;
		m_shotComplite = false;
	}
	
	void Update( )
	{
		if( !m_shotComplite )
		{
			transform.LookAt( m_targetPosition );
			m_currentShotTime += Time.deltaTime;
			
			float curvesPosition;
			// A zero-length flight puts the arrow at the target at once and completes the shot the
			// same frame.
			if( m_correctedShotTimeLenght > float.Epsilon )
				curvesPosition = m_currentShotTime / m_correctedShotTimeLenght;
			else
				curvesPosition = 1f;
			
			float arrowDeltaPosition = m_shotDistance * curvesPosition;
			ArrowTransform.localPosition = new Vector3( 0f, 0f, arrowDeltaPosition );
			float currOpacity = ArrowOpacityCurve.Evaluate( curvesPosition );
			// The opacity curve drives a uniform scale, not a colour.
			ArrowTransform.localScale = new Vector3( currOpacity, currOpacity, currOpacity );
			
			// Completion fires the ring explosion once and stops further movement.
			if( m_currentShotTime >= m_correctedShotTimeLenght )
			{
				m_currentShotTime = 0f;
				m_shotComplite = true;
				ExplosionRingScript.StartParticleExplosion( );
			}
		}
	}
	
	/// <summary>
	/// Stops, clears and rewinds each damage and explosion system so the next shot starts from time
	/// zero.
	/// </summary>
	void ClearDamagePS( )
	{
		DamagePS1.Stop( );
		DamagePS1.Clear( );
		DamagePS1.time = 0f;
		
		DamagePS2.Stop( );
		DamagePS2.Clear( );
		DamagePS2.time = 0f;
		
		ExplosionRingPS.Stop( true );
		ExplosionRingPS.Clear( true );
		ExplosionRingPS.time = 0f;
	}
	
	void ClearShotPS( )
	{
		StartShotPS.Stop( true );
		StartShotPS.Clear( );
		StartShotPS.time = 0f;

		TrailPS.Stop( true );
		TrailPS.Clear( true );
		TrailPS.time = 0f;
	}
	
	void KillShotJob()
	{
		// The job reference is dropped after killing, so a later kill has nothing to act on.
		JobHelper.kill_job( m_differedStartShotJob );
		m_differedStartShotJob = null;
	}

	void ResetEffect( )
	{
		KillShotJob( );

		ClearDamagePS( );
		ClearShotPS( );
	}
}
