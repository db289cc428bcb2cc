/// <summary>
/// Sends build_obst with x and y, and passes at through to the base constructor.
/// </summary>
public class BuildObstAction : ActionBase
{
	public BuildObstAction(int code, int objId, int x, int y, int at)
		: base(code, 0, objId, at)
	{
		AddParameter("x", x);
		AddParameter("y", y);
	}

	public override string ActionName
	{
		get
		{
			return "build_obst";
		}
	}
}
