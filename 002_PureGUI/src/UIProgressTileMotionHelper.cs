/*
 * Sizes a tile image and a border image to the fraction Value of this object's width, and scrolls
 * the tile by animating _ImageTransform_ST on its own copy of TileMaterial. Update creates that
 * copy lazily through TryInit, and OnDisable destroys it, so each enable makes a fresh one. The
 * Value setter resizes only when the change reaches UpdateValueTreshold, while
 * SetValueIgnoreTreshold always resizes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIProgressTileMotionHelper : MonoBehaviour
{
    public Image TileImage;
    public Image BorderImage;

    public Material TileMaterial;
    public float TileMoveSpeed = 0.1f;

    public float UpdateValueTreshold = 0.01f;
    private Material m_tileMaterial;

    private float m_tileAnimationValue;
    private bool m_isAnimationEnable = true;
    private float m_value = 1f;
    /// <summary>
    /// Starts at -1 so that a first value between 0 and 1 differs by at least the default
    /// threshold.
    /// </summary>
    private float m_lastUpdatedOnValue = -1f;

    private bool m_isInited;

    private bool s_isShaderPropInit;
    private int s_shaderPropID = -1;
    private void TryInit()
    {
        if (m_isInited)
        {
            return;
        }
        m_isInited = true;

        m_tileMaterial = new Material(TileMaterial);
        m_tileMaterial.name = m_tileMaterial.name + "(instance)";
        TileImage.material = m_tileMaterial;

        // May deactivate this object when the value is 0 or below, which runs OnDisable and
        // discards the new material.
        SetValueIgnoreTreshold(m_value);

        if (!s_isShaderPropInit)
        {
            s_isShaderPropInit = true;
            s_shaderPropID = Shader.PropertyToID("_ImageTransform_ST");
        }
    }

    void OnDisable()
    {
        TileImage.material = null;
        Object.Destroy(m_tileMaterial);
        m_tileMaterial = null;
        m_isInited = false;
    }

    public float Value
    {
        get { return m_value; }
        set
        {
            m_value = value;
            // Example: with threshold 0.01 and a last applied 0.50, setting 0.505 only stores the
            // value, while 0.51 resizes.
            if (Mathf.Abs(m_lastUpdatedOnValue - m_value) >= UpdateValueTreshold)
            {
                SetValueIgnoreTreshold(m_value);
            }
        }
    }

    public void SetValueIgnoreTreshold(float in_value)
    {
        m_value = in_value;
        m_lastUpdatedOnValue = in_value;

        // A value of 0 or below hides the bar, and Update stops until the object is activated
        // again.
        gameObject.SetActive(in_value > 0);

        RectTransform parentSize = gameObject.GetComponent<RectTransform>();
        Vector2 sizeDelta = new Vector2(parentSize.rect.width, 0);
        // Example: width 200 and value 0.25 give x = 50; y stays 0, so only the width follows the
        // value.
        sizeDelta.x = sizeDelta.x * m_value;

        TileImage.rectTransform.sizeDelta = sizeDelta;
        BorderImage.rectTransform.sizeDelta = sizeDelta;
    }

    public void Update()
    {
        TryInit();
        if (!m_isInited)
        {
            return;
        }
        if (m_isAnimationEnable)
        {
            m_tileAnimationValue += Time.unscaledDeltaTime * TileMoveSpeed;
            // Wraps the offset into 0..1; for example, 1.03 becomes 0.03. It is applied as a
            // negative offset with scale 1,1.
            if (m_tileAnimationValue > 1)
            {
                m_tileAnimationValue %= 1;
            }
            Vector4 nv = new Vector4(1, 1, -m_tileAnimationValue, 0);
            m_tileMaterial.SetVector(s_shaderPropID, nv);
        }
    }
}
