/*
 * Plays enable and disable animator triggers, clearing both before setting one so a queued
 * opposite trigger cannot fire afterwards; calls on an inactive object do nothing.
 */
using UnityEngine;

public class EnableDisableAnimations : MonoBehaviour
{
	public Animator animator;

	public void Show()
	{
		if (!gameObject.activeInHierarchy) return;

		if (animator != null)
		{
			ResetTriggers();
			animator.SetTrigger("_enable");
		}
	}

	public void Hide()
	{
		if (!gameObject.activeInHierarchy) return;

		if (animator != null)
		{
			ResetTriggers();
			animator.SetTrigger("_disable");
		}
	}
	
	public void ResetTriggers()
	{
		animator.ResetTrigger("_enable");
		animator.ResetTrigger("_disable");
	}
}
