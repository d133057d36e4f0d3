using UnityEngine;

public abstract class BaseBillingItem : MonoBehaviour
{
	private string _productId;

	public virtual void InitProduct(UM_InAppProduct product)
	{
		_productId = product.id;
	}

	public virtual void InitProduct(GoogleProductTemplate gpt, Sprite sprite = null)
	{
		_productId = gpt.SKU;
	}

	// the shop button
	public void Buy()
	{
		UM_InAppPurchaseManager.Client.Purchase(_productId);
	}
}
