/// <summary>
/// Handler that receives the ShopItemDetails whose cost is updated.
/// </summary>
public delegate void CostUpdateDelegate(ShopItemDetails item);
