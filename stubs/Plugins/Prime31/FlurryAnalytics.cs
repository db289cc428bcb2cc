// Stands in for Prime31's Flurry plugin (an analytics service that can't be had here): sends nothing.
using System.Collections.Generic;

namespace Prime31
{
    public static class FlurryAnalytics
    {
        public static void startSession(string apiKey, bool enableCrashReporting)
        {
        }

        public static void setUserID(string userId)
        {
        }

        public static void logEvent(string eventName)
        {
        }

        public static void logEvent(string eventName, bool isTimed)
        {
        }

        public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
        {
        }

        public static void endTimedEvent(string eventName)
        {
        }
    }
}
