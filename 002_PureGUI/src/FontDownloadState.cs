/// <summary>
/// States of a font download; None is zero, so it is the default.
/// </summary>
public enum FontDownloadState
{
	None,
	InProgress,
	Success,
	Failure
}
