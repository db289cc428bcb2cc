/// <summary>
/// The shop's tabs, in the order the shop form lists them. None is no tab.
/// </summary>
public enum ShopCategory
{
	None = -1,
	Resources,
	Army,
	Defences,
	Decorations,
	Supply,
	Shield,
	Gems,
	Specials,
	Drones,
	FoodUpgrades
}
