// Stands in for Prime31's GPGQuestMilestone, a milestone of a Google Play Game Services quest.
namespace Prime31
{
    public class GPGQuestMilestone
    {
        public string questMilestoneId;
        public string questId;
        public string rewardData;
    }
}
