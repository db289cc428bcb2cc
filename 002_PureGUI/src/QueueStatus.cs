/// <summary>
/// The state of a request in the sync queue.
/// </summary>
public enum QueueStatus
{
	Executing,
	Completed,
	Failed
}
