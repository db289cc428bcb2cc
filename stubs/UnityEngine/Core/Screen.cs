// Stands in for the Unity engine: Screen, a fixed window on this host with no display.
namespace UnityEngine
{
    public static class Screen
    {
        static Resolution s_Resolution = new Resolution { width = 1280, height = 720, refreshRate = 60 };

        public static int width { get { return s_Resolution.width; } }

        public static int height { get { return s_Resolution.height; } }

        public static float dpi { get { return 96f; } }

        public static bool fullScreen { get; set; }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution { get { return s_Resolution; } }

        public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // The new size shows here at once, where Unity applies a resolution change only when
            // the current frame finishes.
            s_Resolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate == 0 ? s_Resolution.refreshRate : preferredRefreshRate };
            fullScreen = fullscreen;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
