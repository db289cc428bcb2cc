/*
 * Drives two Animators for a drop pod. The root animator plays idle, landing or self-destruct
 * through triggers. The skeleton animator gets a restart trigger plus an integer that picks its
 * start clip. SetAnimation stores the requested state and marks it as new, and PlayAnimation only
 * acts while the component is enabled, so a request made while disabled is played by the next
 * OnEnable. The parameter hashes are static and computed once, on the first enable of any
 * instance. Re-enabling without a new request only reapplies the skeleton idle variant.
 */
using UnityEngine;

public class GlobalMapDropPodAnimationSwitch : MonoBehaviour 
{
    public enum AnimationState_ENUM
    {
        IDLE,
        LANDING,
        DESTROYING,
    }

    public enum SkeletAnimationState_ENUM
    {
        IDLE,
        IDLE_DOOR_OPEND,
        LANDING,
    }

    public Animator RootAnimator;
    public Animator SkeletAnimator;
    
    const string IDLE_TGR_NAME = "PlayIdle";
    const string LANDING_TGR_NAME = "PlayLanding";
    const string DESTROING_TGR_NAME = "PlaySelfDestroy";
    const string DESTROING_SWITCH_BOOL_NAME = "SelfDestroyAfterLanding";

    const string PLAY_ANIMATION_TRG_NAME = "PlayAnimation";
    const string START_ANIMATION_INDEX_NAME = "StartAnimationIndex";

    /// <summary>
    /// These are shared by every instance. They are filled once by the first OnEnable, and
    /// PlayAnimation cannot run before that because it bails out until OnEnable has set
    /// m_animationIsValid.
    /// </summary>
    static bool s_animationParamIsInit;
    static int s_idleTrgID;
    static int s_landingTrgID;
    static int s_destroingTrgID;
    static int s_destroingSwitchBoolID;

    static int s_playAnimationTrgID;
    static int s_startAnimationSwitchID;

    bool m_animationIsValid;

    /// <summary>
    /// SetAnimation sets this and PlayAnimation clears it once the triggers fire, so a request made
    /// while disabled is kept until OnEnable.
    /// </summary>
    bool m_needStartNewAnimation;
    AnimationState_ENUM m_currentState = AnimationState_ENUM.LANDING;
    bool m_switchToDestroyAfterLanding;
    bool m_isDoorOpendOnIdle;

    void OnEnable() {
        // Besides gating PlayAnimation, this guards against handling the same enable twice.
        // OnDisable clears it so the next enable runs PlayAnimation again.
        if (!m_animationIsValid) {
            m_animationIsValid = true;
            
            if (!s_animationParamIsInit) {
                s_animationParamIsInit = true;

                s_idleTrgID = Animator.StringToHash(IDLE_TGR_NAME);
                s_landingTrgID = Animator.StringToHash(LANDING_TGR_NAME);
                s_destroingTrgID = Animator.StringToHash(DESTROING_TGR_NAME);
                s_destroingSwitchBoolID = Animator.StringToHash(DESTROING_SWITCH_BOOL_NAME);

                s_playAnimationTrgID = Animator.StringToHash(PLAY_ANIMATION_TRG_NAME);
                s_startAnimationSwitchID = Animator.StringToHash(START_ANIMATION_INDEX_NAME);
            }
            
            PlayAnimation();
        }
    }

    void OnDisable() {
        m_animationIsValid = false;
    }

    /// <summary>
    /// Records the requested state and plays it at once if enabled; otherwise the pending flag
    /// keeps it for the next OnEnable. in_switchToDestroyAfterLanding is only read for LANDING, and
    /// in_isDoorOpendOnIdle only for IDLE.
    /// </summary>
    public void SetAnimation(AnimationState_ENUM in_state, bool in_switchToDestroyAfterLanding, bool in_isDoorOpendOnIdle) {
        m_needStartNewAnimation = true;
        m_currentState = in_state;
        m_switchToDestroyAfterLanding = in_switchToDestroyAfterLanding;
        m_isDoorOpendOnIdle = in_isDoorOpendOnIdle;
        PlayAnimation();
    }

    void PlayAnimation() {
        if (!m_animationIsValid) {
            return;
        }
        SkeletAnimationState_ENUM skeletAnimationType = SkeletAnimationState_ENUM.IDLE;
        if (m_needStartNewAnimation) {
            m_needStartNewAnimation = false;
            // All three root triggers are reset first, so a trigger left unconsumed by an earlier
            // request cannot fire together with the new one.
            RootAnimator.ResetTrigger(s_landingTrgID);
            RootAnimator.ResetTrigger(s_destroingTrgID);
            RootAnimator.ResetTrigger(s_idleTrgID);

            // Resetting and then setting the trigger restarts the skeleton animation even if an
            // earlier trigger is still pending.
            SkeletAnimator.ResetTrigger(s_playAnimationTrgID);
            SkeletAnimator.SetTrigger(s_playAnimationTrgID);

            switch (m_currentState) {
                case AnimationState_ENUM.LANDING:
                    RootAnimator.SetTrigger(s_landingTrgID);
                    // This bool lets the root animator chain into self-destruct after landing.
                    RootAnimator.SetBool(s_destroingSwitchBoolID, m_switchToDestroyAfterLanding);
                    skeletAnimationType = SkeletAnimationState_ENUM.LANDING;
                    break;
                // DESTROYING leaves skeletAnimationType at its IDLE default, so the skeleton start
                // index becomes 0.
                case AnimationState_ENUM.DESTROYING:
                    RootAnimator.SetTrigger(s_destroingTrgID);
                    break;
                default:
                    RootAnimator.SetTrigger(s_idleTrgID);
                    skeletAnimationType = m_isDoorOpendOnIdle ? SkeletAnimationState_ENUM.IDLE_DOOR_OPEND : SkeletAnimationState_ENUM.IDLE;
                    break;
            }
        } else {
            // With no new request, as when re-enabling, the root triggers are left alone and only
            // the skeleton idle variant is reapplied.
            skeletAnimationType = m_isDoorOpendOnIdle ? SkeletAnimationState_ENUM.IDLE_DOOR_OPEND : SkeletAnimationState_ENUM.IDLE;
        }
        // The enum value is the integer the skeleton animator reads: IDLE 0, IDLE_DOOR_OPEND 1,
        // LANDING 2.
        SkeletAnimator.SetInteger(s_startAnimationSwitchID, (int)skeletAnimationType);
    }
}
