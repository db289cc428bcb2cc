/*
 * Drives attack and destroy effects through Animators. Parameter hashes are computed once into
 * statics on first enable. OnAnimationChangeImpl finds the clip's index in the target's attack
 * list and fires a trigger along with that index. OnDestroyImpl shows the destroy effect and plays
 * its state while the object is enabled.
 */
using UnityEngine;

public class MorosViewController : EffectsControllerBase {
	public const int SPHERE_DELAY = 1000;

	private const string PLAY_ANIMATION_TRG_NAME = "PlayAnimation";
	private const string START_ANIMATION_INDEX_NAME = "StartAnimationIndex";
	private const string DESTROY_ANIMATION_DESTROY_STATE_NAME = "moros_destroy_changeMat_destroy";

	public Animator AttackFXAnimator;

	public Animator DestroyAnimator;
	public GameObject DestroyFX;

	private static bool s_animationParamIsInit = false;
	private static int s_playAnimationTrgID;
	private static int s_startAnimationSwitchID;
	private static int s_destroyAnimationDestroyStateID;

	private bool m_needStartNewAnimation = false;
	private bool m_animationIsValid = false;
	/// <summary>
	/// Index into AttackAnimationsList; IndexOf gives -1 when the name is absent, and that value is
	/// still sent to the Animator.
	/// </summary>
	private int m_animationIndex = -1;

	void OnEnable()
	{
		if(!m_animationIsValid)
		{
			m_animationIsValid = true;
			if(!s_animationParamIsInit)
			{
				s_animationParamIsInit = true;
				s_playAnimationTrgID = Animator.StringToHash(PLAY_ANIMATION_TRG_NAME);
				s_startAnimationSwitchID = Animator.StringToHash(START_ANIMATION_INDEX_NAME);
				s_destroyAnimationDestroyStateID = Animator.StringToHash(DESTROY_ANIMATION_DESTROY_STATE_NAME);
			}

			PlayAttackFXAnimation();
		}
    }

    void OnDisable()
    {
    	// Clearing the flag makes the next OnEnable run its setup again.
    	m_animationIsValid = false;
    	DestroyFX.SetActive(false);
    }

	public override void OnAnimationChangeImpl(MapObject in_target, string animationName)
	{
		m_needStartNewAnimation = true;
		if(in_target.AttackAnimationsList != null)
		{
		m_animationIndex = System.Array.IndexOf(in_target.AttackAnimationsList, animationName);
        } 
		PlayAttackFXAnimation();
	}

	private void PlayAttackFXAnimation()
	{
		if(!m_animationIsValid)
			return;
		if(m_needStartNewAnimation)
		{
		m_needStartNewAnimation = false;
			// Resetting first drops any trigger still pending, so only one play is queued.
			AttackFXAnimator.ResetTrigger(s_playAnimationTrgID);
			AttackFXAnimator.SetTrigger(s_playAnimationTrgID);
			AttackFXAnimator.SetInteger(s_startAnimationSwitchID, m_animationIndex);
		}
	}

	public override void OnDestroyImpl()
	{
		DestroyFX.SetActive(true);
		if(m_animationIsValid)
		{
		DestroyAnimator.Play(s_destroyAnimationDestroyStateID, 0);
	}
	}
}
