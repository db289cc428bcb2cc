/// <summary>
/// Sends "cancel" for the given object, with no extra parameters.
/// </summary>
public class CancelAction : ActionBase
{
    public CancelAction(int code, int state, int objId) : base(code, state, objId, 0)
    {
    }

    public override string ActionName { get { return "cancel"; } }
}
