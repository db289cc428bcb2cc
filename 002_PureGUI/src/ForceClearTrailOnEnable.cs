/*
 * Prevents a TrailRenderer from drawing an old trail across a disable and re-enable: on disable it
 * sets the trail time to 0, and after re-enable Update skips one frame and then restores the
 * original trail time.
 */
using UnityEngine;

public class ForceClearTrailOnEnable : MonoBehaviour {
    private bool m_isInit;
    private TrailRenderer m_trailRenderer;
    private bool m_needResetTrailTime;
    private bool m_skipFrameToResetTrail;
    private float m_setupTime;

    private void OnEnable() {
        TryInit();
    }

    private void OnDisable() {
        m_trailRenderer.time = 0;
        m_needResetTrailTime = true;
        m_skipFrameToResetTrail = true;
    }

    private void Update() {
        if (m_needResetTrailTime) {
            if (m_skipFrameToResetTrail) {
                m_skipFrameToResetTrail = false;
            } else {
                m_needResetTrailTime = false;
                m_trailRenderer.time = m_setupTime;
            }            
        }
    }

    private void TryInit() {
        if (!m_isInit) {
            m_isInit = true;
            m_trailRenderer = gameObject.GetComponent<TrailRenderer>();
            // This is the original trail time, captured on the first enable and restored by
            // Update.
            m_setupTime = m_trailRenderer.time;
        }
    }
}
