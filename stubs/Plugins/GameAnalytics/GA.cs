// Stands in for GameAnalytics' Unity SDK (an analytics service that can't be had here): keeps its settings, sends nothing.
using UnityEngine;

public static class GA
{
    public static readonly GA_Settings SettingsGA = new GA_Settings();
    public static readonly GA_API API = new GA_API();

    public class GA_Settings
    {
        public string GameKey;
        public string SecretKey;

        public string CustomArea { get; private set; }

        public void SetCustomArea(string customArea)
        {
            CustomArea = customArea;
        }

        public void SetCustomUserID(string customID)
        {
        }

        /// <summary>
        /// There is no Android device here, so no advertising id.
        /// </summary>
        public string GetAdvertisingIDAndroid()
        {
            return string.Empty;
        }
    }

    public class GA_API
    {
        public readonly GA_Design Design = new GA_Design();
        public readonly GA_Debug Debugging = new GA_Debug();
    }

    public class GA_Design
    {
        public void NewEvent(string eventName, float eventValue)
        {
        }
    }

    public class GA_Debug
    {
        public void HandleLog(string logString, string stackTrace, LogType type)
        {
        }
    }
}
