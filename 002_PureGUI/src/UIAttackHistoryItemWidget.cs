/// <summary>
/// A row of the attack history list; its data is a SyncData.Attack.
/// </summary>
public class UIAttackHistoryItemWidget : UIScrollItem
{
}
