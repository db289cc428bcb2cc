/// <summary>
/// Sends "init_steam_remote_pushes" with no parameters beyond the base defaults.
/// </summary>
public class InitSteamRemotePushesAction : ActionBase
{
    public InitSteamRemotePushesAction() : base(40101, -1, 1, 0)
    {
    }

    public override string ActionName { get { return "init_steam_remote_pushes"; } }
}
