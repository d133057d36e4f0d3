/*
 * Connects the in-app purchase client to BillingManager. A successful Google purchase is forwarded
 * to the billing server, and when the server confirms it, BillingManager calls
 * ProcessPurchasedProduct here to record the real payment and credit the product. A transaction is
 * sent to analytics for every finished purchase, successful or not.
 */
using UnionAssets.FLE;
using System;
using System.Linq;

public class InAppListener : SingletonMonoBehaviour<InAppListener>
{
	#region MonoBehaviour Functions
	private void OnEnable()
	{
		UM_InAppPurchaseManager.Client.OnPurchaseFinished += OnPurchaseFinishedHandler;
        UM_InAppPurchaseManager.Client.OnServiceConnected += Client_OnServiceConnected;
    }

    private void Client_OnServiceConnected(UM_BillingConnectionResult obj)
    {
    }

    private void OnDisable()
	{
		UM_InAppPurchaseManager.Client.OnPurchaseFinished -= OnPurchaseFinishedHandler;
	}
	#endregion

	#region Action Handler
	private void OnPurchaseFinishedHandler(UM_PurchaseResult result)
	{
		UM_InAppProduct product = result.product;

		GALMEZA.Utils.WriteLog("[InAppListener] -> OnPurchaseFinished " + result.product.id + result.isSuccess + UM_InAppPurchaseManager.Client.IsProductPurchased(result.product));

        // Only results that carry Google purchase info are forwarded, because WritePurchaseData
        // reads the token from it.
        if (result.Google_PurchaseInfo != null)
        {
            if (result.isSuccess)
            {                    
				// A subscription is recognised only by this substring in the product id.
				bool isSubscription = result.product.id.Contains("subscription");
				SendMessageToBillingServer(result,
							UM_InAppPurchaseManager.Client.IsProductPurchased(product),
							isSubscription, product.IsConsumable);
			}
		}

		GoogleAnalyticsService.SendTransaction(result.product.id, "coins", product.CurrencyCode, 0f, 0f, 0f);
    }

	public void ProcessPurchasedProduct(UM_PurchaseResult result, bool isProductPurchased)
	{
        UM_InAppProduct product = result.product;
        GALMEZA.Utils.WriteLog("[InAppListner] -> ProcessPurchasedProduct product : " + product + " isProductPurchased : " + isProductPurchased);
        // Nothing is recorded or credited unless the flag is true; BillingManager passes the flag
        // it stored when the purchase was written.
        if (isProductPurchased)
        {
            DevToDev.Analytics.RealPayment(result.TransactionId, product.ActualPriceValue, product.id, product.CurrencyCode);
			BillingManager.Instance.ProcessPurchasedProduct(product, true);
		}
	}
	#endregion

	#region Private Functions
	private void SendMessageToBillingServer(UM_PurchaseResult purchaseResult, bool isProductPurchased, bool isSubscription, bool isConsumable)
    {
        BillingManager.Instance.WritePurchaseData(purchaseResult, isProductPurchased, isSubscription, isConsumable);
    }

	#endregion
}
