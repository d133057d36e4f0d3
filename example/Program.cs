// Does what Unity and the game's scene would: loads the shop's objects and runs the player loop. It buys nothing.
using System;
using System.Reflection;
using GALMEZA.Services.FirebaseCrashLogger;
using GALMEZA.StoreSale;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
	public BillingItem Item { get; private set; }
	public OfferBillingItem Offer { get; private set; }

	public static Scene Load()
	{
		PlayerLoop.UnloadAll();
		Application.platform = RuntimePlatform.Android;
		UM_InAppPurchaseManager.Load(
			Coins("coins_100", "100 Coins", "$1.99", 1.99f),
			Coins("coins_500", "500 Coins", "$7.99", 7.99f),
			Coins("coins_100.50", "100 Coins 50% Off", "$0.99", 0.99f),
			new UM_InAppProduct { id = "vip_subscription", Title = "VIP", DisplayName = "VIP", Description = "VIP for a month", LocalizedPrice = "$4.99", ActualPriceValue = 4.99f, CurrencyCode = "USD", IsConsumable = false });

		new GameObject("Verify").AddComponent<Verify>();
		new GameObject("Wallet").AddComponent<Wallet>();
		new GameObject("Rating").AddComponent<Rating.RatingController>();
		new GameObject("ErrorDialog").AddComponent<ErrorDialog>();
		GameObject billing = new GameObject("Billing");
		billing.AddComponent<BillingManager>();
		billing.AddComponent<InAppListener>();
		new GameObject("CrashLogger").AddComponent<FirebaseCrashLogger>();

		var scene = new Scene();
		scene.Item = new GameObject("Item").AddComponent<BillingItem>();
		scene.Item.InitProduct(UM_InAppPurchaseManager.GetProductById("coins_100"));
		scene.Offer = new GameObject("Offer").AddComponent<OfferBillingItem>();
		scene.Offer.SetConfig(new SaleConfig(DateTime.Now.AddHours(6))).InitProduct(UM_InAppPurchaseManager.GetProductById("coins_100.50"));
		return scene;
	}

	// a serialized field, as the editor shows it
	public static T Field<T>(Component item, string name)
	{
		return (T)item.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
	}

	private static UM_InAppProduct Coins(string id, string title, string price, float value)
	{
		return new UM_InAppProduct { id = id, Title = title, DisplayName = title, Description = title + " for your wallet", LocalizedPrice = price, ActualPriceValue = value, CurrencyCode = "USD" };
	}
}

public static class Program
{
	public static void Main()
	{
		Scene scene = Scene.Load();
		// three seconds at 50 frames a second
		for (int frame = 0; frame < 150; frame++)
		{
			PlayerLoop.Step(0.02f);
		}

		Console.WriteLine("Shop:");
		Print(scene.Item);
		Print(scene.Offer);
		Console.WriteLine("Gold: " + Wallet.Instance.Gold);
	}

	private static void Print(Component item)
	{
		foreach (FieldInfo field in item.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
		{
			if (field.GetValue(item) is Text text)
			{
				Console.WriteLine("  " + item.gameObject.name + "." + field.Name + ": " + text.text?.Replace("\n", " "));
			}
		}
	}
}
