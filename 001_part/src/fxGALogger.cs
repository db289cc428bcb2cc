using UnityEngine;

/// <summary>
/// Sends each message that reaches it (ERROR and FATAL) to GameAnalytics' error log.
/// </summary>
public class fxGALogger : zalleZoInterface
{
	public void log(zalleZoLevels log_level, string message)
	{
		GA.API.Debugging.HandleLog(message, string.Empty, log_level == zalleZoLevels.FATAL ? LogType.Exception : LogType.Error);
	}
}
