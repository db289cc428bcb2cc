/// <summary>
/// Sends "deploy" for an object with target x and y coordinates and the id for the new object.
/// </summary>
public class DeployAction : ActionBase
{
    public DeployAction(int code, int state, int objId, int x, int y, int new_id) : base(code, state, objId, 0)
    {
        AddParameter("x", x);
        AddParameter("y", y);
        AddParameter("new_id", new_id);
    }

    public override string ActionName { get { return "deploy"; } }
}
