/*
 * Schedules drop-capsule landing effects from queued deploy records, running one coroutine Job per
 * record and timing each one against the synced server clock. Records build up through
 * AddDeployData and are launched only when RunDeployCapsuleJob is called, which first stops any
 * jobs still running. All jobs share _freeWatcherIndex, so the target watcher moves to the
 * capsules strictly in list order: capsule i waits until every earlier capsule's landing window
 * has passed. Clear stops the jobs and discards the records.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class CapsuleDeployHelper
{
	static List<CapsuleDeployData> _deployData = new List<CapsuleDeployData>();
	/// <summary>
	/// Incremented before each effect request, so every spawned capsule effect gets a new id until
	/// Clear resets it.
	/// </summary>
	static int m_target_id = 0;
	static List<Job> _deployCapsuleJobs = new List<Job>();
	/// <summary>
	/// Index of the capsule that may currently move the target watcher; each routine advances it
	/// when its own landing window ends.
	/// </summary>
	static int _freeWatcherIndex = 0;

	public static void Clear()
	{
		KillAllDeployJobs();
		
		_deployData.Clear();
		m_target_id = 0;
	}

	private static void KillAllDeployJobs()
	{
		for (int i = 0; i < _deployCapsuleJobs.Count; i++)
		{
			JobHelper.kill_job(_deployCapsuleJobs[i]);
		}

		_deployCapsuleJobs.Clear();
	}

	public static void AddDeployData(CapsuleDeployData data)
	{
		_deployData.Add(data);
	}

	public static void RunDeployCapsuleJob()
	{
		// Reset before launching so that capsule 0 gets the watcher as soon as it lands.
		_freeWatcherIndex = 0;
		
		KillAllDeployJobs();
		
		for (int i = 0; i < _deployData.Count; i++)
		{
			_deployCapsuleJobs.Add(new Job(DeployCapsulesRoutine(_deployData[i], i)));
		}
	}

	private static IEnumerator DeployCapsulesRoutine(CapsuleDeployData capsuleDeployData, int capsuleIndex)
	{
		// The landing visual starts early by the configured delay: with DeployAtServerTime 10000
		// and a delay of 2000, the effect appears once server time reaches 8000.
		while (MonoSingleton<SyncQueue>.get.serverTime < capsuleDeployData.DeployAtServerTime - ConfigConstants.campaign_defence_capsule_deploy_delay)
		{
			yield return null;
		}

		Vector3 deployPosVec3 = capsuleDeployData.DeployPosition.ToVector3_XZ();
		
		string effectCode = string.Format("{0}{1}", "47201", ".deploy");
		
		GameObject capsule = ObjectsPool.instance.request_effect_instantiation(effectCode, string.Empty, deployPosVec3,
		                                                                       Quaternion.identity, ++m_target_id);
		
		if (capsule != null)
		{
			GlobalMapDropPodAnimationSwitch controller = capsule.GetComponent<GlobalMapDropPodAnimationSwitch>();
			
			if (controller != null)
			{
				controller.SetAnimation(GlobalMapDropPodAnimationSwitch.AnimationState_ENUM.LANDING, true, true);
			}
		}
		
		// Later capsules still show their landing effect on time, but they wait here for their
		// turn to be focused.
		while (capsuleIndex > _freeWatcherIndex)
		{
			yield return null;
		}
		
		MonoSingleton<TargetWatcher>.get.SetTarget(capsuleDeployData.DeployPosition.ToVector3_XZ(), true, false, 0.75f);

		// The watcher is held until 1000 after the landing ends: with DeployAtServerTime 10000 and
		// DeployLength 3000, it is released at server time 14000.
		while (MonoSingleton<SyncQueue>.get.serverTime < capsuleDeployData.DeployAtServerTime + capsuleDeployData.DeployLength + 1000)
		{
			yield return null;
		}
		
		// This lets the capsule with the next index take the watcher.
		_freeWatcherIndex++;
	}
}

public struct CapsuleDeployData
{
	public long DeployAtServerTime;
	public Int2 DeployPosition;
	public int DeployLength;

	public CapsuleDeployData(long at, Int2 pos, int deployLength)
	{
		DeployAtServerTime = at;
		DeployPosition = pos;
		DeployLength = deployLength;
	}
}
