/*
 * Plays a staggered show or hide animation across the direct children of this object by firing an
 * Animator trigger on each active child in turn, with a real-time delay between children.
 * ShowOrHide cancels any running sequence, stores an optional completion callback and wraps
 * AnimationRoutine in a Job whose jobComplete event leads to animationRoutineCompleted. That
 * handler releases the job and invokes the stored callback once. Stop and OnDisable cancel the
 * sequence and drop the callback without calling it. Enabling the object runs the show sequence
 * again when AnimateOnStart is set.
 */
using System;
using System.Collections;
using UnityEngine;

public class ItemsAnimator : MonoBehaviour
{
	public bool AnimateOnStart = true;
	public float delay = 0.01f;
	public string enableStateName = "Show";
	public string disableStateName = "Hide";
	public float HideAnimationDuration = 0f;
	public bool mirrorHide = true;

	// Fields
	private Job enableJob;
	private Action _comletedCallback;

	// Properties
	public bool Running
	{
		get
		{
			return JobHelper.is_running(this.enableJob);
		}
	}

	// Methods
	private void OnDestroy()
	{
		JobHelper.kill_job(this.enableJob);
	}

	private void OnDisable()
	{
		this.Stop();
	}

	private void OnEnable()
	{
		if (this.AnimateOnStart)
		{
			this.ShowOrHide(true, null);
		}
	}

	private IEnumerator AnimationRoutine(bool show)
	{
		// SetTrigger takes this hash as a parameter hash, so the Animator trigger parameters must
		// carry the same names as enableStateName and disableStateName.
		int stateHash = Animator.StringToHash(show ? this.enableStateName : this.disableStateName);
        
		for (int i = 0; i < this.transform.childCount; i++)
		{
			int ind = i;
            
            // With mirrorHide, hiding walks the children from last to first: with 3 children, i =
            // 0, 1, 2 gives ind = 2, 1, 0.
            if (!show && mirrorHide)
                ind = this.transform.childCount - 1 - i;

			// Inactive children are skipped with no wait. Real time keeps the stagger running
			// while Time.timeScale is 0.
			if (this.SetChildTrigger(ind, stateHash))
			{
				float delayTarget = Time.realtimeSinceStartup + this.delay;
				while (Time.realtimeSinceStartup < delayTarget)
				{
					yield return null;
				}
			}
		}

		// Hiding waits HideAnimationDuration more, so completion comes after the last hide
		// animation rather than when it starts.
		if (!show)
		{
			float delayTarget = Time.realtimeSinceStartup + this.HideAnimationDuration;
			while (Time.realtimeSinceStartup < delayTarget)
			{
				yield return null;
			}
        }
	}

	private void releaseAnimationRoutineJob()
	{
        if (enableJob != null)
        {
            enableJob.jobComplete -= animationRoutineCompleted;
        }
		JobHelper.kill_job(this.enableJob);
        
		// The field is cleared before the call, so a callback that calls ShowOrHide again keeps
		// the new callback it installs.
		if (this._comletedCallback != null)
		{
			Action callback = this._comletedCallback;
			this._comletedCallback = null;
			callback();
		}
	}

	private void animationRoutineCompleted(bool obj)
	{
		this.releaseAnimationRoutineJob();
	}

	public void Stop()
	{
		// Clearing first means the release below kills the job without firing the callback.
		this._comletedCallback = null;
		this.releaseAnimationRoutineJob();
	}

	public void ShowOrHide(bool show, Action comletedCallback = null)
	{
		// An interrupted sequence still gets its pending callback here, before the new callback
		// replaces it.
		this.releaseAnimationRoutineJob();
		this._comletedCallback = comletedCallback;
		this.enableJob = new Job(this.AnimationRoutine(show));
		this.enableJob.jobComplete += this.animationRoutineCompleted;
	}

	private bool SetChildTrigger(int i, int stateHash)
	{
		Transform t = this.transform.GetChild(i);
		if (!t.gameObject.activeInHierarchy)
		{
			return false;
		}

		Animator anim = t.GetComponent<Animator>();
        
		if (anim != null)
		{
			anim.ResetTrigger(this.enableStateName);
			anim.ResetTrigger(this.disableStateName);
			anim.SetTrigger(stateHash);
		}

		return true;
	}
}
