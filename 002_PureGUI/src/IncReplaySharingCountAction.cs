/// <summary>
/// Sends "inc_replay_sharing_count" for the replay named by the given ident string.
/// </summary>
public class IncReplaySharingCountAction : ActionBase
{
    public IncReplaySharingCountAction(string ident) : base(40101, -1, 1, 0)
    {
        AddParameter("replay_ident", ident);
    }

    public override string ActionName { get { return "inc_replay_sharing_count"; } }
}
