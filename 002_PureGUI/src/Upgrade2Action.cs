/// <summary>
/// Same as UpgradeAction, including its added parameter and cost, but sent as upgrade2.
/// </summary>
public class Upgrade2Action : UpgradeAction
{
    public Upgrade2Action(int code, int state, int objId)
        : base(code, state, objId)
    {
    }

    public override string ActionName
    {
        get { return "upgrade2"; }
    }

  

}
