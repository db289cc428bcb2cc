/*
 * Command that applies edits to a squad-war base layout; it sends the same parameters as the
 * regular base edit under a different action name.
 */
using System.Collections.Generic;

public class ApplySquadWarBaseEditAction : ActionBase
{
    public ApplySquadWarBaseEditAction(Dictionary<int, Dictionary<string, int>> objCoords, int editStartedAt)
        : base(40101, -1, 1, 0)
    {
        AddParameter("obj_coords", objCoords);
        AddParameter("edit_started_at", editStartedAt);
		AddParameter("changes", "ignore");
    }

    public override string ActionName
    {
        get { return "apply_squad_war_base_edit"; }
    }
}
