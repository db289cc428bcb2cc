/// <summary>
/// Handler that receives one StatueItemData item and returns nothing.
/// </summary>
public delegate void CallbackStatueData(StatueItemData item);
