/// <summary>
/// Handler that takes one SyncData.ChatMessage, with the same signature as CallbackChatMsg.
/// </summary>
public delegate void CallbackCM(SyncData.ChatMessage msg);
