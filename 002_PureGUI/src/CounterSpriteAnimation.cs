/*
 * Drives a group of AnimationCurves components as one animation with a single completion callback.
 * StartAnimation snapshots each child's RectTransform layout, opacity and scale, then starts every
 * active child. Each child's finish callback decides whether to stop, loop or complete. Looping
 * (AlwaysAnimate) restarts through a Job that waits one frame, and can be limited by
 * AlwaysAnimationSecondsLength counted from the first start. StopAnimation stops the children and
 * reports an unfinished run with false, and Restore writes the snapshot back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CounterSpriteAnimation : MonoBehaviour
{
	public AnimationCurves[] Animations;

	/// <summary>
	/// Keyed by index into Animations. It is filled once by SaveDataForRestore and never replaced,
	/// so it always holds the first snapshot.
	/// </summary>
	Dictionary<int, RestoreData> _restoreData;

	System.Action<CounterSpriteAnimation, bool> _completedCallback;

	public bool AlwaysAnimate;
	public float AlwaysAnimationSecondsLength;
	public bool StopAnimationsWhenFirstAnimationCompleted = false;
	public bool Running
	{
		// Also true while a restart waits for its frame, so the gap between loops still counts as
		// running.
		get { return AtLeastOneAnimationIsRunning || _restarting; }
	}

	bool AtLeastOneAnimationIsRunning
	{
		get { return Animations != null && System.Array.Find(Animations, el => el != null && el.Running) != null; }
	}

	public bool Restarting { get { return _restarting; } }

	/// <summary>
	/// Snapshot of one child: anchored position, size, opacity, scale and local Euler angles.
	/// </summary>
	public class RestoreData
	{
		public float X;
		public float Y;
		public float Width;
		public float Height;
		public Vector4 Opacity;
		public Vector3 Scale;
		public Vector3 EulerAngles;
	}

	// anim controllers
	Job _restartJob;

	public List<object> UserTokenData;
	public object UserTokenObject;

	GameObject _go = null;

	void SaveGoLink()
	{
		if (_go != null)
		{
			return;
		}

		_go = gameObject;
	}

	/// <summary>
	/// animationStartTime lets restarts keep the first run's start time. This way the
	/// AlwaysAnimationSecondsLength limit covers the whole loop, not one cycle.
	/// </summary>
	public void StartAnimation(System.Action<CounterSpriteAnimation, bool> cb = null,
	                           float? animationStartTime = null)
	{
		SaveGoLink();

		if (_go == null)
		{
			StopAnimation();
			return;
		}

		// The snapshot is taken before anything moves; later calls keep the first snapshot.
		SaveDataForRestore();

		// Drops any pending restart so a second loop is not queued alongside this start.
		ReleaseRestartJob();

		if (Animations == null || Animations.Length == 0)
		{
			// With nothing to play, the callback gets false at once and is not stored.
			if (cb != null)
			{
				cb(this, false);
			}

			return;
		}

		_completedCallback = cb;

		var startTime = animationStartTime != null ? animationStartTime.Value : Time.realtimeSinceStartup;

		for (int i = 0; i < Animations.Length; i++)
		{
			var animation = Animations[i];

			// Inactive children are skipped. If every child is skipped, no finish callback fires
			// and the stored callback is never invoked.
			if (animation == null || !animation.gameObject.activeSelf)
			{
				continue;
			}

			animation.StartAnimation(animation.gameObject, () =>
			{
				if (_go == null)
				{
					StopAnimation();
					return;
				}
				if (StopAnimationsWhenFirstAnimationCompleted)
				{
					StopAnimation();
					return;
				}
				// Example: with a 5-second limit and a start at 100, a child finishing at 105.2
				// stops everything instead of looping.
				if (AlwaysAnimate && AlwaysAnimationSecondsLength > 0 && Time.realtimeSinceStartup - startTime >= AlwaysAnimationSecondsLength)
				{
					StopAnimation();
					return;
				}
				// Loops or completes only once no child reports running.
				if (!AtLeastOneAnimationIsRunning)
				{
					if (AlwaysAnimate)
					{
						RestartAnimations(cb, startTime);
					}
					else
					{
						OnCompleted(true);
					}
				}
			});
		}
	}

	void RestartAnimations(System.Action<CounterSpriteAnimation, bool> cb, float? animationStartTime = null)
	{
		_restarting = true;

		ReleaseRestartJob();
		// The job runs Restart, which waits one frame and then calls StartAnimation again with the
		// same callback and start time.
		_restartJob = new Job(Restart(cb, animationStartTime), true);
		SubscribeToRestartJob();
	}

	/// <summary>
	/// Guards against adding RestartJobCompleted to the same job twice.
	/// </summary>
	bool _subscribedToRestartJob;

	void SubscribeToRestartJob()
	{
		if (_subscribedToRestartJob)
		{
			return;
		}

		_restartJob.jobComplete += RestartJobCompleted;
		_subscribedToRestartJob = true;
	}

	void RestartJobCompleted(bool obj)
	{
		ReleaseRestartJob();
	}

	public void StopAnimation()
	{
		// Read before releasing the restart job, because that clears _restarting and would make a
		// pending loop look stopped.
		var wasRunning = Running;

		ReleaseRestartJob();

		if (Animations == null || Animations.Length == 0)
		{
			CallOnCompletedRestoreIfAlwaysAnimate(wasRunning);
			return;
		}

		for (int i = 0; i < Animations.Length; i++)
		{
			var animation = Animations[i];

			if (animation == null)
			{
				continue;
			}

			animation.StopAnimation();
		}

		CallOnCompletedRestoreIfAlwaysAnimate(wasRunning);
	}

	/// <summary>
	/// A stop during a run reports false to the callback; looping animations are also put back to
	/// their snapshot.
	/// </summary>
	void CallOnCompletedRestoreIfAlwaysAnimate(bool isRunning)
	{
		if (isRunning)
		{
			OnCompleted(false);
		}
		RestoreIfAlwaysAnimate();
	}

	void RestoreIfAlwaysAnimate()
	{
		if (AlwaysAnimate)
		{
			Restore();
		}
	}

	public void Restore()
	{
		// Takes a snapshot first if none exists, in which case the restore just writes back the
		// current values.
		SaveDataForRestore();

		if (Animations == null || Animations.Length == 0)
		{
			return;
		}

		if (_restoreData == null || _restoreData.Count == 0)
		{
			return;
		}

		foreach (var kv in _restoreData)
		{
			// Skips indices past the end in case Animations was shortened after the snapshot.
			if (kv.Key > Animations.Length - 1)
			{
				continue;
			}

			var animation = Animations[kv.Key];

			if (animation == null || animation.gameObject == null)
			{
				continue;
			}

			var restoreData = kv.Value;

			var rt = animation.GetComponent<RectTransform>();

			if (rt != null)
			{
				rt.anchoredPosition = new Vector2(restoreData.X, restoreData.Y);
				rt.localRotation = Quaternion.Euler(restoreData.EulerAngles);
				rt.sizeDelta = new Vector2(restoreData.Width, restoreData.Height);

				animation.SetOpacity(rt.gameObject, restoreData.Opacity);
				animation.SetScaleValue(rt, restoreData.Scale);
			}
		}
	}

	void ReleaseRestartJob()
	{
		if (_restartJob == null)
		{
			return;
		}

		// Unsubscribes and clears the flags before killing the job, so any completion raised by
		// the kill does not reach RestartJobCompleted.
		_restartJob.jobComplete -= RestartJobCompleted;
		_subscribedToRestartJob = false;
		_restarting = false;

		JobHelper.kill_job(_restartJob);
		_restartJob = null;
	}

	bool _restarting = false;

	IEnumerator Restart(System.Action<CounterSpriteAnimation, bool> cb = null, float? animationStartTime = null)
	{
		// Waiting one frame moves the restart out of the child finish callback that triggered it.
		yield return null;

		StartAnimation(cb, animationStartTime);
	}

	void OnCompleted(bool normalFinishAnimations)
	{
		if (_completedCallback != null)
		{
			_completedCallback(this, normalFinishAnimations);
			// Cleared after the call so a later stop cannot report the same run again.
			_completedCallback = null;
		}
	}

	public void SaveDataForRestore()
	{
		if (Animations == null)
		{
			return;
		}

		if (_restoreData != null)
		{
			return;
		}

		// Entries are added only for non-null children that have a RectTransform, so the indices
		// can have gaps.
		_restoreData = new Dictionary<int, RestoreData>();
		{
			for (int i = 0; i < Animations.Length; i++)
			{
				var animation = Animations[i];

				if (animation == null)
				{
					continue;
				}

				var rt = animation.GetComponent<RectTransform>();

				if (rt == null)
				{
					continue;
				}

				var restoreData = new RestoreData
				{
					X = rt.anchoredPosition.x,
					Y = rt.anchoredPosition.y,
					Width = rt.sizeDelta.x,
					Height = rt.sizeDelta.y,
					Opacity = animation.GetOpacity(rt.gameObject),
					EulerAngles =
						new Vector3(rt.transform.localEulerAngles.x, rt.transform.localEulerAngles.y, rt.transform.localEulerAngles.z),
					Scale = animation.GetScale(rt.gameObject)
				};

				_restoreData.Add(i, restoreData);
			}
		}
	}
}
