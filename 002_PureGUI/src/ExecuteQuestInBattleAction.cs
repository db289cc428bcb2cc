/// <summary>
/// Sends "execute_quest_in_battle" carrying only the quest id, in the same shape as
/// "execute_quest".
/// </summary>
public class ExecuteQuestInBattleAction : ActionBase
{
    public ExecuteQuestInBattleAction(int questId) : base(40101, -1, 1, 0)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName { get { return "execute_quest_in_battle"; } }
}
