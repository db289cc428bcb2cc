/*
 * Records the camera's path as waypoints keyed by server time relative to the start time. Start
 * clears the store and runs TrackCameraWaypoints as a Job, and Stop pushes one final waypoint
 * before killing it. The coroutine pushes once at once, then only after the pose has stayed
 * unchanged for more than 500 time units, since any change restarts that wait. That is why
 * PushWaypoint dates each entry 500 back, to when the pose was reached. PushWaypoint also merges
 * runs of near-identical waypoints.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaypointTracker
{
	private const float PositionTolerance = 2f;
	private const float heightTolerance = 0.1f;
	private const float angleTolerance = 10f;
	private const float rotationTolerance = 15f;

	private Dictionary<long, Waypoint> _waypoints;
	private long _startTime;
	private bool _stationary;
	private Job _job;
	private KeyValuePair<long, Waypoint> _lastSavedWaypoint;

	public void Start(long startTime = 0)
	{
		_startTime = startTime;
		if (_waypoints == null) _waypoints = new Dictionary<long, Waypoint>();
		else _waypoints.Clear();
		_job = new Job(TrackCameraWaypoints());
	}

	public void Stop()
	{
		if (_job != null && _job.running)
		{
			Waypoint waypoint = CameraPlayer.GetCurrentWaypoint();
			if (waypoint != null) PushWaypoint(waypoint);
			_job.kill();
		}
	}
	
	IEnumerator TrackCameraWaypoints()
	{
		if (!SyncQueue.isInstantinated) yield break;

		_stationary = false;
		_waypoints = new Dictionary<long, Waypoint>();

		long previousTime = SyncQueue.get.serverTime;

		Waypoint waypoint = CameraPlayer.GetCurrentWaypoint();
		if (waypoint == null) yield break;

		Waypoint previousWaypoint = waypoint;
		PushWaypoint(waypoint);
		yield return null;
		while (waypoint != null)
		{
			waypoint = CameraPlayer.GetCurrentWaypoint();
			if (waypoint == null) yield break;
			if (SyncQueue.isInstantinated && SyncQueue.get.serverTime > previousTime + 500)
			{
				PushWaypoint(waypoint);
				previousTime = SyncQueue.get.serverTime;
				previousWaypoint = waypoint;
				yield return null;
			}
			if (!waypoint.Equals(previousWaypoint) && SyncQueue.isInstantinated)
			{
				previousTime = SyncQueue.get.serverTime;
				previousWaypoint = waypoint;
			}
			yield return null;
		}
	}

	private bool IsSmallDifference(Waypoint waypoint)
	{
		// All four measures must be under tolerance: a 1.5 unit move, 10 degree turn, 0.05 height
		// and 5 degree view change counts as small.
		float posDiff = Vector3.Magnitude(_lastSavedWaypoint.Value.Position - waypoint.Position);
		bool posEq = (posDiff < PositionTolerance);
		float rotDiff = Quaternion.Angle(_lastSavedWaypoint.Value.Rotation, waypoint.Rotation);
		bool rotEq = (rotDiff < rotationTolerance);
		float heightDiff = Mathf.Abs(_lastSavedWaypoint.Value.Percent - waypoint.Percent);
		bool heightEq = heightDiff < heightTolerance;
		float angleDiff = Mathf.Abs(_lastSavedWaypoint.Value.Angle - waypoint.Angle);
		bool angleEq = angleDiff < angleTolerance;

		return posEq && rotEq && heightEq && angleEq;
	}

	private void PushWaypoint(Waypoint waypoint)
	{
		if (!SyncQueue.isInstantinated) return;
		long timestamp = SyncQueue.get.serverTime - _startTime - 500;
		if (timestamp < 0) timestamp = 0;
		if (_waypoints.Count > 0)
		{
			// The first close waypoint is added and marks the camera stationary; each further
			// close one removes that last entry and re-adds its pose at the newer time, so a still
			// camera keeps one entry that slides forward.
			if (IsSmallDifference(waypoint))
			{
				if (_stationary)
				{
					_waypoints.Remove(_lastSavedWaypoint.Key);
					waypoint = _lastSavedWaypoint.Value;
				}
				else _stationary = true;
			}
			else
			{
				_stationary = false;
			}
		}
		// An existing timestamp is never overwritten, and the last saved waypoint stays unchanged.
		if (!_waypoints.ContainsKey(timestamp))
		{
			_waypoints.Add(timestamp, waypoint);
			_lastSavedWaypoint = new KeyValuePair<long, Waypoint>(timestamp, waypoint);
		}
	}

	public Dictionary<long, Waypoint> GetWaypoints()
	{
		return _waypoints;
	}
}
