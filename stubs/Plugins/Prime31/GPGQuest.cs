// Stands in for Prime31's GPGQuest, a quest of Google Play Game Services.
using System;

namespace Prime31
{
    public class GPGQuest
    {
        public string questId;
        public string name;
        public string questDescription;
        public GPGQuestState stateEnum;
        public DateTime startTimestamp;
        public DateTime expirationTimestamp;
        public GPGQuestMilestone currentMilestone;
    }
}
