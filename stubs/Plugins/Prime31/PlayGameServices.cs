// Stands in for Prime31's Google Play Game Services plugin (a sign-in service that can't be had here): signed out, sign-in fails.
namespace Prime31
{
    public static class PlayGameServices
    {
        public static void init(string clientId, bool requestAppStateScope, bool fetchMetadataAfterAuthentication, bool pauseUnityWhileShowingFullScreenViews)
        {
        }

        public static void setToastSettings(GPGToastPlacement placement)
        {
        }

        public static void enableDebugLog(bool shouldEnable)
        {
        }

        public static bool isSignedIn()
        {
            return false;
        }

        /// <summary>
        /// The plugin tries to sign in quietly and reports either outcome; this stub reports
        /// failure at once, and isSignedIn stays false.
        /// </summary>
        public static void attemptSilentAuthentication()
        {
            GPGManager.authenticationFailed("signed out");
        }

        public static void signOut()
        {
        }

        public static GPGPlayerInfo getLocalPlayerInfo()
        {
            return null;
        }

        public static void loadAllEvents()
        {
        }

        public static void incrementEvent(string eventId, int steps)
        {
        }

        public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
        {
        }

        public static void showAchievements()
        {
        }

        public static void showLeaderboards()
        {
        }

        public static void submitScore(string leaderboardId, long score)
        {
        }

        public static void showShareDialog(string prefillText, string urlToShare)
        {
        }

        public static void showQuestList()
        {
        }
    }
}
