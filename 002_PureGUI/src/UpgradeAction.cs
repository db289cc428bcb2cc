/// <summary>
/// Upgrade request for an object that adds find_match_enable set to 1 and reads its cost from
/// DryChanges.
/// </summary>
public class UpgradeAction : ActionBase
{

    public const string UPGRADE_ACTION_NAME = "upgrade";

    public UpgradeAction(int code, int state, int objId)
        : base(code, state, objId)
    {
        AddParameter("find_match_enable", 1);
    }



    /// <summary>
    /// Takes the first change to the user's resources named minerals, uranium or gold_ore, and
    /// returns the drop from the old to the new value together with that type. For example,
    /// minerals going from 500 to 200 gives a cost of 300 minerals. Returns null when DryChanges is
    /// null or nothing matches.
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
        get { return UPGRADE_ACTION_NAME; }
    }
}
