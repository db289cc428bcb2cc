/// <summary>
/// Sends "get_video_reward" with no parameters. SpiceReward returns the spice change of a dry run
/// as new minus old value of the first user spice change, e.g. 40 to 65 gives 25, and returns zero
/// spice rather than null when DryChanges is null or nothing matches.
/// </summary>
public class GetVideoReward : ActionBase
{
    public GetVideoReward() : base(40101, -1, 1, 0)
    {

    }

    public CostValueType SpiceReward
    {
        get 
        {
            CostValueType retValue = new CostValueType(0, ResourceType.spice);
            if (DryChanges != null) 
            {
                foreach (ChangeValue change in DryChanges) 
                {
                    if (change.Class == "user" && change.Object == "resources" && change.Name == ResourceType.spice.ToString()) 
                    {
                        retValue = new CostValueType(change.Value - change.OldValue, ResourceType.spice);
                        break;
                    }
                }
            }
            return retValue;
        }
    }
    public override string ActionName { get { return "get_video_reward"; } }
}
