/// <summary>
/// Keys of a SmartFox event's params that can tell which room the event came from.
/// </summary>
public static class ChatConstants
{
	public const string sourceRoom = "sourceRoom";
	public const string room = "room";
	public const string params_ = "params";
}
