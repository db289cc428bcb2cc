/// <summary>
/// Sends "create" with a statue code and reads results from dry-run changes: Cost takes the first
/// user resource change whose name parses as a CrystalType, and BuildTime takes the first map "at"
/// change minus the action's At. Each returns null or 0 when DryChanges is null or nothing matches.
/// </summary>
public class CreateAction : ActionBase
{
    public CreateAction(int code, int state, int objId, int statue_code)
        : base(code, state, objId, 0)
    {
        AddParameter("statue_code", statue_code);
    }

    public CrystalCost Cost
    {
        get
        {
            if (DryChanges != null) {
                foreach (ChangeValue change in DryChanges)
                {
                    CrystalType res;
                    if (change.Class == "user" && change.Object == "resources" 
                        && EnumUtils.TryParse<CrystalType>(change.Name, out res)) {
                        // Old minus new gives the amount spent, e.g. 500 before and 300 after
                        // gives a cost of 200.
                        return new CrystalCost(change.OldValue - change.Value, res);
                    }
                }
            }
            return null;
        }
    }

    public override string ActionName { get { return "create"; } }

    public int BuildTime
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "map" && change.Name == "at")
                        return change.Value - At;
                }
            }
            return 0;
        }
    }
}
