/// <summary>
/// The kinds of on-screen message.
/// </summary>
public enum MessageDetailsType
{
	Normal,
	Critical,
	Location,
	Replay
}
