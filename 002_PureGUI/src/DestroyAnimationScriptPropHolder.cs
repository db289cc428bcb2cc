/*
 * Holds the destruction timing, the curves and the shader property IDs that DestroyAnimationScript
 * reads. TryInit runs once and must be called before the ID properties are used, because until
 * then they return -1.
 */
using UnityEngine;

public class DestroyAnimationScriptPropHolder : MonoBehaviour {
    public float m_animationTimeLenght = 6f;
    public AnimationCurve m_grangeValueCurve;
    public AnimationCurve m_ashValueCurve;
    public AnimationCurve m_opacityValueCurve;
    public float ShadowTurnOffTime = 5f;

    private bool m_isInited;

    private int m_opacityID = -1;
    private int m_grangeID = -1;
    private int m_ashID = -1;

    public void TryInit() {
        if (m_isInited) {
            return;
        }
        m_isInited = true;

        // A curve left unassigned becomes a constant 1, made from a single key at time 0, so later
        // evaluation never meets a null curve.
        if (m_grangeValueCurve == null) {
            m_grangeValueCurve = new AnimationCurve();
            m_grangeValueCurve.AddKey(0f, 1f);
        }

        if (m_ashValueCurve == null) {
            m_ashValueCurve = new AnimationCurve();
            m_ashValueCurve.AddKey(0f, 1f);
        }

        if (m_opacityValueCurve == null) {
            m_opacityValueCurve = new AnimationCurve();
            m_opacityValueCurve.AddKey(0f, 1f);
        }

        // The IDs are looked up once so that callers can set material values by integer instead of
        // by name.
        m_grangeID = Shader.PropertyToID("_GrangeLevel");
        m_ashID = Shader.PropertyToID("_AshLevel");
        m_opacityID = Shader.PropertyToID("_TintColor");
    }

    public int GrangeShaderPropID {
        get {
            return m_grangeID;
        }
    }

    public int AshShaderPropID {
        get {
            return m_ashID;
        }
    }

    public int OpacityShaderPropID {
        get {
            return m_opacityID;
        }
    }
}
