/// <summary>
/// Works like CollectAction, including its dry-run helpers, but is sent as "collect_asteroid".
/// </summary>
public class CollectAsteroidAction : CollectAction
{
    public CollectAsteroidAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    public override string ActionName { get { return "collect_asteroid"; } }
}
