// Stand-in for the store and Google Play plug-in: no store or Google account is reached. The catalogue is what the
// start gives to Load; answers come on the next frame; a purchase is unpaid unless a test's own call sets PayPurchases.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UM_InAppProduct
{
	public string id;
	public string Title;
	public string DisplayName;
	public string Description;
	public string LocalizedPrice;
	public float ActualPriceValue;
	public string CurrencyCode;
	public bool IsConsumable = true;
	public Texture2D Texture = new Texture2D();

	public bool IsPurchased
	{
		get { return UM_InAppPurchaseManager.Client.IsProductPurchased(this); }
	}
}

public class GoogleProductTemplate
{
	public string SKU;
	public string Title;
	public string Description;
	public string LocalizedPrice;
}

public class GooglePurchaseTemplate
{
	public string Token;
}

public class UM_PurchaseResult
{
	public UM_InAppProduct product;
	public bool isSuccess;
	public string TransactionId;
	public GooglePurchaseTemplate Google_PurchaseInfo;
}

public class UM_BillingConnectionResult
{
	public bool isSuccess;
	public string message;
}

public class UM_InAppPurchaseManager
{
	private readonly HashSet<string> _owned = new HashSet<string>();

	public static UM_InAppPurchaseManager Client { get; private set; } = new UM_InAppPurchaseManager();

	public static List<UM_InAppProduct> InAppProducts { get; private set; } = new List<UM_InAppProduct>();

	public event Action<UM_BillingConnectionResult> OnServiceConnected;
	public event Action<UM_PurchaseResult> OnPurchaseFinished;

	public bool IsConnected { get; private set; }

	// set only by a test's own call
	public bool PayPurchases { get; set; }

	// a new store and Google Play session with this catalogue, owning nothing
	public static void Load(params UM_InAppProduct[] products)
	{
		Client = new UM_InAppPurchaseManager();
		InAppProducts = new List<UM_InAppProduct>(products);
		GooglePlayManager.Instance = new GooglePlayManager();
	}

	public static UM_InAppProduct GetProductById(string id)
	{
		return InAppProducts.Find(product => product.id == id);
	}

	public void Connect()
	{
		PlayerLoop.Post(() =>
		{
			IsConnected = true;
			OnServiceConnected?.Invoke(new UM_BillingConnectionResult { isSuccess = true, message = string.Empty });
		});
	}

	public void Purchase(string id)
	{
		PlayerLoop.Post(() =>
		{
			var result = new UM_PurchaseResult { product = GetProductById(id) };
			if (PayPurchases)
			{
				Own(id);
				result.isSuccess = true;
				result.TransactionId = Guid.NewGuid().ToString();
				result.Google_PurchaseInfo = new GooglePurchaseTemplate { Token = Guid.NewGuid().ToString("N") };
			}
			OnPurchaseFinished?.Invoke(result);
		});
	}

	// what the store owns: a paid purchase, or a test's own call
	public void Own(string id)
	{
		_owned.Add(id);
	}

	public bool IsProductPurchased(UM_InAppProduct product)
	{
		return _owned.Contains(product.id);
	}

	public void Consume(string id)
	{
		_owned.Remove(id);
	}

	public void RestorePurchases()
	{
		Debug.Log("[Store] RestorePurchases");
	}
}

public class AndroidInAppPurchaseManager
{
	public static AndroidInAppPurchaseManager Client { get; } = new AndroidInAppPurchaseManager();

	public void RetrieveProducDetails()
	{
		Debug.Log("[Store] RetrieveProducDetails");
	}
}

public enum GP_ConnectionResultCode { SUCCESS = 0 }

public class GooglePlayConnectionResult
{
	public bool IsSuccess;
}

public class GooglePlayManager
{
	public static GooglePlayManager Instance { get; internal set; } = new GooglePlayManager();

	public static event Action<string> ActionOAuthTokenLoaded;

	public string currentAccount;
}

public class GooglePlayConnection
{
	public static GooglePlayConnection Instance { get; } = new GooglePlayConnection();

	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	// signs a local account in on the next frame
	public void Connect()
	{
		PlayerLoop.Post(() =>
		{
			GooglePlayManager.Instance.currentAccount = Environment.UserName + "@localhost";
			ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult { IsSuccess = true });
		});
	}
}

namespace UnionAssets.FLE
{
	public static class TextureExtensions
	{
		public static Sprite ToSprite(this Texture2D texture)
		{
			return new Sprite(texture);
		}
	}
}
