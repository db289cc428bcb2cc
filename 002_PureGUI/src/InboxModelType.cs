/// <summary>
/// The inbox message types the client writes into an inbox message's "type".
/// </summary>
public enum InboxModelType
{
	TYPE_BUTTON = SyncData.InboxMessage.Type.DefaultMessage
}
