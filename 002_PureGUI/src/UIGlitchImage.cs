/*
 * Drives a glitch effect on an Image by alternating clear and glitch periods of random length.
 * During glitch periods it re-randomizes shader values at random blink intervals. Awake copies
 * GlitchMaterialReference into a per-instance material so changes stay on this image, caches the
 * shader property IDs and the starting _OffsetChanel vector, and picks the first lengths. Update
 * advances on unscaled time, so the effect keeps running when Time.timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;

/// Компонент визуализации эффекта "глитч" для изображения.
public class UIGlitchImage : Image
{
    //****************************************************************************
    #region Public
    //****************************************************************************
    public Vector2                  ClearPeriodTimeLenght;
    /// <summary>
    /// Each Vector2 here is an (x, y) range for Random.Range: clear and glitch period lengths in
    /// seconds, the interval between blinks, and the w amplitude written to _OffsetChanel while
    /// glitching.
    /// </summary>
    public Vector2                  GlitchPeriodTimeLenght;
    public Vector2                  GlitchBlinkTime;
    public Vector2                  GlitchBlinkAmp;

    public Material                 GlitchMaterialReference;
    #endregion

    //****************************************************************************
    #region Private
    //****************************************************************************
    private const string            OFFSET_CHANEL_SHADER_PROP_NAME = "_OffsetChanel";
    private const string            OFFSET_NOISE_UV_SHADER_PROP_NAME = "_OffsetNoiseUV";
    
    private int                     m_offsetChanelPropID = -1;
    private int                     m_offsetNoiseUVPropID = -1;
    
    private Material                m_glitchMaterial;
    /// <summary>
    /// Kept so each write changes only w and restores x, y and z from the material's original
    /// value.
    /// </summary>
    private Vector4                 m_startoOffsetChanelVector;

    /// <summary>
    /// Starts false, so the first period after Awake is a clear one.
    /// </summary>
    private bool                    m_isGlitchNow;

    private float                   m_currentStateTime;
    private float                   m_stateTimeLenght;
    
    private float                   m_currentBlinkTime;
    private float                   m_blinkTimeLenght;    
    #endregion

    //****************************************************************************
    #region MonoBehavior Interface
    //****************************************************************************
    protected override void Awake()
    {
        m_offsetChanelPropID = Shader.PropertyToID(OFFSET_CHANEL_SHADER_PROP_NAME);
        m_offsetNoiseUVPropID = Shader.PropertyToID(OFFSET_NOISE_UV_SHADER_PROP_NAME);

        m_glitchMaterial = new Material(GlitchMaterialReference);
        material = m_glitchMaterial;

        m_startoOffsetChanelVector = m_glitchMaterial.GetVector(m_offsetChanelPropID);

        SetMaterialPropBlockToRender(false);

        UpdateStateTimeLenght();
        UpdateBlinkTimeLenght();
    }
    
    void Update()
    {
        m_currentStateTime += Time.unscaledDeltaTime;
        if (m_currentStateTime >= m_stateTimeLenght)
        {
            // The overshoot is carried over using the old length: a length of 2.0 reached at 2.3
            // leaves 0.3.
            m_currentStateTime %= m_stateTimeLenght;
            
            UpdateStateTimeLenght();
            m_isGlitchNow = !m_isGlitchNow;
            SetMaterialPropBlockToRender(m_isGlitchNow);
        }

        // Blink time is not reset between glitch periods, so a blink can fire soon after a new
        // glitch period starts.
        if (m_isGlitchNow)
        {
            m_currentBlinkTime += Time.unscaledDeltaTime;
            if (m_currentBlinkTime >= m_blinkTimeLenght)
            {
                m_currentBlinkTime %= m_blinkTimeLenght;

                UpdateBlinkTimeLenght();
                SetMaterialPropBlockToRender(true);
            }
        }
    }
    #endregion

    //****************************************************************************
    #region API
    //****************************************************************************
    private void UpdateStateTimeLenght()
    {
        // Called before m_isGlitchNow flips, so the current state picks the range for the next
        // one. Awake runs with the flag false, so the first clear period also draws from
        // GlitchPeriodTimeLenght.
        Vector2 timeLenght = m_isGlitchNow ? ClearPeriodTimeLenght : GlitchPeriodTimeLenght;
        m_stateTimeLenght = Random.Range(timeLenght.x, timeLenght.y);
    }

    private void UpdateBlinkTimeLenght()
    {
        m_blinkTimeLenght = Random.Range(GlitchBlinkTime.x, GlitchBlinkTime.y);
    }

    private void SetMaterialPropBlockToRender(bool in_isGlich)
    {
        Vector4 offsetChanel = m_startoOffsetChanelVector;
        // w is 0 when clear and a random GlitchBlinkAmp value when glitching.
        offsetChanel.w = !in_isGlich ? 0.0f : Random.Range(GlitchBlinkAmp.x, GlitchBlinkAmp.y);
        m_glitchMaterial.SetVector(m_offsetChanelPropID, offsetChanel);
        
        if (in_isGlich)
        {
            // The noise UV offset is only changed while glitching; clear periods keep the last
            // value, since w is 0 then.
            m_glitchMaterial.SetVector(m_offsetNoiseUVPropID, new Vector4(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f), 0, 0));
        }
    }
    #endregion
}
