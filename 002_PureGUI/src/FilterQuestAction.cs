/// <summary>
/// Sends "filter_quest" carrying only the quest id.
/// </summary>
public class FilterQuestAction : ActionBase
{
    public FilterQuestAction(int questId) : base(40101, -1, 1, 0)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName { get { return "filter_quest"; } }
}
