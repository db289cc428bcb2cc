/// <summary>
/// A product of the store with the price the store gives for it.
/// </summary>
public class IAPProduct
{
	public string productId;
	public string price;
	public string formattedPrice;

	/// <summary>
	/// The id in one form for every store, as the configs name it: in lower case.
	/// </summary>
	public string uniformProductId()
	{
		return productId == null ? null : productId.ToLowerInvariant();
	}

	public string formatedPriceOrPrice()
	{
		return string.IsNullOrEmpty(formattedPrice) ? price : formattedPrice;
	}

	public override string ToString()
	{
		return productId + " " + formatedPriceOrPrice();
	}
}
