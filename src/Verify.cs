using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

// the billing servers and verify timers, read from StreamingAssets
public class Verify : SingletonMonoBehaviour<Verify>
{
	private const string FILE_NAME = "verify.json";

	public static event Action<bool> OnJsonLoaded;

	public Timers Timers { get; private set; }
	public JsonCollection PrimaryBillingServer { get; private set; }
	public JsonCollection SecondaryBillingServer { get; private set; }

	private IEnumerator Start()
	{
		WWW reader = new WWW(Application.streamingAssetsPath + "/" + FILE_NAME);
		while (!reader.isDone)
		{
			yield return null;
		}

		if (!string.IsNullOrEmpty(reader.error))
		{
			Debug.Log("[Verify] " + FILE_NAME + " not read: " + reader.error);
			OnJsonLoaded?.Invoke(false);
			yield break;
		}

		var settings = new JsonSerializerSettings { ContractResolver = new JsonNet.PrivateSettersContractResolvers.PrivateSetterContractResolver() };
		JsonConvert.PopulateObject(reader.text, this, settings);
		OnJsonLoaded?.Invoke(true);
	}
}

// in seconds
public class Timers
{
	public float VerifyPaymentTime { get; private set; }
	public float VerifyDelayPaymentTime { get; private set; }
	public float FirstMinuteVerifyTime { get; private set; }
}

public class JsonCollection
{
	public string IPAdress { get; private set; }
	public int Port { get; private set; }
}
