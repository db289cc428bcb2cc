/// <summary>
/// Sends "load_replays" with the replays_by_us flag passed through as given.
/// </summary>
public class LoadReplaysAction : ActionBase
{
    //load_replays(boolean replays_by_us)
    public LoadReplaysAction(bool replays_by_us) : base(40101, -1, 1, 0)
    {
        AddParameter("replays_by_us", replays_by_us);
    }

    public override string ActionName { get { return "load_replays"; } }
}
