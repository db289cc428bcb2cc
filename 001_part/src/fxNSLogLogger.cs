#if UNITY_WP8 || UNITY_WINRT
using Debug = System.Diagnostics.Debug;
#else
using Debug = UnityEngine.Debug;
#endif

public class fxNSLogLogger : zalleZoInterface
{
	private bool _shouldShowInternals;

	public fxNSLogLogger()
	{
	}

	public void log(zalleZoLevels log_level, string message)
	{
	}
}
