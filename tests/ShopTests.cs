/*
 * shop tests seed the store client or scene, step frames through SceneTest, then check wallet
 * gold, VIP rating, UI text fields and collected logs. Several tests set Application.platform to
 * switch between Android and Linux behavior, and one redirects Console output to see the crash
 * report call.
 */
using System;
using System.IO;
using GALMEZA.Services.GooglePlay;
using GALMEZA.StoreSale;
using Rating;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : SceneTest
{
	[Fact]
	public void StartUpCreditsCoinsTheStoreOwns()
	{
		// owned before any frame runs, so the startup restore credits it; 0.5 seconds gives the
		// client time to connect.
		UM_InAppPurchaseManager.Client.Own("coins_500");
		Run(0.5f);

		Assert.True(UM_InAppPurchaseManager.Client.IsConnected);
		Assert.Equal(500, Wallet.Instance.Gold);
		// the VIP rating follows the credited coins, so both read 500.
		Assert.Equal(500, RatingController.Instance.GetValue(RatingType.VIP));
		Assert.True(Logged("RetrieveProducDetails"));
	}

	[Fact]
	public void ItemShowsItsProduct()
	{
		UM_InAppProduct product = UM_InAppPurchaseManager.GetProductById("coins_100");
		Assert.Equal("100 Coins", Scene.Field<Text>(Scene.Item, "nameText").text);
		Assert.Equal("$1.99", Scene.Field<Text>(Scene.Item, "priceText").text);
		Assert.Equal(product.Description, Scene.Field<Text>(Scene.Item, "description").text);
		Assert.Same(product.Texture, Scene.Field<Image>(Scene.Item, "itemImage").sprite.texture);

		var sprite = new Sprite(new Texture2D());
		// InitProduct replaces all four fields; the image must hold the exact sprite instance
		// passed in.
		Scene.Item.InitProduct(new GoogleProductTemplate { SKU = "coins_500", Title = "500 Coins", Description = "A bag", LocalizedPrice = "$7.99" }, sprite);
		Assert.Equal("500 Coins", Scene.Field<Text>(Scene.Item, "nameText").text);
		Assert.Equal("$7.99", Scene.Field<Text>(Scene.Item, "priceText").text);
		Assert.Equal("A bag", Scene.Field<Text>(Scene.Item, "description").text);
		Assert.Same(sprite, Scene.Field<Image>(Scene.Item, "itemImage").sprite);
	}

	[Fact]
	public void OfferShowsTheSaleUntilItEnds()
	{
		Run(0.1f);
		Assert.Equal("50%\nOff", Scene.Field<Text>(Scene.Offer, "_saleLabel").text);
		Assert.Equal("100", Scene.Field<Text>(Scene.Offer, "_coinsLabel").text);
		Assert.Equal("$0.99", Scene.Field<Text>(Scene.Offer, "_currentCost").text);
		Assert.Equal("$1.99", Scene.Field<Text>(Scene.Offer, "_oldCost").text);
		// one 0.1-second step has passed since load, so the six-hour timer reads 05:59:5x.
		Assert.Matches("^05:59:5[0-9]$", Scene.Field<Text>(Scene.Offer, "_timer").text);

		// a sale ending now hides the offer within the next 1.1 seconds of frames.
		Scene.Offer.SetConfig(new SaleConfig(DateTime.Now));
		Run(1.1f);
		Assert.False(Scene.Offer.gameObject.activeSelf);
	}

	[Fact]
	public void ErrorsAreReportedOnAndroidOnly()
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			Debug.LogError("shop failed");
			Assert.Contains("com.google.firebase.crash.FirebaseCrash.report(java.lang.Exception(shop failed, java.lang.Throwable(", output.ToString());
			// the report must carry the stack trace, which includes this test's name.
			Assert.Contains(nameof(ErrorsAreReportedOnAndroidOnly), output.ToString());

			Scene.Load();
			// with a non-Android platform the same error must produce no crash report.
			Application.platform = RuntimePlatform.LinuxPlayer;
			output.GetStringBuilder().Clear();
			Debug.LogError("shop failed");
			Assert.DoesNotContain("FirebaseCrash", output.ToString());
		}
		finally
		{
			// restored in finally so a failed assert leaves the console usable for other tests.
			Console.SetOut(console);
		}
	}

	[Fact]
	public void GooglePlaySignsInOnAndroid()
	{
		Application.platform = RuntimePlatform.LinuxPlayer;
		Assert.False(GooglePlayServiceUtils.IsServicesAvailable());

		Application.platform = RuntimePlatform.Android;
		Assert.True(GooglePlayServiceUtils.IsServicesAvailable());
		Run(0.1f);
		Assert.EndsWith("@localhost", GooglePlayManager.Instance.currentAccount);
	}

	[Fact]
	public void UnpaidPurchaseCreditsNothing()
	{
		Run(0.5f);
		// buying without owning sends the analytics transaction but writes no purchase data and
		// credits no gold.
		Scene.Item.Buy();
		Run(1);

		Assert.Equal(0, Wallet.Instance.Gold);
		Assert.False(Logged("WritePurchaseData"));
		Assert.True(Logged("[GoogleAnalytics] SendTransaction coins_100"));
	}
}
