/*
 * Singleton that turns device screen sleep on or off through WakeLogUtils according to game phase.
 * Battle and loading keep the screen awake; builder and battle end restore the system timeout.
 * Loading also starts a Job that waits 180 real seconds and then allows sleep. Every phase call
 * first kills that job, so a later phase overrides it.
 */
using UnityEngine;
using System.Collections;

public class ScreenTimeout : MonoSingleton<ScreenTimeout>
{
	// Max time to delay screen timeout management after game started
	readonly int GAME_START_SCREEN_SLEEP_TIMEOUT_SECS = 180;
	
	Job onGameLoadingTimeoutJob;
	float _startedAt;

	private bool CanSleep
	{
		get
		{
			// Reads false when sleepTimeout is -1 (never sleep) or while a WakeLogUtils revert job
			// is running.
			return ( Screen.sleepTimeout != -1) && (!WakeLogUtils.IsRevertJobRunning());
		}
		set
		{
			zalleZo.Debug(this, "Setting CanSleep: " + value);
			if (value)
			{
				WakeLogUtils.RevertToSystemTimeout();
			}
			else
			{
				WakeLogUtils.DisableScreenTimeout();
			}
		}
	}

	IEnumerator _onGameLoading()
	{
		zalleZo.Debug(this, "Delaying sleep timout on " + GAME_START_SCREEN_SLEEP_TIMEOUT_SECS + " sec.");
		_startedAt = Time.realtimeSinceStartup;
		
		// realtimeSinceStartup ignores timeScale, so pausing does not stretch the wait.
		while (Time.realtimeSinceStartup - _startedAt < GAME_START_SCREEN_SLEEP_TIMEOUT_SECS)
		{
			yield return null;
		}
			
		CanSleep = true;
	}

	void cancelOnGameLoadingTimeout()
	{
		if (onGameLoadingTimeoutJob != null)
		{
			onGameLoadingTimeoutJob.kill();
		}
	}

	public void InBattle()
	{
		cancelOnGameLoadingTimeout();
		CanSleep = false;
	}
	
	public void BattleEnded()
	{
		cancelOnGameLoadingTimeout();
		CanSleep = true;
	}

	public void InBuilder()
	{
		cancelOnGameLoadingTimeout();
		CanSleep = true;
	}

	public void Loading()
	{
		cancelOnGameLoadingTimeout();
		CanSleep = false;
		onGameLoadingTimeoutJob = Job.make(_onGameLoading(), shouldStart: true);
	}
}
