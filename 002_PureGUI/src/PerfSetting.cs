/// <summary>
/// PerformanceMonitor.CurrentStatus levels: 0 is high performance, higher numbers lower.
/// </summary>
public static class PerfSetting
{
	public const int HIGH = PerformanceMonitor.Status.GOOD;
}
