/// <summary>
/// Performance levels used by the performance monitor.
/// </summary>
public class PerformanceStatus
{
    /// <summary>
    /// Low performance level
    /// </summary>
    public const int Low = 2;

    /// <summary>
    /// Medium performance level
    /// </summary>
    public const int Medium = 1;

    /// <summary>
    /// High performance level
    /// </summary>
    public const int High = 0;
}
