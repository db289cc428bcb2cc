/*
 * Plays a flame attacker's effects. It scales a flame particle by the flat distance to the last
 * known target position and turns emission off when that target is close. It also restarts an idle
 * effect whenever the special idle animation begins. The particle is looked up in
 * OnChildEffectInitImpl, and after each enable Update does nothing until that hook has run again.
 */
using UnityEngine;

public class FirebatViewController : EffectsControllerBase {
    private const string SPECIAL_IDLE_ANIMATION_NAME = "idle_3";
    private const float MIN_DISTANCE_TO_TURN_ON_THUNDER = 1.5f;
    private const float THUNDER_SCALE = 0.333f;

    public GameObject ParticleFlameObjR;
    public GameObject IdleEffectObj;

    private ParticleSystem m_flameParticleR;
    private bool m_isInited;

    private bool m_isParticleExist;
    private bool m_needSetFlameParticleLifetime;

    private Vector3 m_targetPosition;

    private void OnDisable() {
        // Clearing these flags makes the next OnChildEffectInitImpl look up the particle again
        // after the object is re-enabled.
        m_isInited = false;
        m_isParticleExist = false;

        IdleEffectObj.SetActive(false);
    }

    public override void OnChildEffectInitImpl() {
        if (!m_isInited) {
            // The search includes inactive children and keeps the first particle system it finds.
            ParticleSystem[] ps = ParticleFlameObjR.GetComponentsInChildren<ParticleSystem>(true);

            if (ps.Length > 0) {
                m_flameParticleR = ps[0];
            }

            m_isParticleExist = m_flameParticleR != null;

            m_isInited = true;
        }

        if (m_isParticleExist) {
            SetupFire();
        }
    }

    public override void StartAttackContinuousffectsImpl() {
        SetupFire();
    }

    private void SetupFire() {
        if (m_isParticleExist) {
            if (m_needSetFlameParticleLifetime) {
                m_needSetFlameParticleLifetime = false;
            }
        }
    }

    public override void OnTargetChangeImpl(AttackerBattleMapObject in_attacker) {
        if (in_attacker == null) {
            return;
        }
        if (in_attacker.Target == null || in_attacker.Target.GameObject == null) {
            return;
        }

        // Only a copy of the position is stored, so the flame keeps aiming at where the target was
        // at the last target change and does not follow it.
        m_targetPosition = in_attacker.Target.GameObject.transform.position;
    }

    public override void OnAnimationChangeImpl(MapObject in_target, string animationName) {
        if (IdleEffectObj == null) {
            return;
        }

        if (SPECIAL_IDLE_ANIMATION_NAME == animationName) {
            // Switching the effect off and then on restarts it even when it is already active.
            IdleEffectObj.SetActive(false);
            IdleEffectObj.SetActive(true);
        } else {
            IdleEffectObj.SetActive(false);
        }
    }

    public void Update() {
        if (m_isParticleExist) {
            UpdateFlameParticle(m_targetPosition);
        }
    }

    private void UpdateFlameParticle(Vector3 in_targetWorldPosition) {
        Vector3 origin = m_flameParticleR.transform.position;
        // Both points are flattened to y = 0 so that only horizontal distance counts; the
        // parameter is a copy, so m_targetPosition keeps its own height.
        origin.y = in_targetWorldPosition.y = 0;

        float distance = Vector3.Distance(origin, in_targetWorldPosition);
        // E.g. at distance 3 the start size becomes 0.999; at 1.5 or closer, emission stops.
        if(distance > MIN_DISTANCE_TO_TURN_ON_THUNDER) {
            m_flameParticleR.startSize = THUNDER_SCALE * distance;
            ParticleHelper.EnableEmission(m_flameParticleR, true);
        } else {
            ParticleHelper.EnableEmission(m_flameParticleR, false);
        }
    }
}
