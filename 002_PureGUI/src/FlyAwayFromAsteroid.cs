/*
 * Moves the game camera away over a coroutine Job. It locks the camera, limits its controls, sets
 * a target angle and waits 0.3 seconds. It then disables the view control and eases the camera up
 * by HEIGHT_UNDER_ASTEROID while turning it ANGLE degrees around Y, over the interval given to
 * Start. JobComplete, attached to the job's completion event, restores normal control speeds and
 * unlocks the camera.
 */
using UnityEngine;
using System.Collections;

public class FlyAwayFromAsteroid
{
	private const float ANGLE = 90;
	private const float HEIGHT_UNDER_ASTEROID = 25;
	private static readonly bool TARGET_ON_ZERO = false;
	
	private Job _awayJob;
	/// <summary>
	/// Duration of the move in seconds, replaced by each Start call.
	/// </summary>
	private float INTERVAL = 3;
	
	public void Start(float interval)
	{
		zalleZo.Warn(this, "Start away");
		
		INTERVAL = interval;
		
		// Created with false and started only after subscribing, so the completion handler is
		// attached before the coroutine runs.
		_awayJob = new Job(Away(), false);
		_awayJob.jobComplete += JobComplete;
		_awayJob.start();
	}
	
	public void Stop()
	{
		if(_awayJob == null)
			return;
		_awayJob.kill();
	}

	private void JobComplete(bool killed)
	{
		if(_awayJob != null && _awayJob.running)
			_awayJob.kill();
		
		EnableCameraControls(true);
		
		GameCamera.get.UnlockCamera();
	}

	private IEnumerator Away()
	{
		yield return null;
		
		GameCamera.get.LockCamera();
		
		EnableCameraControls(false);
		
		GameCamera.get.viewControl.SetTargetAngle(10);
		
		yield return new WaitForSeconds(0.3f);
		
		GameCamera.get.viewControl.enabled = false;
		
		var startPosition		= GameCamera.get.transform.position;
		var startEulerAngles	= GameCamera.get.transform.eulerAngles;
		var startRotationY		= startEulerAngles.y;
		var targetRotationY		= startRotationY + ANGLE;
		// TARGET_ON_ZERO is false, so the target is the start position raised by 25 units.
		var targetPosition		= TARGET_ON_ZERO ? 
									new Vector3(0, HEIGHT_UNDER_ASTEROID, 0) : 
										startPosition + new Vector3(0, HEIGHT_UNDER_ASTEROID, 0);
		
		float progressTime = 0;
		float targetTime = Time.time + INTERVAL;
		while (Time.time < targetTime)
		{
			// Example: with INTERVAL 3 and 1.5 seconds elapsed, frac is 0.5, which the sine
			// ease-in-out keeps at 0.5, placing the camera halfway up and 45 degrees round.
			float frac = INTERVAL != 0 ? (float)progressTime / INTERVAL : 1;
			progressTime += Time.deltaTime;
			frac = Easing.EaseInOut((double)frac, EasingType.Sine);

			GameCamera.get.transform.position = Vector3.Lerp(startPosition, targetPosition, frac);
			var _lerpY = Mathf.LerpAngle(startRotationY, targetRotationY, frac);
			GameCamera.get.transform.eulerAngles = new Vector3(GameCamera.get.transform.eulerAngles.x, _lerpY, GameCamera.get.transform.eulerAngles.z);
			yield return null;	
		}
	
	}
	
	private void EnableCameraControls(bool enable)
	{
		// Turns viewControl back on in both modes. True restores scroll speeds 7 and 5 and far
		// clip 100; false uses 2, 3 and 1000.
		GameCamera.get.viewControl.enabled = true;
		GameCamera.get.viewControl.CameraScrollSpeed = enable ? 7 : 2;
		GameCamera.get.viewControl.CameraScrollLerpSpeed = enable ? 5 : 3;
		GameCamera.get.viewControl.SetFarClipForFrontSceneCameras(enable ? 100 : 1000);
		GameCamera.get.dragControl.enabled = enable;
		GameCamera.get.limitControl.enabled = enable;
		GameCamera.get.rotationControl.enabled = enable;
		GameCamera.get.heightControl.enabled = enable;
	}
}
