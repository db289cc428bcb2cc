/*
 * Replays camera motion from timestamped waypoints. Each Track gets its waypoint and the gap since
 * the previous key, so keys are taken in dictionary enumeration order. Replay stores the server
 * time in startTime and adds every track's Move coroutine to the replay Job as a child job.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraPlayer
{
	private List<Track> 			_tracks;
	private Job			 			_replayJob;
	private long 					_time;
	public static long				startTime;
	
	public CameraPlayer(Dictionary<long, Waypoint> waypoints)
	{
		InitTracks(waypoints);
	}
	
	void InitTracks(Dictionary<long, Waypoint> waypoints)
	{
		_tracks = new List<Track>();
		_time = 0;
		
		foreach(KeyValuePair<long, Waypoint> kvp in waypoints)
		{
			// The first gap is measured from 0; keys 100, 250 and 400 give gaps of 100, 150 and
			// 150.
			long dt = kvp.Key - _time;
			
			_time = kvp.Key;
			
			Track track = new Track(kvp, dt);
			
			_tracks.Add(track);
		}
	}
	
	public bool Initialized
	{
		get
		{
			return _tracks != null && _tracks.Count > 0;
		}
	}
	
	public void Play()
	{
		if(Initialized == false) return;
		
		if(_replayJob == null)
		{
			_replayJob = new Job(Replay(), false);
			_replayJob.start();
		}
		
		if(_replayJob.paused)
		{
			_replayJob.start();
		}
	}
	
	public void Stop()
	{
		if(_replayJob == null || _replayJob.running == false) return;
		
		_replayJob.kill();
		_replayJob = null;
	}
	
	public void Pause()
	{
		if(_replayJob != null && _replayJob.running == true)
		{
			_replayJob.pause();
		}
	}
	
	private IEnumerator Replay()
	{
		if(_tracks == null || _tracks.Count == 0) yield break;
		
		if(MonoSingleton<SyncQueue>.isInstantinated == false) yield break;
		
		startTime = MonoSingleton<SyncQueue>.get.serverTime;
		
		foreach(Track track in _tracks)
		{
			_replayJob.createAndAddChildJob(track.Move());
		}
	}

	public void AddTracks(Dictionary<long, Waypoint> waypoints)
	{
		if(waypoints == null) return;

		if(_tracks == null)
		{
			_tracks = new List<Track>();
		}

		bool replayAddsTracks = false;

		// A fresh job replays the whole list through Replay, new tracks included. Child jobs are
		// therefore added here only to a job that is already running.
		if(_replayJob == null || _replayJob.running == false)
		{
			_replayJob = new Job(Replay(), false);
			replayAddsTracks = true;
		}
		
		foreach(KeyValuePair<long, Waypoint> kvp in waypoints)
		{
			long dt = kvp.Key - _time;

			// Keys not later than the last stored one are skipped, so repeated or older waypoints
			// are dropped.
			if(dt <= 0) continue;
			
			_time = kvp.Key;
			
			Track track = new Track(kvp, dt);

			_tracks.Add(track);
			
			if(replayAddsTracks == false)
			{
				_replayJob.createAndAddChildJob(track.Move());
			}
		}

		if(_replayJob.running == false)
		{
			_replayJob.start();
		}
	}

	/// <summary>
	/// Takes a snapshot of the camera's position, height level, rotation and look angle, or returns
	/// null when no GameCamera exists.
	/// </summary>
	public static Waypoint GetCurrentWaypoint()
	{
		if(MonoSingleton<GameCamera>.isInstantinated)
		{
			return new Waypoint(
				MonoSingleton<GameCamera>.get.transform.position,
				MonoSingleton<GameCamera>.get.heightControl.Percent,
				MonoSingleton<GameCamera>.get.transform.rotation,
				MonoSingleton<GameCamera>.get.viewControl.LookAngleTo
			);
		}
		
		return null;
	}
}
