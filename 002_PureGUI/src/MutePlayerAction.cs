/// <summary>
/// Sends "mute_player" with the muted player's uid and the given message.
/// </summary>
public class MutePlayerAction : ActionBase
{
	public MutePlayerAction(string muted_player_uid, string muted_message) : base(40101, -1, 1, 0)
	{
		AddParameter("uid", muted_player_uid);
		AddParameter("message", muted_message);
	}

    public override string ActionName { get { return "mute_player"; } }
}
