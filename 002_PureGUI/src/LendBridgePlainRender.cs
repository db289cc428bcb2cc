/*
 * Scrolls a noise-map offset on this object's renderer material each frame and wraps it into the 0
 * to 1 range, using scaled or unscaled frame time as chosen by SetUpdateTimerUsageSource.
 */
using UnityEngine;

public class LendBridgePlainRender : MonoBehaviour {

    public float NoiseMapAnimationOffsetSpeed = 0.1f;

    private void InitStartValues() {

        m_isInited = true;
        // Renderer.material returns this renderer's own material instance, so the offset doesn't
        // spread to objects sharing the asset.
        m_bridgePlaneMat = this.gameObject.GetComponent<Renderer>().material;
    }

    Material m_bridgePlaneMat = null;

    private float m_currentNoiseMapAnimationOffsetValue = 0.0f;

    private void Awake() {
        if (m_isInited == false) {
            InitStartValues();
        }

        m_currentNoiseMapAnimationOffsetValue = 0.0f;
    }

    private bool m_pureGUIDeltaTimeSource = false;
    private bool m_isInited = false;

    private void Update() {
        if (m_isInited == true && m_bridgePlaneMat != null) {
            m_currentNoiseMapAnimationOffsetValue += ((m_pureGUIDeltaTimeSource == false) ? Time.deltaTime : Time.unscaledDeltaTime) * NoiseMapAnimationOffsetSpeed;

            // The wrap keeps only the fraction: 1.05 becomes 0.05.
            if (m_currentNoiseMapAnimationOffsetValue > 1.0f) {
                m_currentNoiseMapAnimationOffsetValue %= 1.0f;
            }

            m_bridgePlaneMat.SetFloat(ShaderPropertyIDHolder.NoiseMapAnimationOffset, m_currentNoiseMapAnimationOffsetValue);
        }
    }

    public void SetUpdateTimerUsageSource(bool in_usePureGuiTimer) {
        m_pureGUIDeltaTimeSource = in_usePureGuiTimer;
    }
}
