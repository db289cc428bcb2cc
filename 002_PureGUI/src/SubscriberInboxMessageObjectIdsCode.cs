/// <summary>
/// The object an inbox message's button points at (LibModel.AddToInbox uses the same 1).
/// </summary>
public enum SubscriberInboxMessageObjectIdsCode
{
	ID_POINTER_TOOLTIP_AREA_QUEST_FE = 1
}
