/*
 * Aims and sizes the twin gun-fire particle effects and plays a looping gunfire sound while
 * enabled. SetupTargetMode picks the mode. Against a unit, Update re-aims both roots at the damage
 * point each frame and refits the bullet lifetime. Otherwise the roots get a fixed -90 degree yaw
 * and the lifetime is fitted once.
 */
using UnityEngine;

public class CriusGunEffectViewController : MonoBehaviour
{
    public Transform GunEffectRootTransform_L;
    public Transform GunEffectRootTransform_R;
    public ParticleSystem GunEffectRootPS_L;
    public ParticleSystem GunEffectRootPS_R;

    private Transform m_damagePointTransform;
    private Vector3 m_damagePoint;
    private bool m_isUnit;

    private const string SHOT_LOOP_SOUND_NAME = "crius_gunfire_loop";

    DarkTonic.MasterAudio.PlaySoundResult m_fireSound;

    public void SetupTargetMode(bool in_isUnit, Transform in_damagePointTransform)
    {
        m_isUnit = in_isUnit;
        m_damagePointTransform = in_damagePointTransform;

        if (!in_isUnit)
        {
            GunEffectRootTransform_L.localRotation = Quaternion.Euler(0.0f, -90.0f, 0.0f);
            GunEffectRootTransform_R.localRotation = Quaternion.Euler(0.0f, -90.0f, 0.0f);
            if (m_damagePointTransform != null)
            {
                // In fixed mode the lifetime is fitted only here, so a damage point that moves
                // later is not followed.
                SetupBulletParticleLenght(m_damagePointTransform.position);
            }
        }
    }

    public void Update()
    {
        // A unit target with no damage point transform leaves the effect unchanged.
        if (m_isUnit && m_damagePointTransform != null)
        {
            m_damagePoint = m_damagePointTransform.position;
            SetupBulletParticleLenght(m_damagePoint);
            GunEffectRootTransform_L.LookAt(m_damagePoint);
            GunEffectRootTransform_R.LookAt(m_damagePoint);

        }
    }

    private void SetupBulletParticleLenght(Vector3 in_position)
    {
        // Lifetime is distance over particle speed, so bullets die at the target; e.g. 12 units at
        // speed 24 gives 0.5 s. Both guns use the left emitter's distance and speed.
        float lenght = Vector3.Distance(GunEffectRootPS_L.transform.position, in_position);
        float time = lenght / GunEffectRootPS_L.startSpeed;
        GunEffectRootPS_L.startLifetime = time;
        GunEffectRootPS_R.startLifetime = time;
    }

    public void OnEnable()
    {
        PlayGunfireSound();
    }

    public void OnDisable()
    {
        StopGunfireSound();
    }

    public void PlayGunfireSound()
    {
        m_fireSound = MasterAudioHelper.Play3DSoundAndGetSoundPtr(SHOT_LOOP_SOUND_NAME, transform);
    }

    public void StopGunfireSound()
    {
        if (m_fireSound != null && m_fireSound.ActingVariation != null)
        {
            m_fireSound.ActingVariation.Stop(false);
        }
        m_fireSound = null;
    }
}
