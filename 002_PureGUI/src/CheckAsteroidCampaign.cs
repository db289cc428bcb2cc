/// <summary>
/// Sends "check_asteroid_campaign" for the given object, with no extra parameters.
/// </summary>
public class CheckAsteroidCampaign : ActionBase
{
    public CheckAsteroidCampaign(int code, int state, int objId) : base(code, state, objId, 0)
    {
    }

    public override string ActionName { get { return "check_asteroid_campaign"; } }
}
