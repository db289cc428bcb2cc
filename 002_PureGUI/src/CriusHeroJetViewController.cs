/*
 * Drives the jet engine Animator through its start, idle and stop states, keeping a small state
 * value so that a stop crossfade is issued only after a start or idle play and is not repeated
 * while already stopping.
 */
using UnityEngine;

public class CriusHeroJetViewController : MonoBehaviour
{
    public Animator  JetAnimator;

    private const string START_JET_STATE_NAME = "Crius_JetEngineStart";
    private const string STOP_JET_STATE_NAME = "Crius_JetEngineStop";
    private const string IDLE_JET_STATE_NAME = "Crius_JetEngineIdle";

    private enum CURRENT_ANIMATION_STATE
    {
        NO_ANIMATION,
        OTHER_ANIMATION,
        STOP_ANIMATION_NOW
    }

    /// <summary>
    /// Start and idle set this to OTHER_ANIMATION; only that value lets StopJetAnimation proceed,
    /// and OnJetAnimationStop returns it to NO_ANIMATION.
    /// </summary>
    private CURRENT_ANIMATION_STATE m_animationState;

    public void OnJetAnimationStop()
    {
        // Disabling the Animator stops it from evaluating, so the pose stays where the stop clip
        // left it.
        JetAnimator.enabled = false;
        m_animationState = CURRENT_ANIMATION_STATE.NO_ANIMATION;
    }

    public void StartJetAnimation()
    {
        JetAnimator.enabled = true;
        JetAnimator.CrossFade(START_JET_STATE_NAME, 0.1f, 0);
        m_animationState = CURRENT_ANIMATION_STATE.OTHER_ANIMATION;
    }

    public void StopJetAnimation()
    {
        // A second stop call, or a stop with nothing playing, is ignored here.
        if (m_animationState != CURRENT_ANIMATION_STATE.OTHER_ANIMATION)
        {
            return;
        }

        JetAnimator.enabled = true;
        JetAnimator.CrossFade(STOP_JET_STATE_NAME, 0.1f, 0);
        m_animationState = CURRENT_ANIMATION_STATE.STOP_ANIMATION_NOW;
    }

    public void PlayIdleJetAnimation()
    {
        JetAnimator.enabled = true;
        JetAnimator.Play(IDLE_JET_STATE_NAME, 0, 0.0f);
        m_animationState = CURRENT_ANIMATION_STATE.OTHER_ANIMATION;
    }
}
