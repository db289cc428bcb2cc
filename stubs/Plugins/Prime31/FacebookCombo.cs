// Stands in for Prime31's FacebookCombo (sign-in and app events that can't be had here): no session, logs no event.
using System.Collections.Generic;

namespace Prime31
{
    public static class FacebookCombo
    {
        public static bool isSessionValid()
        {
            return false;
        }

        public static List<object> getSessionPermissions()
        {
            return new List<object>();
        }

        public static void logout()
        {
        }

        public static void logEvent(string eventName, Dictionary<string, object> parameters)
        {
        }

        public static void logEvent(string eventName, double valueToSum, Dictionary<string, object> parameters)
        {
        }
    }
}
