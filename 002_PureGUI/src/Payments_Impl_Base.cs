/*
 * Shared MonoBehaviour base for the payment implementations. It offers a dummy purchase coroutine
 * that builds a fake transaction marked DUMMY, and a consume step that only logs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Payments_Impl_Base : MonoBehaviour {

    private const string TEST_STRING = "gi_test_string";

    protected IEnumerator _purchaseProductDummy(string product_id, Payments.PaymentCompletedCallback on_complete)
    {
        // Waiting one frame means on_complete runs after purchaseProduct has returned, not inside
        // it.
        yield return null;
        Payments.PurchaseTransaction transaction = new Payments.PurchaseTransaction();
        transaction.type = Payments.PurchaseTransactionType.DUMMY;
        transaction.transaction_data = new Dictionary<string, string>();
        transaction.transaction_data["signature"] = CryptoUtils.GetMd5FromString(TEST_STRING);
        // The success flag comes from Billing.Pay(product_id), and the error string is empty.
        on_complete(Billing.Pay(product_id), string.Empty, null, transaction);
    }

	public void consumeProducts(List<string> productIdentifiers)
	{
		zalleZo.Debug(this, "Consuming of products is not supported by this api");
	}
}
