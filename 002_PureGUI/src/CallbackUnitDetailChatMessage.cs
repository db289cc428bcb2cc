/// <summary>
/// Handler for a donate row that receives the widget, the unit details and the chat message.
/// </summary>
public delegate void CallbackUnitDetailChatMessage(DonateUnitsItemWidget widget, UnitDetails item, SyncData.ChatMessage msg);
