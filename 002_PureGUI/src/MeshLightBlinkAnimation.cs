/*
 * Loops a renderer's opacity through four timed stages (ramp up, hold, ramp down and off) by
 * writing a shader float through a MaterialPropertyBlock. Awake reads the material's starting
 * opacity and precomputes the stage end times. OnEnable picks a random start point in the cycle.
 * Update maps elapsed time to a 0–1 level and scales the starting opacity by it.
 */
using System;
using UnityEngine;

public class MeshLightBlinkAnimation : MonoBehaviour
{
    private const string SHADER_OP_PROP_NAME = "_OpacityLevel";
    /// <summary>
    /// Static, so every instance shares one property ID.
    /// </summary>
    private static int m_opacityPropID;
    
    private Renderer m_renderer;
    private MaterialPropertyBlock m_propBlock;
    
    public float AttackTime;
    public float SustainTime;
    public float ReleaseTime;
    public float VoidTime;

    private float m_startOpacity;
    private float m_currentTime;

    private float m_SustainEndTime;
    private float m_ReleaseEndTime;
    private float m_VoidEndTime;

	private void Awake ()
	{
	    m_opacityPropID = Shader.PropertyToID(SHADER_OP_PROP_NAME);
        m_renderer = GetComponent<Renderer>();
	    m_startOpacity = m_renderer.sharedMaterial.GetFloat(m_opacityPropID);

        m_propBlock = new MaterialPropertyBlock();
        m_propBlock.Clear();
        m_propBlock.SetFloat(m_opacityPropID, m_startOpacity);
        m_renderer.SetPropertyBlock(m_propBlock);

        if(m_renderer == null)
        {
            zalleZo.Error(this, "!!! render is Empty");
        }

        UpdateTiming();
	}

    private void UpdateTiming()
    {
        m_SustainEndTime = AttackTime      + SustainTime;
        m_ReleaseEndTime = m_SustainEndTime + ReleaseTime;
        m_VoidEndTime = m_ReleaseEndTime + VoidTime;
    }

	private void OnEnable ()
	{
	    // The random phase spans the whole cycle, so instances enabled together do not blink in
	    // step. It needs the end times set in Awake, which runs first.
	    m_currentTime = UnityEngine.Random.Range(0.0f, m_VoidEndTime);
	}

	private void Update ()
	{
	    m_currentTime += Time.smoothDeltaTime;
        float resultVal = 0.0f;
	    
        // Example: Attack 0.2, Sustain 0.5, Release 0.3 and Void 1 give stage ends at 0.7, 1.0 and
        // 2.0. At time 0.85 the release has run 0.15 of 0.3, so the level is 0.5.
        if(m_currentTime < AttackTime)
        {
            resultVal = m_currentTime / AttackTime;
        }
        else if(m_currentTime < m_SustainEndTime)
        {
            resultVal = 1.0f;
        }
        else if(m_currentTime < m_ReleaseEndTime)
        {
            float currentReleaseTime = m_currentTime - m_SustainEndTime;
            resultVal = 1.0f - (currentReleaseTime / ReleaseTime);
        }
        else if(m_currentTime < m_VoidEndTime)
        {
            resultVal = 0.0f;
        }
        else
        {
            // The wrap resets the time to zero without carrying the overshoot, and the level is
            // zero for that frame.
            resultVal = 0.0f;
            m_currentTime = 0.0f;
        }

	    m_propBlock.SetFloat(m_opacityPropID, resultVal * m_startOpacity);
        m_renderer.SetPropertyBlock(m_propBlock);
	}
}
