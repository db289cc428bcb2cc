/// <summary>
/// Sends "move" for an object with target x and y coordinates, always with state -1.
/// </summary>
public class MoveAction : ActionBase
{
    public MoveAction(int code, int objId, int x, int y) : base(code, -1, objId, 0)
    {       
        AddParameter("x", x);
        AddParameter("y", y);        
    }

    public override string ActionName { get { return "move"; } }
}
