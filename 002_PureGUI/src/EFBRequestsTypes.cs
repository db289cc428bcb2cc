/// <summary>
/// The kinds of Facebook app request.
/// </summary>
public enum EFBRequestsTypes
{
	UNKNOWN,
	INVITE,
	SHARE_REPLAY
}
