/// <summary>
/// Sends "change_asteroid_base" for the given object, with no extra parameters.
/// </summary>
public class ChangeAsteroidBaseAction : ActionBase
{
    public ChangeAsteroidBaseAction(int code, int state, int objId) : base(code, state, objId, 0)
    {
    }

    public override string ActionName { get { return "change_asteroid_base"; } }
}
