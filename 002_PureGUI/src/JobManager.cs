/// <summary>
/// The behaviour that runs every Job's coroutine.
/// </summary>
public class JobManager : MonoSingleton<JobManager>
{
}
