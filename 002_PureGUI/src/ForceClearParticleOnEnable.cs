/*
 * Each time the object is enabled, clears the live particles of its ParticleSystem and rewinds its
 * time; the component is cached on the first enable.
 */
using UnityEngine;

public class ForceClearParticleOnEnable : MonoBehaviour {
    private bool m_isInit;
    private ParticleSystem m_particle;

    private void OnEnable() {
        if (!m_isInit) {
            m_isInit = true;
            m_particle = gameObject.GetComponent<ParticleSystem>();
        }

        m_particle.Clear();
        m_particle.time = 0;
    }
}
