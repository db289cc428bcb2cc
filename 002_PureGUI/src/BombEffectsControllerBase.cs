/*
 * Queues one animator trigger request per controller, attack on activation or unhide via the
 * null-tolerant StartUnhide extension, and fires it in Update once the animator is initialized.
 * Trigger hashes are computed once and shared by all instances; disabling hides the activation
 * objects and drops any pending request.
 */
using UnityEngine;


public static class BombEffectsControllerBaseHelper
{
	public static void StartUnhide(this BombEffectsControllerBase in_controller)
	{
		if (in_controller != null)
		{
			in_controller.StartUnhideImp();
		}
	}
}


public class BombEffectsControllerBase : EffectsControllerBase
{
	public enum PLAY_ANIMATOR_ENUM
	{
		NONE = 0,
		PLAY_ATTACK = 1,
		PLAY_UNHIDE = 2,
	}
	
	private static bool s_needInitParams = true;
	private static int s_DoAttackID = -1;
	private static int s_DoUnhideID = -1;
	
	public GameObject[]		ActivationObjArray;
	public Animator 		BombAnimator;		
	private PLAY_ANIMATOR_ENUM m_needPlayAnimationState = PLAY_ANIMATOR_ENUM.NONE;

	private void Update()
	{
		// The state only becomes non-NONE when BombAnimator existed, and a request waits across
		// frames until the animator is initialized.
		if (m_needPlayAnimationState != PLAY_ANIMATOR_ENUM.NONE && BombAnimator.isInitialized == true)
		{
			if (s_needInitParams == true)
			{
				s_needInitParams = false;
				s_DoAttackID = Animator.StringToHash("DoAttack");
				s_DoUnhideID = Animator.StringToHash("DoUnhide");
			}
			
			switch (m_needPlayAnimationState)
			{
				// Resetting the opposite trigger leaves only the requested one set.
				case PLAY_ANIMATOR_ENUM.PLAY_ATTACK:
					BombAnimator.ResetTrigger(s_DoUnhideID);
					BombAnimator.SetTrigger(s_DoAttackID);
					break;
				case PLAY_ANIMATOR_ENUM.PLAY_UNHIDE:
					BombAnimator.ResetTrigger(s_DoAttackID);
					BombAnimator.SetTrigger(s_DoUnhideID);
					break;
			}
			m_needPlayAnimationState = PLAY_ANIMATOR_ENUM.NONE;
		}
		
		UpdateImpl();
	}
	
	protected virtual void UpdateImpl() {}

	private void OnDisable()
	{
		for (int i = 0; i < ActivationObjArray.Length; ++i)
		{
			ActivationObjArray[i].SetActive(false);
		}
		m_needPlayAnimationState = PLAY_ANIMATOR_ENUM.NONE;
		OnDisableImpl();
	}
	
	protected virtual void OnDisableImpl() {}
	
	public override void OnEnterActivationStateImpl()
	{
		for (int i = 0; i < ActivationObjArray.Length; ++i)
		{
			ActivationObjArray[i].SetActive(true);
		}
		if (BombAnimator != null)
		{
			// One slot: a later request overwrites an unfired one, e.g. attack then unhide in one
			// frame fires only unhide.
			m_needPlayAnimationState = PLAY_ANIMATOR_ENUM.PLAY_ATTACK;
		}
	}
	
	public virtual void StartUnhideImp()
	{
		if (BombAnimator != null)
		{
			m_needPlayAnimationState = PLAY_ANIMATOR_ENUM.PLAY_UNHIDE;
		}
	}
}
