using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GetValueTests
{
	[Fact]
	public void CoinsComeFromTheIdUnlessTheTitleNamesThem()
	{
		Assert.Equal(500, BillingManager.GetValue(new UM_InAppProduct { id = "coins_500" }));
		Assert.Equal(550, BillingManager.GetValue(new UM_InAppProduct { id = "coins_500", Title = "550 Coins" }));
		Assert.Equal(100, BillingManager.GetValue(new UM_InAppProduct { id = "coins_100.50", Title = "100 Coins 50% Off" }));
	}
}
