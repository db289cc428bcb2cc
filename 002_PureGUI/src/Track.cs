/*
 * Moves the game camera from its current state toward one timed Waypoint. Move is a coroutine that
 * snapshots the starting values, then each frame advances a progress counter by elapsed server
 * time, eases the fraction and interpolates position, rotation, height percent and view angle.
 * This continues until time since CameraPlayer.startTime passes the waypoint's key, and then
 * Finished is set. SetCameraToTheTargetPosition jumps straight to a waypoint with no easing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Track
{
	readonly long _interval;
	readonly Waypoint _target;
	float _frac;
	bool _finished;
	long _targetTime;
	long _time;

	public Track(KeyValuePair<long, Waypoint> point, long interval)
	{
		_target = point.Value;
		_interval = interval;
		_targetTime = point.Key;
	}

	public bool Finished { get { return _finished; } }

	long TimeFromStart()
	{
		return SyncQueue.get.serverTime - CameraPlayer.startTime;
	}

	public IEnumerator Move()
	{
		if (!SyncQueue.isInstantinated || !_target.IsValid()) yield break;

		long progressTime = 0;

		Vector3 startPosition = GameCamera.get.transform.position;
		Quaternion startRotation = GameCamera.get.transform.rotation;
		float startPercent = GameCamera.get.heightControl.Percent;
		float startAngle = GameCamera.get.viewControl.LookAngle;

		// Above HIGH performance status the steeper cubic curve is used, otherwise sine.
		EasingType easing = PerformanceMonitor.get.CurrentStatus > PerfSetting.HIGH 
			? EasingType.inOutCubic : EasingType.inOutSine;
		
		_time = SyncQueue.get.serverTime;
		while (SyncQueue.isInstantinated && TimeFromStart() <= _targetTime)
		{
			// The fraction is computed before progress grows, so the first frame uses 0; with
			// interval 1000 and progress 250 it is 0.25, and an interval of 0 gives 1 at once.
			_frac = (_interval != 0) ? (float)progressTime / _interval : 1;
			progressTime += DeltaTime();
			_frac = Easing.EaseInOut(_frac, easing);
			GameCamera.get.dragControl.Position = Vector3.Lerp(startPosition, _target.Position, _frac);
			GameCamera.get.rotationControl.Rotation = Quaternion.Lerp(startRotation, _target.Rotation, _frac);
			GameCamera.get.heightControl.Percent = Mathf.Lerp(startPercent, _target.Percent, _frac);
			GameCamera.get.viewControl.Angle = Mathf.Lerp(startAngle, _target.Angle, _frac);

			yield return null;
		}

		_finished = true;
	}

	public static void SetCameraToTheTargetPosition(Waypoint target)
	{
		if (target == null || !target.IsValid()) return;

		if (GameCamera.isInstantinated)
		{
			GameCamera.get.dragControl.Position = target.Position;
			GameCamera.get.rotationControl.Rotation = target.Rotation;
			GameCamera.get.heightControl.Percent = target.Percent;
			GameCamera.get.viewControl.Angle = target.Angle;
		}
	}
	
	/// <summary>
	/// Returns server time elapsed since the previous call and moves the reference forward, so
	/// deltas summed across frames equal the total elapsed time.
	/// </summary>
	long DeltaTime()
	{
		long delta = SyncQueue.get.serverTime - _time;
		_time = SyncQueue.get.serverTime;
		return delta;
	}
}
