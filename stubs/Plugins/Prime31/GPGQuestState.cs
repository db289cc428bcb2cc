// Stands in for Prime31's GPGQuestState, the states of a Google Play Game Services quest.
namespace Prime31
{
    public enum GPGQuestState
    {
        QUEST_READY,
        QUEST_ACCEPTED,
        QUEST_FINISHED
    }
}
