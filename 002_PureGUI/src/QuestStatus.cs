/// <summary>
/// The state of a quest.
/// </summary>
public enum QuestStatus
{
	NotAvailable,
	NotStarted,
	Idle,
	Started,
	Finished
}
