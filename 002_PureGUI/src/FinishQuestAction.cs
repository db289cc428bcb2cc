/*
 * Sends "finish_quest" for a quest at a given time. Outside dry mode, ExecuteImmediate dequeues
 * the quest before running the base action, then reports the quest finished to the processor and
 * to stats only when the base returns null or an empty dictionary. In dry mode it only runs the
 * base action.
 */
using System.Collections.Generic;

public class FinishQuestAction : ActionBase
{
    public FinishQuestAction(int questId, int at) : base(40101, -1, 1, at)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName { get { return "finish_quest"; } }

    public override Dictionary<string, object> ExecuteImmediate()
    {
        if (!ClassSingleton<LibModel>.get.DryMode)
        {
            int qId = (int)Parameters["quest_id"];
            ClassSingleton<LibProcessor>.get.DequeueQuest(qId);
        }
        Dictionary<string, object> rs = base.ExecuteImmediate();
        if (!ClassSingleton<LibModel>.get.DryMode)
        {
            int qId = (int)Parameters["quest_id"];

            if (rs == null || rs.Count == 0)
            {
                ClassSingleton<LibProcessor>.get.OnQuestFinished(qId);
                MonoSingleton<StatUtils>.get.sendQuestFinished(qId);
            }
        }
        return rs;
    }
}
