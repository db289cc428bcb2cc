using Debug = UnityEngine.Debug;

/// <summary>
/// Hands each message to the engine's console, at the engine's level for it.
/// </summary>
public class fxUnityLogger : zalleZoInterface
{
	public void log(zalleZoLevels log_level, string message)
	{
		if (log_level >= zalleZoLevels.ERROR) {
			Debug.LogError(message);
		}
		else if (log_level == zalleZoLevels.WARN) {
			Debug.LogWarning(message);
		}
		else {
			Debug.Log(message);
		}
	}
}
