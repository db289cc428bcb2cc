// Stands in for Prime31's GPGManager, the events of the Google Play Game Services plugin (a sign-in service that can't be had here): only a failed sign-in fires.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class GPGManager
    {
        public static event Action<string> authenticationSucceededEvent;
        public static event Action<string> authenticationFailedEvent;
        public static event Action<string, string> revealAchievementFailedEvent;
        public static event Action<string> revealAchievementSucceededEvent;
        public static event Action<string, string> unlockAchievementFailedEvent;
        public static event Action<string, bool> unlockAchievementSucceededEvent;
        public static event Action<string, string> incrementAchievementFailedEvent;
        public static event Action<string, bool> incrementAchievementSucceededEvent;
        public static event Action<string, string> submitScoreFailedEvent;
        public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
        public static event Action<string> finishedSharingEvent;
        public static event Action<List<GPGEvent>> allEventsLoadedEvent;
        public static event Action<GPGQuest> questListLauncherAcceptedQuestEvent;
        public static event Action<GPGQuestMilestone> questClaimedRewardsForQuestMilestoneEvent;
        public static event Action<GPGQuest> questCompletedEvent;

        /// <summary>
        /// In Prime31's plugin, these results reach the manager from the native side by message;
        /// here only game code that calls this method raises one.
        /// </summary>
        internal static void authenticationFailed(string error)
        {
            authenticationFailedEvent.fire(error);
        }
    }
}
