/// <summary>
/// The code of the object an inbox message's button points at (LibModel.AddToInbox uses the same
/// 40101).
/// </summary>
public enum SubscriberInboxMessageObjectCodeCode
{
	CODE_FE_TOOLTIP = 40101
}
