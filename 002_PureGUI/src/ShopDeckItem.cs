/*
 * Scroll-list data for one shop page, grouping ShopItemDetails by section; UIShopDeckItemWidget
 * builds one sub-widget per entry from these lists.
 */
using System.Collections.Generic;

public class ShopDeckItem : IScrollItemData
{
	public List<ShopItemDetails> specialOffers = new List<ShopItemDetails>();

	public List<ShopItemDetails> subscriptions = new List<ShopItemDetails>();

	public List<ShopItemDetails> redmins = new List<ShopItemDetails>();

	public List<ShopItemDetails> minerals = new List<ShopItemDetails>();

	public List<ShopItemDetails> uranium = new List<ShopItemDetails>();

	public List<ShopItemDetails> gold_ore = new List<ShopItemDetails>();

	public string Name
	{
		get
		{
			return "ShopDeckItem";
		}
	}
}
