/*
 * Drives a ground progress bar and its release animation from elapsed time.
 * SetupPerkProgressTimeProp supplies the phase lengths, and OnEnable resets the counters and
 * empties the bar. Update first waits out the activation time, then fills the bar by elapsed time
 * over work time. On a separate clock it plays the Release state once when total time passes the
 * computed start.
 */
using UnityEngine;

public class GroundProgressViewControllerBase : EffectsControllerBase {

	public Animator MainAnimator;
	public Renderer ProgressRenderer;
	public float ReleaseAnimationTimelenght;

	private float m_activationTime = 1f;
	private float m_perkWorkTime = 1f;
	private float m_startAnimationReleaseTime = 1f;

	private bool m_waitForActivation;
	private float m_currentProgressTime;

	private MaterialPropertyBlock m_progressMatPropBlock;


	private bool m_waitForStartAnimationRelease;
	private float m_currentAnimationTime;

	public void SetupPerkProgressTimeProp(float in_activationTime, float in_perkWorkTime, float in_timeToLiveAfterDestroy)
	{
		m_activationTime = in_activationTime;
		m_perkWorkTime = in_perkWorkTime;
		// Release starts early enough to finish as the lifetime ends; e.g. 1 + 5 + 2 - 0.5 gives a
		// start at 7.5 seconds.
		m_startAnimationReleaseTime = in_activationTime + in_perkWorkTime + in_timeToLiveAfterDestroy - ReleaseAnimationTimelenght;
	}

	void OnEnable()
	{
		m_progressMatPropBlock = new MaterialPropertyBlock();
        SetProgressValue(0f);
		
        m_waitForActivation = true;
        m_currentProgressTime = 0f;

		m_waitForStartAnimationRelease = true;
		m_currentAnimationTime = 0f;
	}

	void Update()
	{
        m_currentProgressTime += Time.deltaTime;
		if(m_waitForActivation)
		{
			if(m_currentProgressTime > m_activationTime)
			{
                // Carries the overshoot into the work phase, so the bar starts from the leftover
                // time rather than zero.
                m_currentProgressTime %= m_activationTime;
				m_waitForActivation = false;
			}
		}
		else
		{
			SetProgressValue(m_currentProgressTime/m_perkWorkTime);
		}

		m_currentAnimationTime += Time.deltaTime;
		if(m_waitForStartAnimationRelease && m_currentAnimationTime > m_startAnimationReleaseTime)
		{
			m_waitForStartAnimationRelease = false;
			MainAnimator.Play("Release");
		}
	}

	private void SetProgressValue(float in_progressValue)
	{
		// Maps progress 0..1 to a mask UV offset from 0.55 down to -0.55, so 0.5 gives 0;
		// Mathf.Lerp clamps, so overshoot holds at -0.55.
		float progress = Mathf.Lerp(0.55f, -0.55f, in_progressValue);

        m_progressMatPropBlock.SetVector(ShaderPropertyIDHolder.MaskTextureUV, new Vector4(1f, 1f, progress, 0f));
        ProgressRenderer.SetPropertyBlock(m_progressMatPropBlock);
	}
}
