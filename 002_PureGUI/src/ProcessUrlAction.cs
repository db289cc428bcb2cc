/// <summary>
/// Sends "process_url" with the full URL and its query. Execute returns an empty string without
/// running while the App singleton exists and is in the BaseEditor state, and otherwise runs the
/// base action with the caller's flags.
/// </summary>
public class ProcessUrlAction : ActionBase
{
    public ProcessUrlAction(string full_url, string query) : base(40101, -1, 1, 0)
    {
        AddParameter("full_url", full_url);
        AddParameter("query", query);
    }

    override public string Execute(bool dry = false, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.BaseEditor)
            return string.Empty;
        return base.Execute(dry, sendAndCommit, doNotLogGets, clearDryWorld);
    }

    public override string ActionName { get { return "process_url"; } }
}
