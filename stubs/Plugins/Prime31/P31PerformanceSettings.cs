// Stands in for Prime31's P31PerformanceSettings: the graphics levels, numbered as PerformanceMonitor's statuses (0 is the highest).
public static class P31PerformanceSettings
{
    public static class GraphicsLevels
    {
        public const int Ultra = 0;
        public const int High = 1;
        public const int Medium = 2;
    }
}
