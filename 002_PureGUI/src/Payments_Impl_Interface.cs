using System;
using System.Collections.Generic;

/// <summary>
/// The store that Payments talks to.
/// </summary>
public interface Payments_Impl_Interface
{
	void init();

	void requestPrices(string[] productsIdentifiers, Action<List<IAPProduct>> onPricesReceived);

	void purchaseProduct(int code, string product_id, Payments.PaymentCompletedCallback on_complete);

	void consumeProducts(List<string> productIdentifiers);
}
