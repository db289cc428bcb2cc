/*
 * Spins this object's sprite around the Z axis while shown, driven by a Job coroutine. Show
 * activates the sprite and starts the job. Stop only changes state, so the loop exits on its next
 * pass. The completion handler then unsubscribes, drops the job and hides the sprite.
 */
using UnityEngine;
using System.Collections;

public class DownloadImage : MonoBehaviour
{
	private Job imageRotateJob;

	private enum State
	{
		run,
		stop
	}
	
	private State state = State.stop;
	public float RotationSpeed = 10f;

	void CreateImageRotateJob()
	{
		imageRotateJob = new Job(Rotate(), true);
		imageRotateJob.jobComplete += RotateJobComplete;
	}

	void ReleaseImageRotateJob()
	{
		imageRotateJob.jobComplete -= RotateJobComplete;
		imageRotateJob = null;
	}

	void RotateJobComplete(bool complete)
	{
		ReleaseImageRotateJob();
		gameObject.GetComponent<PureGUI.PureSprite>().Active = false;
	}

	public void Show()
	{
		// Repeated calls while running are ignored, so only one rotation job exists at a time.
		if (state == State.run) 
			return;

		gameObject.GetComponent<PureGUI.PureSprite>().Active = true;
		state = State.run;
		CreateImageRotateJob();
	}

	public void Stop()
	{
		state = State.stop;
	}

	IEnumerator Rotate()
	{
		while (state == State.run) {
			// Real time is measured around the yield, so rotation is unaffected by Time.timeScale.
			float time = Time.realtimeSinceStartup;
			yield return null;
			float deltaTime = Time.realtimeSinceStartup - time;
			gameObject.transform.RotateAround (new Vector3 (0, 0, 1), deltaTime * RotationSpeed);
		}
	}
}
