/// <summary>
/// Unit upgrade request that sends the unit class id as unit_class_id; its cost is read from
/// DryChanges the same way as in UpgradeAction.
/// </summary>
public class UpgradeUnitAction : ActionBase
{
 
    public UpgradeUnitAction(int code, int state, int objId, int classId)
        : base(code, state, objId)
    {
        AddParameter("unit_class_id", classId);
    }

    /// <summary>
    /// Only the first matching resource change is returned, so a cost that spans two resource types
    /// reports just one. The result is null when nothing matches.
    /// </summary>
    public CostValueType UpgradeCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (var c in DryChanges)
                {
                    if (c.Class == "user" && c.Object == "resources")
                    {
                        if (c.Name == ResourceType.minerals.ToString() || c.Name == ResourceType.uranium.ToString() || c.Name == ResourceType.gold_ore.ToString())
                        {
                            return new CostValueType(c.OldValue - c.Value, (ResourceType)System.Enum.Parse(typeof(ResourceType), c.Name));
                        }
                    }
                }
            }
            return null;
        }
    }

    public override string ActionName
    {
        get { return "upgrade_unit"; }
    }
}
