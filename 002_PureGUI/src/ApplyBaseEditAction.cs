/*
 * Command that applies base-layout edits, sending new coordinates per object id and the edit start
 * time, with "changes" set to "ignore".
 */
using System.Collections.Generic;

public class ApplyBaseEditAction : ActionBase
{
    public ApplyBaseEditAction(Dictionary<int, Dictionary<string, int>> objCoords, int editStartedAt):
        base(40101, -1, 1, 0)
    {
        AddParameter("obj_coords", objCoords);
        AddParameter("edit_started_at", editStartedAt);
		AddParameter("changes", "ignore");
    }

    public override string ActionName
    {
        get { return "apply_base_edit"; }
    }
}
