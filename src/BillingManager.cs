/*
 * Sends each completed Google Play purchase to a billing server over TLS and credits coins only
 * after the server verifies it. Purchase and verify requests become encrypted byte messages in one
 * queue, which is saved to PlayerPrefs on disable and pause and reloaded on enable and resume.
 * Update polls the queue, opens a fresh socket per message, swaps between primary and secondary
 * servers when a connect stalls, and hands the socket to a coroutine that authenticates with a
 * client certificate, sends one message and reads one reply. A payment id in a reply starts
 * periodic verify requests, and a success reply passes the stored purchase to InAppListener, which
 * calls back into ProcessPurchasedProduct to fill the wallet. Server addresses and timer intervals
 * come from the Verify config event, and the queue poll does not connect before it fires.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class BillingManager : SingletonMonoBehaviour<BillingManager>
{
	#region Variables

    /// <summary>
    /// Written as the application byte near the end of every purchase and verify request.
    /// </summary>
    private const byte APPLICATION_NUMBER = 6;
    /// <summary>
    /// Seconds a pending connect may take before UpdateSocketConnection closes it and tries the
    /// other server.
    /// </summary>
    private const float CHECK_SOCKET_TIME = 1.0f;
    private const float CHECK_MESSAGE_QUEUE_TIME = 0.5f;

    /// <summary>
    /// PlayerPrefs key that holds the JSON form of the outgoing queue.
    /// </summary>
    private const string MESSAGE_KEY = "BillingMessageQueue";

    /// <summary>
    /// Product ids containing this key or STOCK_KEY are the only ones ProcessPurchasedProduct
    /// credits.
    /// </summary>
    public const string COINS_KEY = "coins";
	public const string STOCK_KEY = "stock";
    public const string NO_ADS_KEY = "disable_ads";

	/// <summary>
	/// Client certificate file read from StreamingAssets in CreateSSL and opened with
	/// _certPassword.
	/// </summary>
	private string _certFileName = "cert.pfx";
	private string _certPassword = "CERT_PASSWORD";

    public static bool IsConnected
    {
		get
        {
			return UM_InAppPurchaseManager.Client.IsConnected;
		}
	}

    /// <summary>
    /// Every Connect creates a new socket, and CreateSSL closes it after one request and one reply.
    /// </summary>
    private Socket _billingSocket = null;
    private SslStream _sslStream = null;
    
	private string _certPath;

	private List<long> _paymentIdList = new List<long>(); // list PaymentId from server to resent verify request over time

	private List<long> _delayedPaymentIdList = new List<long>(); // list to save payment ids that send to verify later

	/// <summary>
	/// Context of the most recent WritePurchaseData call, used when SendPaymentRequest handles the
	/// server's reply; a later purchase overwrites it.
	/// </summary>
	private UM_PurchaseResult _purchaseResult;
	private bool _isProductConsumable = true;
	private bool _isProductPurchased = false;
	private bool _isProductSubscription = false;

    private Queue<byte[]> _messageDataQueue = new Queue<byte[]>(10); // queue of binary message data to send to billing server
    private Dictionary<long, UM_PurchaseResult> _purchaseResultsDictionary = new Dictionary<long, UM_PurchaseResult>(); // store purchase result to save or remove product

	/// <summary>
	/// Starts at zero, so the first Update resends delayed verifications at once.
	/// </summary>
	private float _verifyTimer;
	private Action<int> _walletHandler = null;

	/// <summary>
	/// These three intervals stay zero until the Verify config has loaded.
	/// </summary>
	private float _verifyDelayPaymentTime = 0f;
	private float _verifyPaymentTime = 0f;
	private float _firstMinuteVerifyTime = 0f;
	/// <summary>
	/// Set when the server returns the first non-negative payment id; UpdatePayment does nothing
	/// before that.
	/// </summary>
	private bool _verifyPaymentsFlag = false;
	private float _firstMinuteTimer = 0f; // check first minute to send payment verify during that time with another time
	private float _paymentTimer = 0f;

	// reconnect socket
	private float _checkSocketTimer = 0f;
	/// <summary>
	/// True from Connect until OnEndConnect succeeds. It arms the connect watchdog and stops
	/// UpdateMessageQueue from opening another socket.
	/// </summary>
	private bool _needCheckSocket = false;

    /// <summary>
    /// Flipped on each stalled connect, so attempts alternate between the primary and secondary
    /// servers.
    /// </summary>
    private bool _isPrimaryBillingServer = true;

	// connect
	private string _billingIp = string.Empty;
	private int _billingPort = 0;

    /// <summary>
    /// True only while a write or read on _sslStream is running; new connects wait until it clears.
    /// </summary>
    private bool _sslStreamLocked = false;

	private float _checkMessageQueueTimer;

    private JsonSerializerSettings _jsonSettings = new JsonSerializerSettings() { ContractResolver = new JsonNet.PrivateSettersContractResolvers.PrivateSetterContractResolver()};

    /// <summary>
    /// Set by the Google Play connection result. The queue poll and the watchdog reconnect do not
    /// open a socket while it is false.
    /// </summary>
    private bool _googlePlayConnected;

    /// <summary>
    /// Allows one connection error dialog per resume. Pausing clears it, and so does showing the
    /// dialog.
    /// </summary>
    private bool _showErrorDialog;
	#endregion

    #region MonoBehaviour

    /// <summary>
    /// Wallet.AddGold is captured as the credit target. The queue timer starts full, so the first
    /// poll comes half a second after start.
    /// </summary>
    protected override void OnAwake()
    {
		Init();
		InitGooglePlayToken();

		_certPath = GetCertPath();
		_walletHandler = Wallet.Instance.AddGold;

		_checkMessageQueueTimer = CHECK_MESSAGE_QUEUE_TIME;
	}

    private void OnEnable()
	{
		Verify.OnJsonLoaded += OnSuccessJsonLoaded;
		GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;

        // Messages saved by an earlier disable or pause are restored here, so unsent requests
        // survive restarts.
        DeserializeMessageQueue();
    }

	private void OnDisable()
	{
		Verify.OnJsonLoaded -= OnSuccessJsonLoaded;
		GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;

        SerializeMessageQueue();
    }

	private void ActionConnectionResultReceived(GooglePlayConnectionResult result)
	{
		_googlePlayConnected = result.IsSuccess;
	}

    /// <summary>
    /// Saves the queue on pause and reloads it on resume; the error dialog may appear again only
    /// after a resume.
    /// </summary>
    private void OnApplicationPause(bool state)
    {
        if (state)
        {
            SerializeMessageQueue();
        }
        else
        {
            DeserializeMessageQueue();
        }

        _showErrorDialog = !state;
    }

    /// <summary>
    /// Set by the socket's async connect callback and consumed by CheckOnEndConnect on the next
    /// Update.
    /// </summary>
    bool _isEndConnectReceived;

    /// <summary>
    /// Copies the timers and the primary server address from the loaded config. Until this runs
    /// _billingIp is empty, so UpdateMessageQueue never connects.
    /// </summary>
    private void OnSuccessJsonLoaded(bool isJsonLoaded)
	{
		if (isJsonLoaded)
		{
            var timers = Verify.Instance.Timers;
            _verifyDelayPaymentTime = timers.VerifyDelayPaymentTime;
            _verifyPaymentTime = timers.VerifyPaymentTime;
            _firstMinuteVerifyTime = timers.FirstMinuteVerifyTime;

            var jsonCollection = Verify.Instance.PrimaryBillingServer;
            _billingIp = jsonCollection.IPAdress;
            _billingPort = jsonCollection.Port;
            _isPrimaryBillingServer = true;
		}
	}

	/// <summary>
	/// Each frame runs, in order: resend delayed verifications, periodic verifications, connect
	/// watchdog, queue poll, then TLS for a finished connect.
	/// </summary>
	private void Update()
    {
		UpdateVerifyPayment();
        UpdatePayment();
        UpdateSocketConnection();
        UpdateMessageQueue();
		CheckOnEndConnect();
    }

	private void CheckOnEndConnect()
	{
		if (_isEndConnectReceived)
		{
			_isEndConnectReceived = false;
			// Started here and not in OnEndConnect, because that callback runs on a socket thread
			// and Unity's coroutine API must be called from the main thread.
			StartCoroutine(CreateSSL());
		}
	}

	private void UpdateVerifyPayment()
	{
		// Every _verifyDelayPaymentTime seconds, each delayed payment id is queued again as a
		// non-subscription verify request.
		if (_verifyTimer <= 0)
		{
			foreach(var paymentId in _delayedPaymentIdList)
			{
				VerifyProduct(paymentId, false);
            }
			_verifyTimer = _verifyDelayPaymentTime;
		}
		_verifyTimer -= Time.deltaTime;
	}

    private void UpdatePayment()
    {
        if (!_verifyPaymentsFlag)
        {
            return;
        }

        // The interval is chosen at each reset. For example, with intervals of 5 s and 30 s and a
        // 60 s first window, verifications go out every 5 s for about a minute after the payment
        // id arrives and every 30 s after that.
        CheckPaymentTimer(_firstMinuteTimer > 0 ? _verifyPaymentTime : _verifyDelayPaymentTime);

        _paymentTimer -= Time.deltaTime;
        _firstMinuteTimer -= Time.deltaTime;
    }

    /// <summary>
    /// When the countdown reaches zero, queues a verify request for every pending payment id and
    /// restarts the countdown with checkTime.
    /// </summary>
    private void CheckPaymentTimer(float checkTime)
    {
        if (_paymentTimer <= 0)
        {
            VerifyProducts();
            _paymentTimer = checkTime;
        }
    }

    /// <summary>
    /// Watches a connect started by Connect. If CHECK_SOCKET_TIME passes and OnEndConnect has not
    /// cleared _needCheckSocket, the socket is closed and the other server is tried.
    /// </summary>
    private void UpdateSocketConnection()
    {
        if (!_needCheckSocket)
        {
            return;
        }

        if (_checkSocketTimer <= 0)
        {
            if (_billingSocket != null && !_billingSocket.Connected)
            {
                _billingSocket.Close();

                _isPrimaryBillingServer = !_isPrimaryBillingServer;
                JsonCollection jsonCollection = _isPrimaryBillingServer ? Verify.Instance.PrimaryBillingServer : Verify.Instance.SecondaryBillingServer;
                _billingIp = jsonCollection.IPAdress;
                _billingPort = jsonCollection.Port;

                // Reconnects only when there is still something to send and no stream operation is
                // running.
                if (!_sslStreamLocked && _messageDataQueue.Count > 0 && _googlePlayConnected)
                {
                    Connect();
                }
            }
        }

        _checkSocketTimer -= Time.deltaTime;
    }

    private void UpdateMessageQueue()
    {
        if (_checkMessageQueueTimer <= 0)
        {
            // Opens a connection only when idle, with data queued, Google Play connected and a
            // server address loaded. Each connection carries one message, so the rest go out on
            // later polls.
            if (!_sslStreamLocked && !_needCheckSocket && _messageDataQueue.Count > 0 && _googlePlayConnected && !string.IsNullOrEmpty(_billingIp))
            {
                Connect();
            }

            _checkMessageQueueTimer = CHECK_MESSAGE_QUEUE_TIME;
        }

        _checkMessageQueueTimer -= Time.deltaTime;
    }
	
	private void Connect()
    {
        _billingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		try
        {
			// The watchdog is armed before BeginConnect, so a connect that never completes is
			// still caught.
			_needCheckSocket = true;
			_checkSocketTimer = CHECK_SOCKET_TIME;

            _billingSocket.BeginConnect(_billingIp, _billingPort, OnEndConnect, null);
        }
        catch (Exception e)
        {
            // A failure here is only logged. _needCheckSocket stays set, so after a second the
            // watchdog closes the socket and tries the other server.
            Debug.Log("###### Billing connect exeption : ip : " + _billingIp + " port : " + _billingPort + " message : " + e.Message);
        }
    }
	
	/// <summary>
	/// Runs on a socket thread. If the connect failed, EndConnect throws, the flags below stay
	/// unchanged, and recovery is left to the watchdog.
	/// </summary>
	private void OnEndConnect(IAsyncResult result)
    {
		_billingSocket.EndConnect (result);
		_needCheckSocket = false;
        // Turns off Nagle buffering so small request messages are sent immediately.
        _billingSocket.NoDelay = true;

		_isEndConnectReceived = true;
	}

	/// <summary>
	/// Runs one TLS exchange on the connected socket: load the client certificate, authenticate,
	/// send one queued message, read one reply, then close the socket.
	/// </summary>
	private IEnumerator CreateSSL()
    {
        if (_billingSocket.Connected)
        {
            NetworkStream networkStream = new NetworkStream(_billingSocket);
            _sslStream = new SslStream(networkStream, false, CertificateValidationCallback, CertificateSelectionCallback);

            // Read through WWW because the StreamingAssets path can be a URL. The loop yields one
            // frame at a time until the bytes are ready.
            WWW reader = new WWW(_certPath);
            while (!reader.isDone)
            {
                yield return null;
            }

            X509Certificate2 cert = new X509Certificate2(reader.bytes, _certPassword);
            X509Certificate2Collection certs = new X509Certificate2Collection();
            certs.Add(cert);

            if (!_sslStream.IsAuthenticated)
            {
                // Uses TLS only, offers certs as client certificates and checks revocation. The
                // host name _billingIp must match the server certificate, or the validation
                // callback rejects it.
                _sslStream.AuthenticateAsClient(_billingIp, certs, System.Security.Authentication.SslProtocols.Tls, true);
            }

			// Called synchronously inside the coroutine, so the write and the blocking read both
			// run on the main thread.
			SendPaymentRequest();

			_billingSocket.Close();
        }
		yield break;
    }
	
	/// <summary>
	/// Sends at most one queued message and handles at most one reply. A PurchaseResponse reply
	/// carries a payment id from byte 1. A PurchaseVerifyResponse reply carries a status at byte 1
	/// and the id from byte 2.
	/// </summary>
	private void SendPaymentRequest()
    {
		if (_sslStreamLocked)
		{
			return;
		}

		if (_sslStream.IsAuthenticated)
        {
			if(_messageDataQueue != null && _messageDataQueue.Count > 0)
            {
                var data = _messageDataQueue.Dequeue();
                GALMEZA.Utils.WriteLog("[BillingManager]->SendPaymentRequest data: " + data);
                if (data != null)
                {
                    _sslStreamLocked = true;
                    _sslStream.Write(data);
                    _sslStream.Flush();
                    _sslStreamLocked = false;
                }
			}

			// Blocks until the server sends data or closes the stream.
			byte[] messageData = ReadMessage();
			if (messageData != null)
			{
				byte commandCode = messageData[0];

				GALMEZA.Utils.WriteLog("[BillingManager] -> SendPaymentRequest commandCode : " + commandCode);

				if (commandCode == (byte)CommandCode.PurchaseResponse) // read id of payment
                {
                    long paymentId = ConversionRules.GetLongFromBytes (messageData, 1);

                    // not enough products for payment, need to save purchase data to return when we have it
					if (paymentId < 0)
					{
						// The last written purchase context is encoded and queued again, so the
						// request is retried later.
						WritePurchaseData(_purchaseResult, _isProductPurchased, _isProductSubscription, _isProductConsumable);
                    }
                    // more good, start verify payment process
                    else
                    {
						// Dictionary.Add throws if the same payment id arrives twice.
						_purchaseResultsDictionary.Add(paymentId, _purchaseResult);
						_paymentIdList.Add(paymentId);
                        // Starts periodic verification. The first request comes after
                        // _verifyPaymentTime, and the same interval repeats while
                        // _firstMinuteTimer stays positive.
                        _paymentTimer = _verifyPaymentTime;
                        _verifyPaymentsFlag = true;
                        _firstMinuteTimer = _firstMinuteVerifyTime;
                    }
                }
                else if (commandCode == (byte)CommandCode.PurchaseVerifyResponse) // read purchase status and id
                {
                    PurchaseStatus purchaseStatus = (PurchaseStatus)messageData[1];
					long paymentId = ConversionRules.GetLongFromBytes(messageData, 2);
					GALMEZA.Utils.WriteLog("[BillingManager] -> SendPaymentRequest purchaseStatus : " + purchaseStatus);

					switch (purchaseStatus)
					{
						case PurchaseStatus.Fail:
                            Debug.LogError ("###### [BillingManager] -> SendPaymentRequest Verify error payment id : " + paymentId);
                            break;

						case PurchaseStatus.NotVerified:
							// Shown once until the next resume; both buttons only hide the dialog.
							if (_showErrorDialog)
							{
								ErrorDialog.Instance.SetError("Internet connection issues detected.\n " +
									"If you didn't get your coins restart the application.",
									() => { ErrorDialog.Instance.SetActive(false); },
									() => { ErrorDialog.Instance.SetActive(false); }
								);
								_showErrorDialog = false;
							}

							// it's a payment with this payment id that has not been verifyed
							// to resent this payment later
							if (!_delayedPaymentIdList.Contains(paymentId))
							{
								_delayedPaymentIdList.Add(paymentId);
								// The first resend goes out at once and uses the subscription flag
								// of the last written purchase; later resends from
								// UpdateVerifyPayment pass false.
								VerifyProduct(paymentId, _isProductSubscription);
								// Restarts the delay, so the next resend comes a full interval
								// after this one.
								_verifyTimer = _verifyDelayPaymentTime;
							}

							break;

						case PurchaseStatus.Success:
							// it's a successfull payment with multiplemassages for one payment
							// to save only first message
							if (_paymentIdList.Contains(paymentId))
							{
								_paymentIdList.Remove(paymentId);
							}

							if (_delayedPaymentIdList.Contains(paymentId))
							{
								_delayedPaymentIdList.Remove(paymentId);
							}

							// Credit is given only while the id is still in the dictionary, and
							// the entry is removed afterwards, so repeated Success replies for
							// that id grant nothing more.
							if (_purchaseResultsDictionary.ContainsKey(paymentId))
							{
								var purchaseResult = _purchaseResultsDictionary[paymentId];
								GALMEZA.Utils.WriteLog("[BillingManager] -> SendPaymentRequest purchaseResult : " + purchaseResult);
                                if (purchaseResult != null)
								{
										// InAppListener records the payment and calls back into
										// ProcessPurchasedProduct, but only when
										// _isProductPurchased from the last written purchase is
										// true.
										InAppListener.Instance.ProcessPurchasedProduct(purchaseResult, _isProductPurchased);
										_purchaseResultsDictionary.Remove(paymentId);
								}
							}

							break;
					}
				}
            }
        }
    }
	
	/// <summary>
	/// Uses a single read of up to 1024 bytes and drops its final byte before decryption; for
	/// example, 17 bytes read gives 16 to decrypt. Zero bytes means the stream ended, and null is
	/// returned.
	/// </summary>
	private byte[] ReadMessage()
    {
		if (_sslStream == null)
		{
			return null;
		}

		_sslStreamLocked = true;

		byte[] buffer = new byte[1024];
		int count = _sslStream.Read(buffer, 0, buffer.Length);

		_sslStreamLocked = false;

		if (count > 0)
		{
			byte[] data = new byte[count-1];
			Buffer.BlockCopy(buffer, 0, data, 0, count-1);
			return GALMEZA.Utils.DecryptCommandBytes (data);
		}
		return null;
    }
	
	/// <summary>
	/// Layout: command byte, 1-byte email length, UTF-8 email, token length, token, 1-byte product
	/// id length, product id, APPLICATION_NUMBER and a consumable flag. The bytes are then
	/// encrypted and queued.
	/// </summary>
	public void WritePurchaseData (UM_PurchaseResult purchaseResult, bool isProductPurchased, bool isSubscription, bool isConsumable)
    {
        string email = GooglePlayManager.Instance.currentAccount;
		string purchaseToken = purchaseResult.Google_PurchaseInfo.Token;
		string productId = purchaseResult.product.id;
        
        GALMEZA.Utils.WriteLog("[BillingManager] -> WritePurchaseData productId : "+ productId + " email : " + email);

        Encoding encoding = Encoding.UTF8;

        int messageSize = 1;

        byte[] emailLength = new byte[1] { (byte)email.Length };
        messageSize++;

        byte[] emailBytes = encoding.GetBytes(email);
        messageSize += emailBytes.Length;

		// A token of 255 characters or fewer gets a two-byte length with a zero first byte. A
		// longer token gets BitConverter's four bytes in machine byte order.
		byte[] purchaseTokenLength = purchaseToken.Length <= 255 ? new byte[2] { 0, (byte)purchaseToken.Length } : BitConverter.GetBytes(purchaseToken.Length);
        messageSize += 2;

		byte[] purchaseTokenBytes = encoding.GetBytes(purchaseToken);
        messageSize += purchaseTokenBytes.Length;

		byte[] productIdLength = new byte[1] { (byte)productId.Length };
        messageSize++;

		byte[] productIdBytes = encoding.GetBytes(productId);
        messageSize += productIdBytes.Length;

        // Counts APPLICATION_NUMBER and the consumable flag. For example, a 10-character ASCII
        // email, a 100-character token and an 8-character id give 1+1+10+2+100+1+8+2 = 125.
        messageSize += 2;

        // Capacity is set to messageSize because GetBuffer returns the whole internal buffer, not
        // only the written bytes.
        MemoryStream messageData = new MemoryStream(messageSize);

		byte productPurchaseType = isSubscription ? (byte)CommandCode.SubscriptionPurchaseRequest : (byte)CommandCode.ProductPurchaseRequest;
        messageData.WriteByte(productPurchaseType);
        messageData.Write(emailLength, 0, emailLength.Length);
        messageData.Write(emailBytes, 0, emailBytes.Length);
        messageData.Write(purchaseTokenLength, 0, purchaseTokenLength.Length);
        messageData.Write(purchaseTokenBytes, 0, purchaseTokenBytes.Length);

		messageData.Write(productIdLength, 0, productIdLength.Length);
		messageData.Write(productIdBytes, 0, productIdBytes.Length);

        messageData.WriteByte(APPLICATION_NUMBER);

        messageData.WriteByte((byte)(isConsumable ? 1 : 0));
        
        messageData.Close();

        byte[] encryptedMessage = GALMEZA.Utils.EncryptCommand(messageData.GetBuffer());

		_messageDataQueue.Enqueue(encryptedMessage);

        _purchaseResult = purchaseResult;
        _isProductPurchased = isProductPurchased;
        _isProductSubscription = isSubscription;
        _isProductConsumable = isConsumable;

        GALMEZA.Utils.WriteLog("[BillingManager] -> WritePurchaseData message data queue length : " + _messageDataQueue.Count);
		// Connects at once only when this is the only queued message; otherwise UpdateMessageQueue
		// sends the queue out.
		if (_messageDataQueue.Count == 1)
        {
            Connect();
        }

        UM_InAppProduct product = purchaseResult.product;

        // Consumables are consumed in the store right after queuing, without waiting for the
        // server reply.
        if(!isSubscription && product.IsConsumable)
        {
            UM_InAppPurchaseManager.Client.Consume(product.id);
        }
    }

	/// <summary>
	/// Queues a non-subscription verify request for every payment id still waiting for a Success
	/// reply.
	/// </summary>
	public void VerifyProducts()
    {
        foreach (long paymentId in _paymentIdList)
        {
            VerifyProduct(paymentId, false);
        }
    }
	
	/// <summary>
	/// Encodes the command byte, the payment id bytes and APPLICATION_NUMBER, then encrypts and
	/// queues them. With an eight-byte id the message is 10 bytes.
	/// </summary>
	public void VerifyProduct(long paymentId, bool isSubscription)
    {
        int messageSize = 1;
        byte[] paymentIdBytes = ConversionRules.LongToBytes(paymentId);
        messageSize += paymentIdBytes.Length;
        
        messageSize++;

        MemoryStream messageData = new MemoryStream(messageSize);

        byte commandType = isSubscription ? (byte)CommandCode.SubscriptionVerifyRequest : (byte)CommandCode.PurchaseVerifyRequest;

        messageData.WriteByte(commandType);
        messageData.Write(paymentIdBytes, 0, paymentIdBytes.Length);
        messageData.WriteByte(APPLICATION_NUMBER);
        
        messageData.Close();
		byte[] encryptedMessage = GALMEZA.Utils.EncryptCommand (messageData.GetBuffer ());

		_messageDataQueue.Enqueue(encryptedMessage);
		if (_messageDataQueue.Count == 1)
        {
            Connect();
        }
    }

    /// <summary>
    /// Accepts the server certificate only when the chain and host name produce no policy errors.
    /// </summary>
    public static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain,SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    /// <summary>
    /// Offers the first local certificate, which is the single one CreateSSL puts in the
    /// collection.
    /// </summary>
    private static X509Certificate CertificateSelectionCallback(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
    {
        return localCertificates[0];
    }

	private string GetCertPath()
	{
		return Application.streamingAssetsPath + "/" + _certFileName;
	}
	
	/// <summary>
	/// Subscribes before calling Connect so the connected event cannot be missed. If the client is
	/// already connected, nothing happens and purchases are not restored from here.
	/// </summary>
	private void Init()
    {
		if(IsConnected)
		{
			return;
        }

        UM_InAppPurchaseManager.Client.OnServiceConnected += OnBillingConnectFinishedAction;
		UM_InAppPurchaseManager.Client.Connect();
	}

	private void InitGooglePlayToken()
	{
		GooglePlayManager.ActionOAuthTokenLoaded += ActionOAuthTokenLoaded;

		// Connects only where Play services report available. Elsewhere _googlePlayConnected stays
		// false, and the queue poll never opens a socket.
		if (GALMEZA.Services.GooglePlay.GooglePlayServiceUtils.IsServicesAvailable())
		{
			GooglePlayConnection.Instance.Connect();
		}
	}

	/// <summary>
	/// Only unsubscribes itself, so the handler sees a single token event.
	/// </summary>
	private void ActionOAuthTokenLoaded(string token)
	{
		GooglePlayManager.ActionOAuthTokenLoaded -= ActionOAuthTokenLoaded;
	}
	
	/// <summary>
	/// Runs once per Connect. Purchases are restored and product details requested whether or not
	/// the connection succeeded.
	/// </summary>
	private void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
    {
		UM_InAppPurchaseManager.Client.OnServiceConnected -= OnBillingConnectFinishedAction;
        
        Debug.Log("[BillingManager] " + (result.isSuccess ? "Connected" : "Failed to connect") + result.message);
        
        RestorePurchases();

		AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
	}
	
	/// <summary>
	/// Credits each product the client already reports as purchased, then asks the client to
	/// restore purchases.
	/// </summary>
	private void RestorePurchases()
    {
        foreach (UM_InAppProduct product in UM_InAppPurchaseManager.InAppProducts)
        {
            if (UM_InAppPurchaseManager.Client.IsProductPurchased(product))
            {
                ProcessPurchasedProduct(product);
            }
        }

		UM_InAppPurchaseManager.Client.RestorePurchases();
    }
	
	/// <summary>
	/// Credits a product only when the product is purchased or the caller vouches for it. The
	/// amount from GetValue goes to the wallet, to analytics and to the VIP rating.
	/// </summary>
	public void ProcessPurchasedProduct(UM_InAppProduct product, bool isProductPurchased = false) // process coins and other product purchases
	{
        GALMEZA.Utils.WriteLog("[BillingManager] -> ProcessPurchasedProduct product id : " + product.id);

        if (product.id.Contains(STOCK_KEY) || product.id.Contains(COINS_KEY))
		{
			if (product.IsPurchased || isProductPurchased)
			{
				int value = GetValue(product);
				GALMEZA.Utils.WriteLog("[BillingManager] -> ProcessPurchasedProduct value : " + value);

				_walletHandler(value);

                DevToDev.Analytics.CurrencyAccrual(value, COINS_KEY, DevToDev.AccrualType.Purchased);
                Rating.RatingController.Instance.ApplyValue(Rating.RatingType.VIP, value);
			}
			return;
        }
    }

    /// <summary>
    /// Takes the digits of the id's first dot segment; for example, "coins500.20" gives 500, and
    /// int.Parse throws if that segment has no digits. A non-empty title overrides this: "1000
    /// coins 20%" keeps "100020", drops the last two digits and gives 1000. A title with no digits
    /// gives 0, because TryParse writes 0 on failure.
    /// </summary>
    public static int GetValue(UM_InAppProduct product)
    {
        var productId = product.id.Split('.');
        int value = int.Parse(new string(productId[0].Where(c => char.IsDigit(c)).ToArray()));
        if (!string.IsNullOrEmpty(product.Title))
        {
            string productTitle = product.Title;
            if (productTitle.Contains("%"))
            {
                productTitle = new string(productTitle.Where(c => char.IsDigit(c)).ToArray());
                productTitle = productTitle.Substring(0, productTitle.Length - 2);
            }
            int.TryParse(new string(productTitle.Where(c => char.IsDigit(c)).ToArray()), out value);
        }

        return value;
    }

    /// <summary>
    /// Json.NET writes each byte array as a base64 string.
    /// </summary>
    private void SerializeMessageQueue()
    {
        var list = _messageDataQueue.ToList();
        string json = JsonConvert.SerializeObject(list);
        PlayerPrefs.SetString(MESSAGE_KEY, json);
    }

    /// <summary>
    /// Replaces the in-memory queue with the saved one; the saved copy stays in PlayerPrefs until
    /// it is overwritten.
    /// </summary>
    private void DeserializeMessageQueue()
    {
        string json = PlayerPrefs.GetString(MESSAGE_KEY);

        if (!string.IsNullOrEmpty(json))
        {
            var list = JsonConvert.DeserializeObject<List<byte[]>>(json, _jsonSettings);

            _messageDataQueue = new Queue<byte[]>(list.Count);
            foreach (var item in list)
            {
                _messageDataQueue.Enqueue(item);
            }
        }
    }
	#endregion
}
