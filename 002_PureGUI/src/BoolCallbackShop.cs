/// <summary>
/// Shop item predicate that returns whether the given ShopItemDetails passes.
/// </summary>
public delegate bool BoolCallbackShop(ShopItemDetails item);
