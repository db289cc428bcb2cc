/// <summary>
/// Sends "cancel_upgrade_unit" for the given object, with no extra parameters.
/// </summary>
public class CancelUpgradeUnitAction : ActionBase
{
    public CancelUpgradeUnitAction(int code, int state, int objId) : base(code, state, objId, 0)
    {
    }

    public override string ActionName { get { return "cancel_upgrade_unit"; } }
}
