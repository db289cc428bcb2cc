/// <summary>
/// Sends "on_finish" for an object at a given time, with no extra parameters.
/// </summary>
public class OnFinishAction : ActionBase
{
	public OnFinishAction(int code, int state, int objectId, int at) : base(code, state, objectId, at)
	{        
	}

	public override string ActionName { get { return "on_finish"; } }
}
