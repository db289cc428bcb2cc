/// <summary>
/// The kinds of chat message.
/// </summary>
public enum ChatMessageMode
{
	Message,
	MessageToRoom,
	GlobalChatMessage,
	ShareReplayMessage,
	DonateMessage,
	YesNoMessage,
	Spinner
}
