using System.Collections.Generic;
using System.Linq;
using Rating;
using UnityEngine.UI;
using Xunit;

// over TLS with the billing server stand-in on 127.0.0.1; run through stubs/tls-env
public class PurchaseTests : SceneTest
{
	private readonly List<LocalBillingServer> _servers = new List<LocalBillingServer>();
	private UM_PurchaseResult _purchase;

	public PurchaseTests()
	{
		UM_InAppPurchaseManager.Client.PayPurchases = true;
		UM_InAppPurchaseManager.Client.OnPurchaseFinished += result => _purchase = result;
		Run(0.5f);
	}

	public override void Dispose()
	{
		base.Dispose();
		_servers.ForEach(server => server.Dispose());
	}

	[Fact]
	public void BoughtCoinsAreCreditedOnceVerified()
	{
		LocalBillingServer server = StartServer(Verify.Instance.PrimaryBillingServer, PurchaseStatus.Success);
		Scene.Item.Buy();
		RunUntil(() => Wallet.Instance.Gold > 0);

		BillingRequest request = server.Requests.First();
		Assert.Equal(CommandCode.ProductPurchaseRequest, request.Command);
		Assert.Equal(GooglePlayManager.Instance.currentAccount, request.Email);
		Assert.Equal(_purchase.Google_PurchaseInfo.Token, request.Token);
		Assert.Equal("coins_100", request.ProductId);
		Assert.Contains(server.Requests, verify => verify.Command == CommandCode.PurchaseVerifyRequest && verify.PaymentId == request.PaymentId);
		Assert.Equal(100, Wallet.Instance.Gold);
		Assert.Equal(100, RatingController.Instance.GetValue(RatingType.VIP));
		Assert.True(Logged("[DevToDev] RealPayment " + _purchase.TransactionId));
		Assert.True(Logged("[DevToDev] CurrencyAccrual 100 coins Purchased"));
		Assert.False(UM_InAppPurchaseManager.Client.IsProductPurchased(_purchase.product));
	}

	[Fact]
	public void SubscriptionIsNotConsumed()
	{
		LocalBillingServer server = StartServer(Verify.Instance.PrimaryBillingServer, PurchaseStatus.Success);
		Scene.Item.InitProduct(UM_InAppPurchaseManager.GetProductById("vip_subscription"));
		Scene.Item.Buy();
		RunUntil(() => Logged("[DevToDev] RealPayment"));

		Assert.Equal(CommandCode.SubscriptionPurchaseRequest, server.Requests.First().Command);
		Assert.True(UM_InAppPurchaseManager.Client.IsProductPurchased(_purchase.product));
	}

	[Fact]
	public void NotVerifiedPaymentShowsTheDialogAndIsAskedAgain()
	{
		LocalBillingServer server = StartServer(Verify.Instance.PrimaryBillingServer, PurchaseStatus.NotVerified);
		UnityEngine.PlayerLoop.Pause(true);
		UnityEngine.PlayerLoop.Pause(false);
		Scene.Item.Buy();
		RunUntil(() => ErrorDialog.Instance.gameObject.activeSelf);

		Assert.StartsWith("Internet connection issues", Scene.Field<Text>(ErrorDialog.Instance, "_message").text);
		ErrorDialog.Instance.OnOkClick();
		Assert.False(ErrorDialog.Instance.gameObject.activeSelf);
		RunUntil(() => server.Requests.Count(request => request.Command == CommandCode.PurchaseVerifyRequest) > 1);
		Assert.Equal(0, Wallet.Instance.Gold);
	}

	[Fact]
	public void FailedPaymentIsAnError()
	{
		StartServer(Verify.Instance.PrimaryBillingServer, PurchaseStatus.Fail);
		Scene.Item.Buy();
		RunUntil(() => Logged("Error: ###### [BillingManager] -> SendPaymentRequest Verify error"));
		Assert.Equal(0, Wallet.Instance.Gold);
	}

	[Fact]
	public void SecondaryServerVerifiesWhenThePrimaryIsDown()
	{
		LocalBillingServer server = StartServer(Verify.Instance.SecondaryBillingServer, PurchaseStatus.Success);
		Scene.Item.Buy();
		RunUntil(() => Wallet.Instance.Gold == 100);
		Assert.Equal("coins_100", server.Requests.First().ProductId);
	}

	[Fact]
	public void UnsentMessageIsKeptAcrossARestart()
	{
		Scene.Item.Buy();
		Run(0.2f);
		LocalBillingServer server = StartServer(Verify.Instance.PrimaryBillingServer, PurchaseStatus.Success);
		Scene.Load();
		RunUntil(() => server.Requests.Any());
		Assert.Equal("coins_100", server.Requests.First().ProductId);
	}

	private LocalBillingServer StartServer(JsonCollection address, PurchaseStatus status)
	{
		var server = new LocalBillingServer(address.Port) { Status = status };
		_servers.Add(server);
		return server;
	}
}
