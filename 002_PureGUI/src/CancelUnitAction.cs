/// <summary>
/// Sends "cancel_unit" for the given object, adding the given index as a parameter.
/// </summary>
public class CancelUnitAction : ActionBase
{
    public CancelUnitAction(int code, int state, int objId, int index) : base(code, state, objId, 0)
    {
        AddParameter("index", index);
    }

    public override string ActionName { get { return "cancel_unit"; } }
}
