/*
 * Sends "get_quest_reward" for a quest id. IsActive parses the "_active" parameter as text and is
 * true only when it is above zero, so a missing key gives false.
 */
using System.Collections.Generic;

public class GetQuestRewardAction : ActionBase
{
    public GetQuestRewardAction(int questId) : base(40101, -1, 1, 0)
    {
        AddParameter("quest_id", questId);
    }

    public bool IsActive
    {
        get
        { 
            return 0 < int.Parse(Parameters.GetValueOrDefault<string, object>("_active", 0).ToString());

        }
    }

    public override string ActionName { get { return "get_quest_reward"; } }
}
