/// <summary>
/// Sends "execute_quest" carrying only the quest id.
/// </summary>
public class ExecuteQuestAction : ActionBase
{
    public ExecuteQuestAction(int questId) : base(40101, -1, 1, 0)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName { get { return "execute_quest"; } }
}
