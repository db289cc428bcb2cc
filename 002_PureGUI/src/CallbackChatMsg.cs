/// <summary>
/// Chat message handler; its signature matches CallbackCM, but the two types differ.
/// </summary>
public delegate void CallbackChatMsg(SyncData.ChatMessage msg);
