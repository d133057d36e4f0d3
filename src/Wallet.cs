using UnityEngine;

public class Wallet : SingletonMonoBehaviour<Wallet>
{
	private const string GOLD_KEY = "gold";

	public int Gold
	{
		get { return PlayerPrefs.GetInt(GOLD_KEY); }
	}

	public void AddGold(int value)
	{
		PlayerPrefs.SetInt(GOLD_KEY, Gold + value);
	}
}
