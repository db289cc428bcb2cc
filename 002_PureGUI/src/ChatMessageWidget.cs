using PureGUI;

/// <summary>
/// A squad chat row of the PureGUI chat list; its data is the row's SyncData.ChatMessage.
/// </summary>
public class ChatMessageWidget : PureScrollItem
{
    public PureWidget Background;

    public SyncData.ChatMessage ChatMessage
    {
        get { return ScrollItemData as SyncData.ChatMessage; }
    }
}
