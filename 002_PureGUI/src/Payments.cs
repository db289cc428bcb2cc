/*
 * Exposes in-app purchasing as a singleton that delegates store work to a Payments_Impl_Interface
 * component created in Awake, and links store products to the config's items table. A price
 * request collects each config item's IapItemCode, hands the list to the implementation, and
 * merges the returned IAPProduct list into iap_products. Purchases go straight to the
 * implementation. onItemPurchased and consumeProducts then apply the item through BuySpiceAction
 * or forward consumption, and send statistics. init must follow Awake, and price requests need the
 * config loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Payments : MonoSingleton<Payments>
{
	public enum PurchaseTransactionType
	{
		ANDROID = 0,
		IOS = 1,
		WEB_FACEBOOK = 2,
		DUMMY = 3,
		AMAZON = 4,
		WIN_PHONE = 5,
		SAMSUNG = 6,
		TSTORE = 7,
		STEAM = 8,
		DIGICAVIAR = 9
	}

	private bool isInitialized;

	private List<IAPProduct> _iap_products;
	public List<IAPProduct> iap_products { get { return _iap_products; } }
	private Payments_Impl_Interface _paymentsImpl;

	public static bool ConsumePaymentsIsOn = true;

	/// <summary>
	/// Adds the store implementation to this same GameObject, so that init and every request call
	/// can reach it once Awake has run.
	/// </summary>
	void Awake ()
	{
		_paymentsImpl = gameObject.AddComponent<Payments_Impl_Android> ();
	}

	/// <summary>
	/// Guarded by isInitialized, so calls after the first only log a warning and the
	/// implementation's init runs at most once.
	/// </summary>
	public void init ()
	{
		if (isInitialized) {
			zalleZo.Warn (this, "Trying to reinit payments - doing nothing");
			return;
		}

		_paymentsImpl.init ();
		zalleZo.Debug (this, "Initialized payment system");
		isInitialized = true;
	}

	public void requestPriceForItemsWithIapCodes ()
	{
		if (!Config.get.ConfigLoaded) {
			zalleZo.Error (this, "Can't request requestPriceForItemsWithIapCodes before config loaded!");
		}
		requestPrices (_scanItems ());
	}

	/// <summary>
	/// Config item keys are item codes stored as strings, and each is parsed with int.Parse, so a
	/// non-numeric key throws. Items without IapItemCode are skipped: if keys 101 and 102 exist and
	/// only 102 has IapItemCode "pack_a", the result is ["pack_a"].
	/// </summary>
	private string[] _scanItems ()
	{
		Dictionary<string, object> config_items = Config.get.Value<Dictionary<string, object>> ("items");
		List<string> strings = new List<string> ();

		foreach (string key in config_items.Keys) {
			Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode (int.Parse (key));

			if (config_item.ContainsKey ("IapItemCode")) {
				strings.Add (config_item ["IapItemCode"] as string);
			}
		}

		return strings.ToArray ();
	}

	public void requestPrices (string[] productsIdentifiers)
	{
		zalleZo.Debug (this, "Requesting prices for products " + string.Join (",", productsIdentifiers));
		_paymentsImpl.requestPrices (productsIdentifiers, _onPricesReceived);

	}

	/// <summary>
	/// Merges rather than replaces: known products missing from the new answer are appended,
	/// matched by productId. new_products is the same list object the implementation passed in, so
	/// that list is modified and then kept as iap_products. A null answer leaves the existing list
	/// untouched.
	/// </summary>
	private void _onPricesReceived (List<IAPProduct> products)
	{
		if (products == null) {
			zalleZo.Debug (this, "Products is null. Doing nothing");
			return;
		}
		foreach (IAPProduct p in products) {
			zalleZo.Debug (this, "Received product info: " + p);
		}
		List<IAPProduct> new_products = (products);
		if (_iap_products != null && _iap_products.Count > 0) {
			foreach (IAPProduct p in _iap_products) {

				var index = new_products.FindIndex (f => f.productId == p.productId);
				if (index == -1) {
					new_products.Add (p);
				}
			}
		}


		_iap_products = new_products;
	}

	public void purchaseProduct (int code, string productIdentifier, PaymentCompletedCallback on_complete)
	{
		_paymentsImpl.purchaseProduct (code, productIdentifier, on_complete);
	}

	/// <summary>
	/// Compares against uniformProductId() rather than productId. It returns null before any prices
	/// have arrived or when nothing matches.
	/// </summary>
	public IAPProduct fetchIAPProduct (string productId)
	{
		if (iap_products == null) {
			return null;
		}

		foreach (IAPProduct p in iap_products) {
			if (p.uniformProductId () == productId) {
				return p;
			}
		}

		return null;
	}

	/// <summary>
	/// Reverse lookup over the raw config: returns the first item code whose IapItemCode text
	/// equals productId, or 0 when none does.
	/// </summary>
	public int getItemCodeByIapCode (string productId)
	{
		Dictionary<string, object> config_items = Config.get.Value<Dictionary<string, object>> ("items");
		foreach (KeyValuePair<string, object> pair in config_items) {
			Dictionary<string, object> config_item = pair.Value as Dictionary<string, object>;

			if (config_item.ContainsKey ("IapItemCode") && config_item ["IapItemCode"].ToString () == productId) {
				return int.Parse (pair.Key);
			}
		}
		return 0;
	}

	public void onItemPurchased (int code, PurchaseTransaction transaction)
	{
		zalleZo.Debug (this, "onItemPurchased for code: " + code);
		Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode (code);
		if (config_item == null || !config_item.ContainsKey ("IapItemCode")) {
			zalleZo.Error (this, "Unknown or invalid code for purchasing: " + code);
			return;
		}

		// The action runs before the statistics, and the statistics sit inside a try, so a missing
		// or unparsable Cost field fails only after the action has already run.
		BuySpiceAction action = new BuySpiceAction (code, transaction);
		action.Execute (false, true, true, true);

		try {
			//stat
			// AMPLITUDE should be sended only once
			StatUtils.get.inAppPaymentEndedImmediately (config_item ["IapItemCode"] as string);
			StatUtils.get.inAppPayment ("spice", int.Parse (config_item ["Cost"].ToString ()));
			StatUtils.get.sendTransaction (config_item ["IapItemCode"] as string, decimal.Parse (config_item ["CostDollarsNum"].ToString ()), "usd");
		}
		catch (Exception e) {
			zalleZo.Error (e);
		}
	}

	public void consumeProducts (List<string> productIds, List<string> productCodes)
	{
		// When this static switch is off, nothing is consumed and no statistics are sent.
		if (!ConsumePaymentsIsOn) {
			return;
		}
		zalleZo.Debug (this, string.Format ("Starting to consume products. Ids: {0}, Codes: {1}", string.Join (",", productIds.ToArray ()), string.Join (",", productCodes.ToArray ())));

		_paymentsImpl.consumeProducts (productIds);



		// Statistics come from productCodes when any are given. Otherwise each store product id is
		// mapped back to an item code with getItemCodeByIapCode. Prices are parsed with the
		// invariant culture, so "0.99" reads the same under any device locale.
		if (productCodes.Count > 0) {
			foreach (string code in productCodes) {
				Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode (code);

				if (config_item == null || !config_item.ContainsKey ("IapItemCode")) {
					zalleZo.Error (this, "Unknown or invalid code for purchasing: " + code);
					continue;
				}
				try {
					//stat
					StatUtils.get.inAppPaymentToConsumeFromServer ("spice", int.Parse (config_item ["Cost"].ToString ()), float.Parse (config_item ["CostDollarsNum"].ToString (), CultureInfo.InvariantCulture));
				}
				catch (Exception e) {
					zalleZo.Error (e);
				}
			}
		}
		else {
			// add to statistics when consume
			foreach (string code in productIds) {
				int config_id = getItemCodeByIapCode (code);
				Dictionary<string, object> config_item = LibProcessor.GetConfigItemByCode (config_id);


				if (config_item == null || !config_item.ContainsKey ("IapItemCode")) {
					zalleZo.Error (this, "Unknown or invalid code for purchasing: " + config_id);
					continue;
				}
				try {
					//stat
					StatUtils.get.inAppPaymentToConsumeFromServer ("spice", int.Parse (config_item ["Cost"].ToString ()), float.Parse (config_item ["CostDollarsNum"].ToString (), CultureInfo.InvariantCulture));

				}
				catch (Exception e) {
					zalleZo.Error (e);
				}
			}
		}
	}

	public delegate void PaymentCompletedCallback (bool is_error, string error_message, string custom_user_error_message, PurchaseTransaction transaction
	);

	public class PurchaseTransaction
	{
		public PurchaseTransactionType type;
		public Dictionary<string, string> transaction_data;
		public string store_object_code; // MAIN CRITERIA !!!
	}
}
