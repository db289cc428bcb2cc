/*
 * Fades an upgrade arrow in and out by driving material alpha through a MaterialPropertyBlock.
 * FadeIn and FadeOut switch to BlendMaterial and set a state that Update advances at FADE_SPEED
 * per second. A finished fade-in swaps to SolidMaterial, and a finished fade-out deactivates the
 * GameObject. Each public method initializes on first use, so they can be called before the first
 * Update.
 */
using UnityEngine;

public class UpgradeArrowView : MonoBehaviour
{
    public Material BlendMaterial;
    public Material SolidMaterial;

    private MaterialPropertyBlock m_propertyBlock;
    private Renderer    m_renderer;
    private bool        m_isInit;

    public enum FADE_STATE_ENUM
    {
        NONE,
        FADE_IN,
        FADE_OUT
    }

    private FADE_STATE_ENUM m_currentFadeState = FADE_STATE_ENUM.NONE;
    private float m_currentOpacity = 1f;
    /// <summary>
    /// Opacity change per second: a full fade from 0 to 1 takes 1/1.5, about 0.67 seconds.
    /// </summary>
    private const float FADE_SPEED = 1.5f;

    private void TryInit()
    {
        if (m_isInit)
            return;
        m_isInit = true;
        m_propertyBlock = new MaterialPropertyBlock();
        m_renderer = gameObject.GetComponent<Renderer>();
    }

    public void FadeIn()
    {
        TryInit();
        // The fade starts from the current opacity, so call SetFullTransparency first to fade in
        // from zero. Opacity starts at 1, so a FadeIn without it finishes on its first Update.
        m_currentFadeState = FADE_STATE_ENUM.FADE_IN;
        m_renderer.sharedMaterial = BlendMaterial;
        gameObject.SetActive(true);
    }

    public void FadeOut()
    {
        TryInit();
        m_currentFadeState = FADE_STATE_ENUM.FADE_OUT;
        // Update only runs while the GameObject is active, so a fade-out on an inactive arrow
        // waits until it is enabled.
        m_renderer.sharedMaterial = BlendMaterial;
    }

    public void SetFullTransparency()
    {
        TryInit();
        m_currentOpacity = 0;
        UpdateMaterialOpacity(m_currentOpacity);
    }

    private void UpdateMaterialOpacity(float in_opacity)
    {
        Color col = Color.white;
        col.a = in_opacity;
        m_propertyBlock.SetColor(ShaderPropertyIDHolder.Color, col);
        m_renderer.SetPropertyBlock(m_propertyBlock);
    }

    void Update()
    {
        if (m_currentFadeState != FADE_STATE_ENUM.NONE)
        {
            float value = Time.deltaTime * FADE_SPEED;
            switch (m_currentFadeState)
            {
                case FADE_STATE_ENUM.FADE_IN:
                    {
                        m_currentOpacity += value;
                        if (m_currentOpacity >= 1f)
                        {
                            m_currentFadeState = FADE_STATE_ENUM.NONE;
                            m_currentOpacity = 1f;
                            // Switches to the solid material once fully opaque; the property block
                            // is not updated on this frame.
                            m_renderer.sharedMaterial = SolidMaterial;
                        }
                        else
                        {
                            UpdateMaterialOpacity(m_currentOpacity);
                        }
                        break;
                    }

                case FADE_STATE_ENUM.FADE_OUT:
                    {
                        m_currentOpacity -= value;
                        if (m_currentOpacity <= 0f)
                        {
                            m_currentFadeState = FADE_STATE_ENUM.NONE;
                            m_currentOpacity = 0f;
                            gameObject.SetActive(false);
                        }
                        else
                        {
                            UpdateMaterialOpacity(m_currentOpacity);
                        }
                        break;
                    }
            }
        }
    }
}
