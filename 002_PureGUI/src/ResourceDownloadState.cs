/// <summary>
/// How a resource download ended.
/// </summary>
public enum ResourceDownloadState
{
	None,
	Success,
	Failure
}
