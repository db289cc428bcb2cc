using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A coroutine run by the JobManager that can be paused, resumed and killed. jobComplete is raised
/// once at the end, with true when the job was killed. Child jobs queued with addChildJob run one
/// after another once the job's own coroutine has ended.
/// </summary>
public class Job
{
	public event Action<bool> jobComplete;

	private bool _running;
	private bool _paused;
	private bool _jobWasKilled;
	private IEnumerator _coroutine;
	private Queue<Job> _childJobs;

	public bool running { get { return _running; } }

	public bool paused { get { return _paused; } }

	public bool isNetwork { get; private set; }

	public Job(IEnumerator coroutine) : this(coroutine, true)
	{
	}

	public Job(IEnumerator coroutine, bool shouldStart)
	{
		_coroutine = coroutine;
		if (shouldStart)
			start();
	}

	/// <summary>
	/// isNetwork marks a job that waits on the network.
	/// </summary>
	public static Job make(IEnumerator coroutine, bool shouldStart = true, bool isNetwork = false)
	{
		Job job = new Job(coroutine, false);
		job.isNetwork = isNetwork;
		if (shouldStart)
			job.start();
		return job;
	}

	/// <summary>
	/// Warns when a job is replaced while it still runs.
	/// </summary>
	public static void debugCheckRunning(Job job, string name)
	{
		if (job != null && job.running)
			zalleZo.Warn("Job", "job " + name + " is still running");
	}

	public Job createAndAddChildJob(IEnumerator coroutine)
	{
		Job child = new Job(coroutine, false);
		addChildJob(child);
		return child;
	}

	public void addChildJob(Job childJob)
	{
		if (_childJobs == null)
			_childJobs = new Queue<Job>();
		_childJobs.Enqueue(childJob);
	}

	public void start()
	{
		_running = true;
		MonoSingleton<JobManager>.get.StartCoroutine(doWork());
	}

	public void pause()
	{
		_paused = true;
	}

	public void unpause()
	{
		_paused = false;
	}

	public void kill()
	{
		_jobWasKilled = true;
		_running = false;
		_paused = false;
	}

	public void killWithDebug()
	{
		zalleZo.Debug("Job", "job killed while running: " + _running);
		kill();
	}

	private IEnumerator doWork()
	{
		// One frame passes first, so a job can be killed in the frame it was made.
		yield return null;
		while (_running)
		{
			if (_paused)
			{
				yield return null;
			}
			else if (_coroutine.MoveNext())
			{
				yield return _coroutine.Current;
			}
			else if (_childJobs != null && _childJobs.Count > 0)
			{
				_coroutine = _childJobs.Dequeue()._coroutine;
			}
			else
			{
				_running = false;
			}
		}
		if (jobComplete != null)
			jobComplete(_jobWasKilled);
	}
}
