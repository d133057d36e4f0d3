// Stand-ins for the DevToDev and Google Analytics plug-ins: each event is logged through Debug.Log, nothing is sent.
using UnityEngine;

namespace DevToDev
{
	public enum AccrualType { Earned, Purchased }

	public static class Analytics
	{
		public static void RealPayment(string transactionId, float price, string productId, string currencyCode)
		{
			Debug.Log("[DevToDev] RealPayment " + transactionId + " " + price + " " + productId + " " + currencyCode);
		}

		public static void CurrencyAccrual(int amount, string currencyName, AccrualType accrualType)
		{
			Debug.Log("[DevToDev] CurrencyAccrual " + amount + " " + currencyName + " " + accrualType);
		}
	}
}

public static class GoogleAnalyticsService
{
	public static void SendTransaction(string transactionId, string affiliation, string currencyCode, float revenue, float tax, float shipping)
	{
		Debug.Log("[GoogleAnalytics] SendTransaction " + transactionId + " " + affiliation + " " + currencyCode + " " + revenue);
	}
}
