// Stands in for the Unity engine: Time, advanced one frame at a time by EngineHost.RunFrame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_SinceFrameStart = Stopwatch.StartNew();
        static float s_Realtime;
        static float s_SmoothDeltaTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get { return s_SmoothDeltaTime; } }
        public static float fixedTime { get { return time; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        // The frames' time so far plus the real time spent in this frame, so a loop within one frame still sees time pass.
        public static float realtimeSinceStartup { get { return s_Realtime + (float)s_SinceFrameStart.Elapsed.TotalSeconds; } }

        internal static void Advance(float unscaledDelta)
        {
            s_Realtime += System.Math.Max(unscaledDelta, (float)s_SinceFrameStart.Elapsed.TotalSeconds);
            s_SinceFrameStart.Restart();
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            deltaTime = System.Math.Min(unscaledDelta, 0.3333333f) * timeScale;   // Unity's maximum delta time
            time += deltaTime;
            s_SmoothDeltaTime = frameCount == 0 ? deltaTime : s_SmoothDeltaTime + (deltaTime - s_SmoothDeltaTime) * 0.2f;
            frameCount++;
        }
    }
}
