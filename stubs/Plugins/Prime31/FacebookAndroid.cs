// Stands in for Prime31's Facebook plugin for Android (a sign-in service that can't be had here): no session, shows no dialog.
using System.Collections.Generic;

namespace Prime31
{
    public static class FacebookAndroid
    {
        public static void init(bool printDebugLogs)
        {
        }

        public static bool isSessionValid()
        {
            return false;
        }

        public static string getAccessToken()
        {
            return string.Empty;
        }

        public static void logout()
        {
        }

        public static void showAppInviteDialog(string appLinkUrl)
        {
        }

        public static void showFacebookShareDialog(Dictionary<string, object> parameters)
        {
        }
    }
}
