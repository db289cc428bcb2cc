/*
 * Plays a sprite-strip animation by stepping the material's horizontal texture offset through
 * ImageCount frames over LoopSpeedInSecond. It also makes the object blink by swapping its local
 * scale between the starting scale and that scale times BlinkSizeScale every BlinkSpeedInSecond.
 * OnEnable picks the time source, Awake precomputes the step sizes, and Update advances both
 * timers.
 */
using UnityEngine;

public class AnimateTextureOffset : MonoBehaviour {

	public int ImageCount = 0;
	public float LoopSpeedInSecond;
    public float BlinkSpeedInSecond;
    public float BlinkSizeScale;

    Vector3 m_startScale;
    Vector3 m_blinkScale;

	float m_stepOffset = 1f;
	float m_oneStepTime = 1;
	
	Material m_material;

	float m_currentSequenceTime = 0f;
    float m_currentBlinkTime = 0f;

    bool m_scaleState = false;

    bool m_usefxTimer = false;

	void Awake()
	{
		m_material = GetComponent<Renderer>().material;
		
		// ImageCount must be above zero. Example: 4 images over a 2-second loop give a 0.25 offset
		// step every 0.5 s, so at 1.3 s floor(1.3 / 0.5) = 2 gives offset 0.5.
		m_stepOffset = 1f/ImageCount;
		m_oneStepTime = LoopSpeedInSecond / ImageCount;

        m_startScale = transform.localScale;
        m_blinkScale = m_startScale * BlinkSizeScale;
        
	}

    private void OnEnable()
    {        
        m_usefxTimer = false;
        if (MonoSingleton<App>.isInstantinated)
        {
            if (MonoSingleton<App>.get.AppState == AppState.Builder || MonoSingleton<App>.get.AppState == AppState.Visit)
            {
                m_usefxTimer = true;
            }
        }
    }

    void Update()
	{
        float dt = !m_usefxTimer ? Time.deltaTime : fxTimer.DeltaTime;

		m_currentSequenceTime+=dt;
		if(m_currentSequenceTime>LoopSpeedInSecond)
			m_currentSequenceTime-=LoopSpeedInSecond;

		float stepId = m_stepOffset * Mathf.Floor(m_currentSequenceTime / m_oneStepTime);
		m_material.mainTextureOffset = new Vector2(stepId, 0);

        m_currentBlinkTime += dt;
        if (m_currentBlinkTime > BlinkSpeedInSecond)            
        {
            m_currentBlinkTime -= BlinkSpeedInSecond;

            // The first toggle sets the starting scale, so the enlarged scale first appears one
            // blink period later.
            m_scaleState = !m_scaleState;
            transform.localScale = !m_scaleState ? m_blinkScale : m_startScale;
        }
    }
}
