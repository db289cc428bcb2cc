/// <summary>
/// Sends "level_up" at a given time. Execute passes its flags to the base, plays the "level_up" GUI
/// sound only after a non-dry run whose result is null or empty, and returns the base result
/// unchanged.
/// </summary>
public class LevelUpAction : ActionBase
{
    public LevelUpAction(int at) : base(40101, -1, 1, at)
    {
    }

    public override string ActionName { get { return "level_up"; } }

    public override string Execute(bool dry = false, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        string result = base.Execute(dry, sendAndCommit, doNotLogGets, clearDryWorld);
        if (string.IsNullOrEmpty(result) && !dry)
            MapView.PlaySound2D("gui", "level_up");
        return result;
    }
}
