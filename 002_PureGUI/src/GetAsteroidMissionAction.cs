/// <summary>
/// Sends "get_mission_code" for the given object, with no extra parameters.
/// </summary>
public class GetAsteroidMissionAction : ActionBase
{
    public GetAsteroidMissionAction(int code, int state, int objId) : base(code, state, objId, 0)
    {
    }

    public override string ActionName { get { return "get_mission_code"; } }
}
