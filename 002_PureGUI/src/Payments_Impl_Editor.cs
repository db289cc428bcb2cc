using System;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEngine;
#endif

public class Payments_Impl_Editor : Payments_Impl_Base, Payments_Impl_Interface
{
	public void init()
	{
		zalleZo.Debug(this, "No payment system in standalone");
	}
	
	public void purchaseProduct(int code, string product_id, Payments.PaymentCompletedCallback on_complete)
	{
		StartCoroutine(_purchaseProductDummy(product_id, on_complete));
	}

	public void requestPrices(string[] productsIdentifiers, System.Action<List<IAPProduct>> _onPricesReceived)
	{
		zalleZo.Debug(this, "No prices in standalones");
	}

	void Payments_Impl_Interface.consumeProducts(List<string> productIdentifiers)
	{
		consumeProducts(productIdentifiers);
	}
}
