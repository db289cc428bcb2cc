/*
 * Draws many bullets of one code as particles of a single pooled particle system. Initialize runs
 * once, reads the speed coefficient and captures a template particle; AddBullet queues delayed
 * bullets or starts them at once. Each Update starts queued bullets that are due, places active
 * ones by interpolating over server time, removes expired ones with the owner's damage effect, and
 * writes the survivors back to the system. Clear returns the system to the pool and destroys this
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletLifeParticle : MonoBehaviour 
{
	private AttackerBattleMapObject m_owner;
	private float m_bulletSpeedMul = 0.0f;
	
	private ParticleSystem.Particle	m_referenceParticle;
	
	private GameObject		m_bulletParticleSystemObj = null;
	private bool			m_particleSystemExist = false;
	private ParticleSystem	m_particleSystem = null;
	
	private int m_code = -1;
	/// <summary>
	/// Repeat calls return at once, so the first call fixes the code and owner.
	/// </summary>
	private bool m_particleInited = false;

	private class BulletInfo
	{
		public long _createAt;
		public long _at;
		public Vector3 _currentPosition;
		public Vector3 _destination;
		public Transform _shotTransform;
		public Transform _targetTransform;
		public ParticleSystem.Particle particle;
		public long bulletLifeTime;
		public int particleIndex = -1;
	}
	
	/// <summary>
	/// Queue holds bullets whose creation time is still ahead; active ones are drawn each frame.
	/// </summary>
	private HashSet<BulletInfo> m_bulletQueue = new HashSet<BulletInfo>();
	private HashSet<BulletInfo> m_activeBullet = new HashSet<BulletInfo>();	
	
	public void Initialize(int in_code, AttackerBattleMapObject in_owner)
	{
		if (m_particleInited == true)
		{
			return;
		}
		m_particleInited = true;

		m_code = in_code;
		m_owner = in_owner;
		
		m_bulletParticleSystemObj = ObjectsPool.instance.request_bullet_instance(m_code, "1", Vector3.zero, Quaternion.identity);

		if (m_bulletParticleSystemObj != null)
		{
			ObjectPropertiesCommon commonProperties = m_bulletParticleSystemObj.GetComponent<ObjectPropertiesCommon>();
			if (commonProperties != null)
			{
				m_bulletSpeedMul = commonProperties.BulletSpeedCoeff;
			}
			else
			{
				m_bulletSpeedMul = 0.0f;
			}

			m_particleSystem = m_bulletParticleSystemObj.GetComponent<ParticleSystem>();
			if (m_particleSystem != null)
			{
				m_particleSystemExist = true;
				
				// Emitting and reading one particle captures the system's start values as a
				// template; Clear removes it again.
				m_particleSystem.Emit(1);
				ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1];
				m_particleSystem.GetParticles(particles);
				m_referenceParticle = particles[0];
				m_particleSystem.Clear();
			}
			else
			{
				m_particleSystemExist = false;
			}
		}
	}
		
	public void AddBullet(long in_delay, long in_at, Vector3 in_currentPosition, Transform in_shotTransform, Vector3 in_destination, Transform in_targetTransform)
	{
		if (m_particleSystemExist == false)
		{
			return;
		}

		long serverTime = MonoSingleton<SyncQueue>.get.serverTime;
		long timeTillGoal = serverTime + in_delay;
		
		BulletInfo newBulletInfo = new BulletInfo();		
		newBulletInfo._createAt = timeTillGoal;
		newBulletInfo._at = in_at;
		newBulletInfo._currentPosition = in_currentPosition;
		newBulletInfo._shotTransform = in_shotTransform;
		newBulletInfo._destination = in_destination;
		newBulletInfo._targetTransform = in_targetTransform;

		// Lifetime shrinks by the coefficient: creation 1000, arrival 1600, coefficient 0.25 gives
		// 600 x 0.75 = 450, so arrival becomes 1450.
		long bulletLifeTime = (long)((newBulletInfo._at - newBulletInfo._createAt) * Mathf.Clamp01(1.0f - m_bulletSpeedMul));
		newBulletInfo.bulletLifeTime = bulletLifeTime;
		newBulletInfo._at = newBulletInfo._createAt + bulletLifeTime;

		// Zero or negative delay starts the bullet now.
		if (in_delay > 0)
		{
			m_bulletQueue.Add(newBulletInfo);
		}
		else
		{
			CreateBullet(newBulletInfo);
		}
	}

	public void	Clear()
	{
		Release();

		Destroy(gameObject);
	}
	
	private void CreateBullet(BulletInfo in_bulletInfo)
	{
		m_activeBullet.Add(in_bulletInfo);
		
		m_particleSystem.Emit(1);
		
		// Particle is a struct, so each bullet holds its own copy of the template.
		in_bulletInfo.particle = m_referenceParticle;
		
		if (in_bulletInfo._shotTransform != null)
		{
			in_bulletInfo._currentPosition = in_bulletInfo._shotTransform.position;
		}
		
		UpdateParticleByInfo(in_bulletInfo);

		string soundName = m_code + ".bullet"; 
		if (MasterAudioConstants.SoundEnabledAndExists(soundName))
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(soundName, in_bulletInfo._currentPosition);
		}
	}
	
	private void UpdateParticleByInfo(BulletInfo in_bulletInfo)
	{
		long currentTime = MonoSingleton<SyncQueue>.get.serverTime;

		long fullTimeLife = in_bulletInfo._at - in_bulletInfo._createAt;
		long currentTimeLife = currentTime - in_bulletInfo._createAt;
		// With creation 1000 and arrival 1450, server time 1225 gives 0.5; the start position
		// stays fixed, so this is the fraction of the straight path.
		float lerpPosT = (float)currentTimeLife / (float)fullTimeLife;

		in_bulletInfo.particle.position = Vector3.Lerp(in_bulletInfo._currentPosition, in_bulletInfo._destination, lerpPosT);

		Vector3 rotationAxis;
		float rotationAngle;
		// The direction is from start to destination, so the rotation stays the same for the whole
		// flight.
		Vector3 bulletDirection = in_bulletInfo._destination - in_bulletInfo._currentPosition;
		GetRotateAxis(ref bulletDirection, out rotationAngle, out rotationAxis);

		in_bulletInfo.particle.rotation = rotationAngle;
		in_bulletInfo.particle.axisOfRotation = rotationAxis;
	}
	
	private void Update()
	{
		if (m_particleSystemExist == true)
		{
			long serverTime = MonoSingleton<SyncQueue>.get.serverTime;

			// remove ones
			m_bulletQueue.RemoveWhere(bulletInfo =>
			                         {
				// Due bullets always leave the queue but start only if not already past arrival.
				if (bulletInfo._createAt <= serverTime)
				{
					if (serverTime < bulletInfo._at)
					{
						CreateBullet(bulletInfo);
					}
					return true;
				}
				return false;
			});

			// Sized before removals; paticleIndex counts the filled prefix passed to SetParticles.
			ParticleSystem.Particle[] particleArray = new ParticleSystem.Particle[m_activeBullet.Count];
			int paticleIndex = 0;
			m_activeBullet.RemoveWhere(bulletInfo =>
		    {
				// Expired bullets spawn the impact effect at their destination and are removed.
				if (serverTime > bulletInfo._at)
				{
					if (m_owner != null)
					{
						// The effect appears at the destination, not at the particle's position.
						m_owner.InstantiateDamageEffectAnyway(true, bulletInfo._destination, bulletInfo._targetTransform, false);
					}
					return true;
				}
				else
				{
					UpdateParticleByInfo(bulletInfo);
					particleArray[paticleIndex] = bulletInfo.particle;
					paticleIndex += 1;
				}
				return false;
			});

			// Replaces the system's particles with the active list, so particles emitted in
			// CreateBullet last only until here.
			m_particleSystem.SetParticles(particleArray, paticleIndex);
		}
	}

	/// <summary>
	/// Clears the system, turns off the existence flag that gates AddBullet and Update, and returns
	/// the object to the pool.
	/// </summary>
	private void Release()
	{
		if (m_bulletParticleSystemObj != null)
		{
			if (m_particleSystem != null)
			{
				m_particleSystem.Clear();
				m_particleSystem.time = 0.0f;
			}
			m_particleSystem = null;
			m_particleSystemExist = false;

			ObjectsPool.instance.disable_bullet(m_bulletParticleSystemObj, m_code, false);
			m_bulletParticleSystemObj = null;
		}
	}

	protected void GetRotateAxis(ref Vector3 in_direction, out float out_angle, out Vector3 out_axis)
	{
		Quaternion rot = Quaternion.LookRotation(in_direction);
		rot.ToAngleAxis(out out_angle, out out_axis);
	}
}
