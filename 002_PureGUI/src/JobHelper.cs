/// <summary>
/// Null-safe calls on a Job that may not have been made yet, also callable as job.kill_job().
/// </summary>
public static class JobHelper
{
	public static bool is_running(this Job job)
	{
		return job != null && job.running;
	}

	public static void kill_job(this Job job)
	{
		if (job != null)
			job.kill();
	}

	public static void kill_job(this Job job, bool withDebug)
	{
		if (job == null)
			return;
		if (withDebug)
			job.killWithDebug();
		else
			job.kill();
	}

	public static void pause_job(this Job job)
	{
		if (job != null)
			job.pause();
	}

	public static void resume_job(this Job job)
	{
		if (job != null)
			job.unpause();
	}
}
