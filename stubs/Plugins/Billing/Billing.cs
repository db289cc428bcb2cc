// Stands in for the device's store billing (Google Play's in-app billing): no account is signed in and no payment
// is on file, so every purchase answers unpaid. Only a test's own call to SetPaid makes the purchases after it
// answer paid; the store keeps each product it charged until the game's server consumes it.
using System.Collections.Generic;

public static class Billing
{
	private static readonly List<string> charged = new List<string>();

	public static bool Paid { get; private set; }

	public static void SetPaid(bool paid)
	{
		Paid = paid;
	}

	/// <summary>
	/// The purchase of a product: true when it was charged.
	/// </summary>
	public static bool Pay(string productId)
	{
		lock (charged)
		{
			if (Paid)
			{
				charged.Add(productId);
			}
			return Paid;
		}
	}

	/// <summary>
	/// What the server asks before it credits a purchase: true, once, for each product charged.
	/// </summary>
	public static bool Consume(string productId)
	{
		lock (charged)
		{
			return charged.Remove(productId);
		}
	}
}
