/*
 * Plays the shield animations of a hero ability through one Animator and tracks whether an
 * animation is running, so a stop request is acted on only once. Each play call re-enables the
 * Animator because OnAnimationStop disables it. Starting and stopping the shield can also trigger
 * 3D sounds.
 */
using UnityEngine;

public class CriusHeroAbilityViewController : MonoBehaviour
{
    public Animator AbilityAnimator;

    private const string START_SHIELD_STATE_NAME = "crius_ability_fadein";
    private const string STOP_SHIELD_STATE_NAME = "crius_ability_fadeout";
    private const string IDLE_SHIELD_STATE_NAME = "crius_ability_idle";
    private const string ONDEATH_SHIELD_STATE_NAME = "crius_ability_onDeath";

    private CURRENT_ANIMATION_STATE m_animationState;

    private const string CRIUS_START_ABILITY_SOUND = "crius_start_ability";
    private const string CRIUS_END_ABILITY_SOUND = "crius_end_ability";

    /// <summary>
    /// NO_ANIMATION holds after OnAnimationStop, OTHER_ANIMATION while a start, idle or death clip
    /// plays, and STOP_ANIMATION_NOW once the fade-out has begun.
    /// </summary>
    private enum CURRENT_ANIMATION_STATE
    {
        NO_ANIMATION,
        OTHER_ANIMATION,
        STOP_ANIMATION_NOW,
    }

    public void OnEnable()
    {
        PlayIdleAnimation();
    }

    /// <summary>
    /// Turns the Animator off and clears the state. StopAbilityShieldAnimation then does nothing
    /// until another animation is started.
    /// </summary>
    public void OnAnimationStop()
    {
        AbilityAnimator.enabled = false;
        m_animationState = CURRENT_ANIMATION_STATE.NO_ANIMATION;
    }

    public void StartAbilityShieldAnimation(bool in_playSound)
    {
        AbilityAnimator.enabled = true;
        AbilityAnimator.CrossFade(START_SHIELD_STATE_NAME, 0.1f, 0);
        m_animationState = CURRENT_ANIMATION_STATE.OTHER_ANIMATION;
        if (in_playSound)
        {
            PlayStartAbilitySound();
        }
    }

    public void StopAbilityShieldAnimation(bool in_playSound)
    {
        // Ignores the request when nothing is playing or a fade-out is already running, so the
        // fade-out and end sound are not restarted.
        if (m_animationState != CURRENT_ANIMATION_STATE.OTHER_ANIMATION)
        {
            return;
        }
        AbilityAnimator.enabled = true;
        // Near-instant 0.01 s blend on layer 0, versus 0.1 s for the fade-in.
        AbilityAnimator.CrossFade(STOP_SHIELD_STATE_NAME, 0.01f, 0);
        m_animationState = CURRENT_ANIMATION_STATE.STOP_ANIMATION_NOW;
        if (in_playSound)
        {
            PlayEndAbilitySound();
        }
    }

    public void PlayIdleAnimation()
    {
        AbilityAnimator.enabled = true;
        // Restarts the clip from its beginning even if it is already playing.
        AbilityAnimator.Play(IDLE_SHIELD_STATE_NAME, 0, 0.0f);
        m_animationState = CURRENT_ANIMATION_STATE.OTHER_ANIMATION;
    }

    public void PlayOnDeathAnimation()
    {
        AbilityAnimator.enabled = true;
        AbilityAnimator.Play(ONDEATH_SHIELD_STATE_NAME, 0, 0.0f);
        m_animationState = CURRENT_ANIMATION_STATE.OTHER_ANIMATION;
    }

    private void PlayStartAbilitySound()
    {
        MasterAudioHelper.Play3DSound(CRIUS_START_ABILITY_SOUND, transform);
    }

    private void PlayEndAbilitySound()
    {
        MasterAudioHelper.Play3DSound(CRIUS_END_ABILITY_SOUND, transform);
    }
}
