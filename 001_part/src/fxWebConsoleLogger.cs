using UnityEngine;

/// <summary>
/// Hands each message to the browser's console of a web build, at the console's level for it.
/// </summary>
public class fxWebConsoleLogger : zalleZoInterface
{
	public void log(zalleZoLevels log_level, string message)
	{
		string method = log_level >= zalleZoLevels.ERROR ? "console.error" : (log_level == zalleZoLevels.WARN ? "console.warn" : "console.log");
		Application.ExternalCall(method, message);
	}
}
