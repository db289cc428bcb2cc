/*
 * Plays a timed destruction look by writing shader values, taken from curves in a shared
 * DestroyAnimationScriptPropHolder, to one or more main renderers and a shadow plate. TryInit runs
 * once from Start and caches per-instance materials after making sure the holder is initialized.
 * OnEnable rewinds the clock and restores the shadow-casting object. Each Update samples the
 * curves at elapsed time divided by the holder's animation length, writes the results, and hides
 * the shadow object once that normalized time reaches the holder's threshold.
 */
using UnityEngine;

public class DestroyAnimationScript : MonoBehaviour {
    public GameObject DestroyPropHolder;
    public bool IsUnit;
    public bool UnscaledDeltaTime;

    public GameObject m_destroyMainObj;
    public GameObject[] m_destroyMainObjArr;
    public GameObject m_destroyShadowObj;
    public GameObject m_shadowPlateObj;

    /// <summary>
    /// Update reads this without a check, so TryInit must resolve it before the first frame.
    /// </summary>
    private DestroyAnimationScriptPropHolder m_propHolder;

    private bool m_shadowPlateObjExist;
    private bool m_destroyMainObjExist;
    private bool m_destroyShadowObjExist;

    private float m_currentAnimationTime;

    private Material m_destroyMainMat;
    private Material[] m_destroyMainMatArr;
    private Material m_shadowMat;
    private Color m_startOpacityValue;
    private bool m_shadowObjectIsTurnOff;

    private bool m_isInited;

    private void Start() {
        TryInit();
    }

    private void TryInit() {
        if (m_isInited) {
            return;
        }
        m_isInited = true;

        // DestroyPropHolder must be assigned and must carry the holder component; calling its
        // TryInit here ensures shader IDs and fallback curves exist before Update uses them.
        m_propHolder = DestroyPropHolder.GetComponent<DestroyAnimationScriptPropHolder>();
        m_propHolder.TryInit();

        if (m_destroyMainObj) {
            m_destroyMainObjExist = true;

            if (m_destroyMainObj.GetComponent<MeshRenderer>() != null) {
                // Reading .material gives this renderer its own material instance, so the writes
                // in Update change only this object.
                m_destroyMainMat = m_destroyMainObj.GetComponent<MeshRenderer>().material;
            } else {
                m_destroyMainMat = m_destroyMainObj.GetComponent<SkinnedMeshRenderer>().material;
            }

            float grange = m_destroyMainMat.GetFloat(m_propHolder.GrangeShaderPropID);
            float ash = m_destroyMainMat.GetFloat(m_propHolder.AshShaderPropID);
        }

        // This array is read without a null check here and in Update, so it must be at least an
        // empty array.
        if (m_destroyMainObjArr.Length > 0) {
            m_destroyMainMatArr = new Material[m_destroyMainObjArr.Length];
            for (int i = 0; i < m_destroyMainObjArr.Length; i++) {
                var meshRenderer = m_destroyMainObjArr[i].GetComponent<MeshRenderer>();
                if (meshRenderer != null) {
                    m_destroyMainMatArr[i] = meshRenderer.material;
                } else {
                    m_destroyMainMatArr[i] = m_destroyMainObjArr[i].GetComponent<SkinnedMeshRenderer>().material;
                }
            }
        }

        if (m_shadowPlateObj) {
            m_shadowPlateObjExist = true;

            m_shadowMat = m_shadowPlateObj.GetComponent<MeshRenderer>().material;
            // The plate's starting tint is kept so that Update replaces only its alpha channel.
            m_startOpacityValue = m_shadowMat.GetColor(m_propHolder.OpacityShaderPropID);
        }

        m_destroyShadowObjExist = m_destroyShadowObj != null;
    }

    private void OnEnable() {
        // Restarting the clock on every enable lets an object that is reused replay the animation
        // from the start.
        m_currentAnimationTime = 0;
        if (m_destroyShadowObjExist) {
            m_shadowObjectIsTurnOff = false;
            m_destroyShadowObj.SetActive(true);
            // The shadow object is set to render shadows only, with no visible geometry of its
            // own.
            m_destroyShadowObj.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        }
    }

    private void Update() {
        // Elapsed seconds over the holder's length; with the default 6 seconds, 3 seconds in gives
        // 0.5. Nothing stops the clock, so this keeps growing past 1.
        float normalizedTimer = m_currentAnimationTime / m_propHolder.m_animationTimeLenght;

        if (m_destroyMainObjExist) {
            // Unit objects receive only the ash value; the grange value is written only for
            // non-units.
            if (!IsUnit) {
                float grangeValue = m_propHolder.m_grangeValueCurve.Evaluate(normalizedTimer);
                m_destroyMainMat.SetFloat(m_propHolder.GrangeShaderPropID, grangeValue);
            }

            float ashValue = m_propHolder.m_ashValueCurve.Evaluate(normalizedTimer);
            m_destroyMainMat.SetFloat(m_propHolder.AshShaderPropID, ashValue);
        }

        if (m_destroyMainObjArr.Length > 0) {
            float grangeValue = m_propHolder.m_grangeValueCurve.Evaluate(normalizedTimer);
            float ashValue = m_propHolder.m_ashValueCurve.Evaluate(normalizedTimer);

            for (int i = 0; i < m_destroyMainObjArr.Length; i++) {
                if (!IsUnit) {
                    m_destroyMainMatArr[i].SetFloat(m_propHolder.GrangeShaderPropID, grangeValue);
                }
                m_destroyMainMatArr[i].SetFloat(m_propHolder.AshShaderPropID, ashValue);
            }
        }

        if (m_shadowPlateObjExist) {
            float opacityValue = m_propHolder.m_opacityValueCurve.Evaluate(normalizedTimer);
            Color tmp_color = m_startOpacityValue;
            tmp_color.a = opacityValue;
            m_shadowMat.SetColor(m_propHolder.OpacityShaderPropID, tmp_color);
        }

        // The turn-off flag makes this run once per enable instead of calling SetActive every
        // frame.
        if (m_destroyShadowObjExist && (!m_shadowObjectIsTurnOff) && normalizedTimer >= m_propHolder.ShadowTurnOffTime) {
            m_destroyShadowObj.SetActive(false);
            m_shadowObjectIsTurnOff = true;
        }

        // Time advances after sampling, so the first frame after enable evaluates every curve at
        // 0.
        if (UnscaledDeltaTime) {
            m_currentAnimationTime += Time.unscaledDeltaTime;
        } else {
            m_currentAnimationTime += Time.deltaTime;
        }
    }
}
