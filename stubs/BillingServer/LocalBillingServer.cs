// Stand-in for the game's billing server: answers BillingManager's messages over TLS on 127.0.0.1, one message a
// connection. It verifies no payment (Fail) unless a test's own call sets Status.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GALMEZA;

public class BillingRequest
{
	public CommandCode Command;
	public string Email;
	public string Token;
	public string ProductId;
	public byte ApplicationNumber;
	public bool IsConsumable;
	public long PaymentId;
}

public class LocalBillingServer : IDisposable
{
	private const int READ_TIMEOUT = 5000;

	private readonly TcpListener _listener;
	private readonly X509Certificate2 _certificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(AppContext.BaseDirectory, "billing-server.pfx"), null);
	private long _lastPaymentId;

	public LocalBillingServer(int port)
	{
		_listener = new TcpListener(IPAddress.Loopback, port);
		_listener.Start();
		Task.Run(Accept);
	}

	// what it parsed from each request
	public ConcurrentQueue<BillingRequest> Requests { get; } = new ConcurrentQueue<BillingRequest>();

	public PurchaseStatus Status { get; set; } = PurchaseStatus.Fail;

	public void Dispose()
	{
		_listener.Stop();
	}

	private async Task Accept()
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = await _listener.AcceptTcpClientAsync();
			}
			catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
			{
				// stopped
				return;
			}
			_ = Answer(client);
		}
	}

	private async Task Answer(TcpClient client)
	{
		try
		{
			using (client)
			using (var sslStream = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) => certificate != null))
			using (var timeout = new CancellationTokenSource(READ_TIMEOUT))
			{
				var options = new SslServerAuthenticationOptions { ServerCertificate = _certificate, ClientCertificateRequired = true };
				await sslStream.AuthenticateAsServerAsync(options, timeout.Token);

				byte[] buffer = new byte[1024];
				int count = await sslStream.ReadAsync(buffer, 0, buffer.Length, timeout.Token);
				byte[] answer = count > 0 ? Answer(Utils.DecryptCommandBytes(buffer.Take(count - 1).ToArray())) : null;
				if (answer != null)
				{
					await sslStream.WriteAsync(Utils.EncryptCommand(answer), timeout.Token);
				}
			}
		}
		catch (Exception e) when (e is IOException || e is AuthenticationException || e is OperationCanceledException)
		{
			// the client dropped the connection
		}
	}

	private byte[] Answer(byte[] message)
	{
		var request = new BillingRequest { Command = (CommandCode)message[0] };
		byte[] answer = null;
		switch (request.Command)
		{
			case CommandCode.ProductPurchaseRequest:
			case CommandCode.SubscriptionPurchaseRequest:
				int index = 1;
				request.Email = ReadString(message, ref index, 1);
				request.Token = ReadString(message, ref index, 2);
				request.ProductId = ReadString(message, ref index, 1);
				request.ApplicationNumber = message[index];
				request.IsConsumable = message[index + 1] == 1;
				request.PaymentId = Interlocked.Increment(ref _lastPaymentId);
				answer = new[] { (byte)CommandCode.PurchaseResponse }.Concat(ConversionRules.LongToBytes(request.PaymentId)).ToArray();
				break;

			case CommandCode.PurchaseVerifyRequest:
			case CommandCode.SubscriptionVerifyRequest:
				request.PaymentId = ConversionRules.GetLongFromBytes(message, 1);
				request.ApplicationNumber = message[9];
				answer = new[] { (byte)CommandCode.PurchaseVerifyResponse, (byte)Status }.Concat(ConversionRules.LongToBytes(request.PaymentId)).ToArray();
				break;
		}
		Requests.Enqueue(request);
		return answer;
	}

	// a big-endian length of lengthSize bytes, then that many UTF-8 bytes
	private static string ReadString(byte[] message, ref int index, int lengthSize)
	{
		int length = 0;
		for (int end = index + lengthSize; index < end; index++)
		{
			length = length << 8 | message[index];
		}
		string value = Encoding.UTF8.GetString(message, index, length);
		index += length;
		return value;
	}
}
