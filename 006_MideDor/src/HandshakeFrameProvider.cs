using System;
using System.Net.Sockets;
using System.IO;
using System.Linq;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Exceptions;
using System.Security.Cryptography;
using System.Text;

abstract public class HandshakeFrameProvider : FrameProviderBase9
{
	protected byte[] SessionToken;
	protected byte[] Nonce;

	protected byte[] AuthPacketTemplateA =
		new byte[]{
			0x00, 0x00, 0x00, 0x20, // длина
			0x63, 0x00, 0x00, 0x00, // команда
			0x00, 0x00, 0x00, 0x00,
			0x00, 0x03, 0x00, 0x06, 0x11, 0x01, 0xa8, 0xc0, 0x2b, 0x6f,
			0x70, 0x9e, 0x90, 0xe6, 0xba, 0xe0, 0xaa, 0xc3, 0x00, 0x00,
		};

	protected byte[] AuthPacketTemplateB =
		new byte[]{
			0x00, 0x00, 0x00, 0x24,
			0x63, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00,
			0x00, 0x03, 0x01, 0x03, 0x11, 0x01, 0xa8, 0xc0, 0x54, 0x77,
			0xb1, 0xb3, 0x00, 0x25, 0x22, 0xbc, 0xa5, 0x69, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00,
		};

	protected byte[] AuthPacketTemplateC =
		new byte[]{
			0x00, 0x00, 0x00, 0x20, // длина
			0x63, 0x00, 0x00, 0x00, // команда
			0x00, 0x00, 0x00, 0x00,
			0x00, 0x01, 0x02, 0x00, 0xa5, 0xc8, 0x02, 0x0a, 0x78, 0x73,
			0x16, 0x33, 0x90, 0xe6, 0xba, 0xe0, 0xaa, 0xc3, 0x00, 0x00,
		};

	protected byte[] FrameStartBytes =
		FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.MPEG4_CODEC);

	protected byte[] KeepAliveTemplate =
		new byte[]{
			0x00, 0x00, 0x40, 0x00, 0x00, 0x00, 0x00, 0x14,
		};

	protected byte[] KeepAliveAckTemplate =
		new byte[]{
			0x00, 0x00, 0x00, 0x88, 0x00, 0x00, 0x00, 0x14,
		};

	protected byte StatusByte;

	protected int? OptionalPort;

	protected TcpClient ControlClient;
	protected Stream ControlStream;

	protected TcpClient DataClient;
	protected Stream DataStream;

	protected PacketReader FrameReceiver;

	protected readonly IFrameContext timeSource =
		new H264VideoCodec(false);

	protected FrameAssembler3 FrameSource;

	abstract protected bool SendDescribeRequest();
	abstract protected bool SendSetupRequest();
	abstract protected bool SendPlayRequest();
	abstract protected bool ReceiveAuthResponse();

	abstract protected void OnFrameReceived(RawVideoFrame frame);

	abstract protected void ProcessPayload(byte[] buffer, int offset, int count, int packetType, byte status);

	public HandshakeFrameProvider(ConnectionParameters conParams,	SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	public HandshakeFrameProvider(ConnectionParameters conParams,	ArchiveSubStreamParameters subParams)
	: base(conParams, subParams)
	{
	}

	protected override bool OpenStream(System.Threading.CancellationToken token)
	{
		Nonce = new byte[4];
		var rc = System.Security.Cryptography.RandomNumberGenerator.Create();
		rc.GetBytes(Nonce);

		SessionToken = ComputeSessionToken(
			ipAddress,		// IP
			port,		// Port
			conParams.Login,					// Name
			conParams.Password,					// Password
			Nonce,
			conParams.IsIpv6Enabled
			);

		if (SessionToken == null)
		{
			return false;
		}

		if (!SendProbeRequest(
			ipAddress,		// IP
			port,		// Port
			SessionToken,
			Nonce,
			conParams.IsIpv6Enabled
			))
		{
			return false;
		}
		if (!SendRegisterRequest(
			ipAddress,		// IP
			port,		// Port
			SessionToken,
			Nonce,
			conParams.IsIpv6Enabled
			))
		{
			return false;
		}

		Buffer.BlockCopy(SessionToken, 0, AuthPacketTemplateA, 20, SessionToken.Length);
		Buffer.BlockCopy(SessionToken, 0, AuthPacketTemplateB, 20, SessionToken.Length);
		Buffer.BlockCopy(SessionToken, 0, AuthPacketTemplateC, 20, Nonce.Length);

		Buffer.BlockCopy(Nonce, 0, AuthPacketTemplateA, 16, Nonce.Length);
		Buffer.BlockCopy(Nonce, 0, AuthPacketTemplateB, 16, Nonce.Length);
		Buffer.BlockCopy(Nonce, 0, AuthPacketTemplateC, 16, Nonce.Length);
		
		if (!SendDescribeRequest())
		{
			return false;
		}
		if (!SendSetupRequest())
		{
			return false;
		}
		if (!SendPlayRequest())
		{
			return false;
		}
		if (!ReceiveAuthResponse())
		{
			return false;
		}
		return true;
	}

	protected static byte[] ComputeSessionToken(
		string host,
		int port, 
		string login,
		string password, 
		byte[] nonce,
		bool isIpv6Enabled)
	{
		var loginRequestHeader = new byte[]{
			0x00, 0x00, 0x00, 0x54, 0x5A, 0x00, 0x00, 0x00, // 84, 90
			0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00,
			0x04, 0x01, 0x2e, 0x05, 0x00, 0x00, 0x00, 0x00,
			0x11, 0x01, 0xa8, 0xc0, 0x90, 0xe6, 0xba, 0xe0,
			0xaa, 0xc3, 0x00, 0x00,
		};

		byte[] encodedLogin;
		var loginField = new byte[10];
		EncodeCredential(login, out encodedLogin);
		Buffer.BlockCopy(encodedLogin, 0, loginField, 0, encodedLogin.Length);

		var reserved = new byte[22];

		byte[] encodedPassword;
		var passwordField = new byte[10];
		EncodeCredential(password, out encodedPassword);
		Buffer.BlockCopy(encodedPassword, 0, passwordField, 0, encodedPassword.Length);

		var padding = new byte[6];
		var loginPart = loginRequestHeader.Concat(loginField).ToArray();
		var passwordPart = reserved.Concat(passwordField).ToArray();
		var paddedPasswordPart = passwordPart.Concat(padding).ToArray();
		var loginRequest = loginPart.Concat(paddedPasswordPart).ToArray();

		Buffer.BlockCopy(nonce, 0, loginRequest, 24, nonce.Length);

		TcpClient client = null;
		Stream stream = null;

		var response = new byte[1024];

		int count = 0;
		if (!TryConnect(ref client, ref stream, host, port, isIpv6Enabled))
		{
			return null;
		}
		if (!SendAndReceive(ref stream, loginRequest, response, 0x4c, ref count, ""))
		{
			return null;
		}

		int keyLength = 0;
		for ( int i = 0x10; i < 0x4c; i++)
		{
			if (response[i] == 0)
			{
				keyLength = i - 0x10;
				break;
			}
		}
		string keyString = Encoding.ASCII.GetString(response, 0x10, keyLength);
		var key = Convert.FromBase64String(keyString);
		byte[] loginHash;
		byte[] passwordHash;
		var hmac = new HMACMD5(key);
		loginHash = Encoding.ASCII.GetBytes(login);
		passwordHash = Encoding.ASCII.GetBytes(password);
		loginHash = hmac.ComputeHash(loginHash);
		passwordHash = hmac.ComputeHash(passwordHash);

		var hashRequestHeader = new byte[]{
			0x00, 0x00, 0x00, 0x54, 0x63, 0x00, 0x00, 0x00, // 84, 99
			0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00,
			0x04, 0x01, 0x2e, 0x05, 0x00, 0x00, 0x00, 0x00,
			0x11, 0x01, 0xa8, 0xc0, 0x90, 0xe6, 0xba, 0xe0,
			0xaa, 0xc3, 0x00, 0x00,
		};

		var hashPadding = new byte[16];
		var loginHashPart = hashRequestHeader.Concat(loginHash).ToArray();
		var passwordHashPart = hashPadding.Concat(passwordHash).ToArray();
		var hashRequest = loginHashPart.Concat(passwordHashPart).ToArray();

		Buffer.BlockCopy(nonce, 0, hashRequest, 24, nonce.Length);

		if (!SendAndReceive(ref stream, hashRequest, response, 0x6c, ref count, ""))
		{
			return null;
		}

		var token = new byte[4];
		Buffer.BlockCopy(response, 0x10, token, 0, token.Length);

		CloseSocket(ref client, ref stream);
		return token;
	}

	protected static bool SendProbeRequest(
		string host,
		int port,
		byte[] sessionToken,
		byte[] nonce,
		bool isIpv6Enabled
		)
	{
		var request = new byte[]{
			0x00, 0x00, 0x00, 0x20, // 32, 99
			0x63, 0x00, 0x00, 0x00, //						  
			0x00, 0x00, 0x00, 0x00,
			0x00, 0x11, 0x00, 0x00,
			0x11, 0x01, 0xa8, 0xc0,
			0x7e, 0x56, 0x17, 0xea,
			0x90, 0xe6, 0xba, 0xe0,
			0xaa, 0xc3, 0x00, 0x00
		};

		Buffer.BlockCopy(sessionToken, 0, request, 20, sessionToken.Length);
		Buffer.BlockCopy(nonce, 0, request, 16, nonce.Length);
		TcpClient client = null;
		Stream stream = null;
		var response = new byte[1024];
		int count = 0;
		return ExchangeOnce(ref client, ref stream, host, port, request, response, 0x1FC, ref count, "", isIpv6Enabled);
	}

	protected static bool SendRegisterRequest(
		string host,
		int port, 
		byte[] sessionToken, 
		byte[] nonce, 
		bool isIpv6Enabled
		)
	{
		var request = new byte[]{
			0x00, 0x00, 0x00, 0x20, // 32, 99
			0x63, 0x00, 0x00, 0x00, //
			0x00, 0x00, 0x00, 0x00,
			0x00, 0x02, 0x00, 0x00,
			0x11, 0x01, 0xa8, 0xc0,
			0x7e, 0x56, 0x17, 0xea,
			0x90, 0xe6, 0xba, 0xe0,
			0xaa, 0xc3, 0x00, 0x00
		};
		Buffer.BlockCopy(sessionToken, 0, request, 20, sessionToken.Length);
		Buffer.BlockCopy(nonce, 0, request, 16, nonce.Length);
		TcpClient client = null;
		Stream stream = null;
		var response = new byte[1024];
		int count = 0;
		return ExchangeOnce(ref client, ref stream, host, port, request, response, 0x94, ref count, "", isIpv6Enabled);
	}

	protected override void PlaybackLoop(System.Threading.CancellationToken token)
	{
		FrameSource = new FrameAssembler3(
		memoryManager);
		FrameSource.FrameReceived += OnFrameReceived;
		FrameReceiver = new PacketReader(ControlStream,
			ParseFrameHeader,
			ProcessPayload,
			FrameHeader.HeaderLength,
			FrameHeader.StartMarker);
		FrameReceiver.ReadPackets();
	}

	protected override void ClearSources()
	{
		CloseSocket(ref ControlClient, ref ControlStream);
	}

	unsafe protected StreamPacket ParseFrameHeader(byte[] buffer, int offset, int count)
	{
		fixed (byte* bufferStart = buffer)
		{
			var headerStart = bufferStart + offset;
			var header =
				(FrameHeader*) headerStart;

			if (header->StartCode == 0xBA010000)
			{
				FrameSource.Flush();
				return new StreamPacket(
					FrameHeader.StartMarker,
					FrameHeader.HeaderLength,
					14,
					FrameHeader.HeaderLength + 14,
					1);
			}

			if (header->StartCode == 0x40000000)
			{
				return new StreamPacket(
					FrameHeader.StartMarker,
					FrameHeader.HeaderLength,
					58,
					FrameHeader.HeaderLength + 58,
					0);
			}

			int length = (header->LengthHigh << 8) |
			header->LengthLow;

			if (header->StartCode == 0xE0010000 ||
				header->StartCode == 0xC0010000)
			{
				if (header->StartCode == 0xE0010000)
				{
					return new StreamPacket(
						FrameHeader.StartMarker,
						FrameHeader.HeaderLength,
						length,
						FrameHeader.HeaderLength +
						length, 2);
				}
				else
				{
					return new StreamPacket(
						FrameHeader.StartMarker,
						FrameHeader.HeaderLength,
						length,
						FrameHeader.HeaderLength +
						length, 3
						);
				}
			}
			else if (header->StartCode << 8 == 0x01000000)
			{
				return new StreamPacket(
					FrameHeader.StartMarker,
					FrameHeader.HeaderLength,
					length,
					FrameHeader.HeaderLength +
					length, 0);
			}

			return new StreamPacket(null, 0, 0, 0, 0);
		}
	}

	static protected bool TryConnect(ref TcpClient client,
		ref Stream stream,
		string host,
		int port,
		bool isIpv6Enabled)
	{
		try
		{
			client = SocketFactory.CreateTcpClient(false, isIpv6Enabled);
			client.Connect(host, port);
			stream = client.GetStream();
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	static protected void CloseSocket(ref TcpClient client,
		ref Stream stream)
	{
		if (client != null &&
			client.Connected)
		{
			stream.Close();
			stream = null;
			client = null;
		}
	}

	static protected bool SendAndReceive(ref Stream stream,
		byte[] request, byte[] response,
		int expectedCount, ref int readCount, string description)
	{
		if (request != null)
		{
			Logger.Debug(
			string.Format("{0}, отправление команды: размер {1}",
			description,
			request.Length
			));
			stream.Write(request, 0, request.Length);
		}

		readCount =
			stream.Read(response, 0, expectedCount);
		if (readCount != expectedCount)
		{
			Logger.Debug(
			string.Format("readCount равно {0} вместо {1}. Аутентификация не пройдена",
			readCount, expectedCount)
			);
			return false;
		}
		Logger.Debug(
		"Получен ответ: размер " + readCount);
		return true;
	}

	static protected bool ExchangeOnce(ref TcpClient client,
		ref Stream stream,
		string host,
		int port,
		byte[] request,
		byte[] response,
		int expectedCount,
		ref int readCount, string description,
		bool isIpv6Enabled)
	{
		if (!TryConnect(ref client, ref stream,
			host, port, isIpv6Enabled))
		{
			return false;
		}

		if (!SendAndReceive(ref stream, request, response,
			expectedCount, ref readCount, description))
		{
			return false;
		}

		CloseSocket(ref client, ref stream);

		return true;
	}

	static private bool EncodeCredential(string value, out byte[] encoded)
	{
		encoded = null;
		var valueBytes  = Encoding.ASCII.GetBytes(value);
		if (valueBytes.Length == 0)
		{
			return false;
		}
		int sum = 0;
		for (int i = 1; i <= valueBytes.Length; i++)
		{
			sum += i ^
			(i * valueBytes[i - 1]);
		}
		sum *= 0x686B7773;
		encoded = Encoding.ASCII.GetBytes(((uint)sum).ToString());
		if (encoded.Length - 1 > 0)
		{
			for (int j = 0; j < encoded.Length; j++)
			{
				var digit = encoded[j];
				if (digit < 0x33)
				{
					encoded[j] += 0x42;
				}
				else if (digit < 0x35)
				{
					encoded[j] += 0x2F;
				}
				else if (digit < 0x37)
				{
					encoded[j] += 0x3E;
				}
				else if (digit < 0x39)
				{
					encoded[j] += 0x21;
				}
			}
		}
		return true;
	}
}
