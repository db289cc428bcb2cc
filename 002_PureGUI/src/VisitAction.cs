/// <summary>
/// Visit request carrying the target's uid, name, bot flag and squad-base flag.
/// </summary>
public class VisitAction : ActionBase
{
    public VisitAction(string visit_uid, string visit_name, bool is_bot, bool visit_squadbase = false, int visit_squad_id = -1)
        : base(40101, -1, 1)
    {
        AddParameter("visit_uid", visit_uid);
        AddParameter("visit_name", visit_name);
        AddParameter("is_bot", is_bot);
        AddParameter("visit_squadbase", visit_squadbase);
        // visit_squad_id is sent only for a squad-base visit, so the default -1 goes out only if a
        // caller passes it with that flag set.
        if(visit_squadbase)
            AddParameter("visit_squad_id", visit_squad_id);
    }

    public override string ActionName
    {
        get { return "visit"; }
    }
}
