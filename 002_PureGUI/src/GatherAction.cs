/// <summary>
/// Sends "gather" for an object. GatherCost returns the first user resource change to minerals,
/// uranium or gold_ore in the dry run as old minus new value, e.g. 800 down to 650 gives 150
/// minerals, and returns null when DryChanges is null or nothing matches.
/// </summary>
public class GatherAction : ActionBase
{
    public GatherAction(int code, int state, int objId) : base(code, state, objId, 0)
    {
    }

    public CostValueType GatherCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user" && change.Object == "resources"
                        && (change.Name == ResourceType.minerals.ToString()
                        || change.Name == ResourceType.uranium.ToString()
                        || change.Name == ResourceType.gold_ore.ToString()))
                    {
                            return new CostValueType(change.OldValue - change.Value,
                                                (ResourceType)System.Enum.Parse(typeof(ResourceType), change.Name));
                        
                    }
                }
            }
            return null;
        }
    }

    public override string ActionName { get { return "gather"; } }
}
