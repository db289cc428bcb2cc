// Stands in for the Unity engine: Application, running as the editor on this machine.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        [ThreadStatic] static bool s_InLogCallback;

        // A log written by a handler itself does not reach the handlers again.
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (s_InLogCallback) return;
            s_InLogCallback = true;
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            finally { s_InLogCallback = false; }
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }

        public static bool isEditor { get { return true; } }

        public static bool isPlaying { get { return true; } }

        public static string unityVersion { get { return "5.6.0f3"; } }

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static string persistentDataPath { get; internal set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UnityEngine-stand-in");

        public static string temporaryCachePath { get; internal set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "UnityEngine-stand-in", "Temp");

        public static string dataPath { get { return System.IO.Path.GetDirectoryName(Resources.s_Root ?? AppContext.BaseDirectory); } }

        public static string streamingAssetsPath { get { return System.IO.Path.Combine(dataPath, "StreamingAssets"); } }

        // The web player's page address: no page hosts this player.
        public static string srcValue { get { return ""; } }

        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }

        // Ends the run as the host's quit does: OnApplicationQuit to every behaviour, then the host stops.
        public static void Quit() { Debug.Log("Application.Quit"); EngineHost.Quit(); }

        public static void CancelQuit() { }

        // No browser on this host: the address is only logged.
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }

        // Web-player calls: no page hosts this player.
        public static void ExternalCall(string functionName, params object[] args) { }

        public static void ExternalEval(string script) { }

        // Nothing is drawn, so there is no screen to capture.
        public static void CaptureScreenshot(string filename) { }
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }
}
