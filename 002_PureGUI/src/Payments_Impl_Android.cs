using System;
using System.Collections;
using System.Collections.Generic;
#if UNITY_ANDROID
using Prime31;
#endif
using UnityEngine;

// Without UNITY_ANDROID the store part below stays out, and the editor implementation answers.
#if UNITY_ANDROID
public class Payments_Impl_Android : Payments_Impl_Base, Payments_Impl_Interface
#else
public class Payments_Impl_Android : Payments_Impl_Editor, Payments_Impl_Interface
#endif
{
	private const string ANDROID_PUB_KEY = "";

#if UNITY_ANDROID
	private const int SECONDS_BEFORE_RETRY = 3;

	public static readonly int TIME_SEC_TILL_INVENTORY_REQUEST = 2;

	public Payments.PaymentCompletedCallback _purchased_callback;
	private Queue<GooglePurchase> _to_consume = new Queue<GooglePurchase>();
	
	public void init()
	{
		zalleZo.Internal(this, "Is android changed: " + IAP.THIS_IS_CHANGED_FILE);
		GoogleIAB.setAutoVerifySignatures(false);

		// the Action	 listeners are simple Actions so you can subscribe and unsubscribe from them just as you would any other Action (see below)
		GoogleIABManager.billingSupportedEvent += _onBillingSupported;
		GoogleIABManager.billingNotSupportedEvent += _onBillingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent += _onQueryInventorySuccess;
		GoogleIABManager.queryInventoryFailedEvent += _onQueryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += _purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += _onPurchaseCompleted;
		GoogleIABManager.purchaseFailedEvent += _onPurchaseFailed;
		GoogleIABManager.consumePurchaseFailedEvent += _onConsumePurchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += _onConsumePurchaseSuccessEvent;

		// Try to init the IAB System and, if it fails, retry after a delay.
		try
		{
			GoogleIAB.init(string.Empty);
		}
		catch(Exception e)
		{
			Job.make(_retryInit(), true);
			zalleZo.Error(e);
		}
	}
	private IEnumerator _retryInit()
	{
		yield return new WaitForSeconds(SECONDS_BEFORE_RETRY);

		try
		{
			GoogleIAB.init(string.Empty);
			MonoSingleton<Payments>.get.requestPriceForItemsWithIapCodes();
		}
		catch(Exception e)
		{
			zalleZo.Error(e);
		}
	}

	public void requestPrices(string[] productsIdentifiers, Action<List<IAPProduct>> _onPricesReceived)
	{
		try
		{
			IAP.requestProductData(null, productsIdentifiers, _onPricesReceived);
		}
		catch(Exception e)
		{
			zalleZo.Error(e);
		}
	}

	public void purchaseProduct(int code, string product_id, Payments.PaymentCompletedCallback on_complete)
	{
		if(Feature.IsItStage() && !MonoSingleton<URLSchemeManager>.get.RealPaymentsOnStage)
		{
			StartCoroutine(_purchaseProductDummy(product_id, on_complete));
			return;
		}
		_purchased_callback = on_complete;
		GoogleIAB.purchaseProduct(product_id);
	}

	public void consumeProducts(List<string> productIdentifiers)
	{
		zalleZo.Debug(this, "Consuming products: " + string.Join(",", productIdentifiers.ToArray()));
		GoogleIAB.consumeProducts(productIdentifiers.ToArray());
	}

	private Payments.PurchaseTransaction _createTransactionFromPurchase(GooglePurchase google_purchase)
	{
		Payments.PurchaseTransaction p_transaction = new Payments.PurchaseTransaction();
		p_transaction.type = Payments.PurchaseTransactionType.ANDROID;
		Dictionary<string, string> d = new Dictionary<string, string>();
		d["signature"] = google_purchase.signature;
		d["original_json"] = google_purchase.originalJson;
		p_transaction.store_object_code = google_purchase.productId;
		p_transaction.transaction_data = d;
		return p_transaction;
	}


	private IEnumerator _query_inventory_after_error()
	{
		yield return StartCoroutine(fxTimer.Wait(TIME_SEC_TILL_INVENTORY_REQUEST));
		Payments.get.requestPriceForItemsWithIapCodes();
	}

	// --------------- DELEGATES
	private void _purchaseCompleteAwaitingVerificationEvent(string data, string sig)
	{
		zalleZo.Internal(this, "_purchaseCompleteAwaitingVerificationEvent. sig: " + sig + "; data: " + data);
	}
	private void _onPurchaseCompleted(GooglePurchase google_purchase)
	{
		zalleZo.Debug(this, "_onPurchaseCompleted");
		if(_purchased_callback != null)
		{
			_purchased_callback(true, string.Empty, null, _createTransactionFromPurchase(google_purchase));
			_purchased_callback = null;
		}
	}
	private void _onPurchaseFailed(string error, int response)
	{
		zalleZo.Warn(this, "Purchase error: " + error);
		if(_purchased_callback != null)
		{
			_purchased_callback(false, error, null, null);
		}
		Job.make(_query_inventory_after_error(), true);
	}
	private void _onQueryInventorySuccess(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		zalleZo.Debug(this, "Inventory query sucess");
		_to_consume = new Queue<GooglePurchase>(purchases);
		if(_to_consume.Count > 0)
		{
			zalleZo.Internal(this, "Not consumed google purchases (" + _to_consume.Count + "): " + LogUtils.ToPrettyString(_to_consume));

			foreach(GooglePurchase p in _to_consume)
			{
				if(!string.IsNullOrEmpty(ClassSingleton<LibModel>.get.LastPaymentTransactionId) && p.orderId == ClassSingleton<LibModel>.get.LastPaymentTransactionId)
				{
					consumeProducts(new List<string>{p.productId});
				}
				else
				{
					MonoSingleton<StatUtils>.get.inAppPaymentOldConsumeFoundImmediately(p.productId);
					Payments.get.onItemPurchased(Payments.get.getItemCodeByIapCode(p.productId), _createTransactionFromPurchase(p));
				}
			}
		}
	}
	private void _onQueryInventoryFailedEvent(string error)
	{
		zalleZo.Error(this, "Error quering inventory: " + error);
	}
	
	private void _onConsumePurchaseSuccessEvent(GooglePurchase google_purchase)
	{
		zalleZo.Internal(this, "Consuming of product succeded: " + google_purchase);
		MonoSingleton<StatUtils>.get.inAppPaymentConsumedImmediately(google_purchase.productId);
	}
	private void _onConsumePurchaseFailedEvent(string error)
	{
		zalleZo.Error(this, "Error consuming purchase: " + error);
	}
	private void _onBillingSupported()
	{
		zalleZo.Debug(this, "Billing IS supported");
	}
	private void _onBillingNotSupported(string data)
	{
		zalleZo.Warn(this, "Billing not supported: " + data);
	}
#endif
}
