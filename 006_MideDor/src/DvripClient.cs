/*
 * Speaks a framed request/response protocol, with ASCII JSON-style text after a binary header, to
 * a device over TCP and uses it to open a live media stream. DvripClient turns a command number
 * and a text payload into a header plus payload, writes it to a NetworkStream, then reads a
 * header-prefixed reply and rejects any reply whose Ret code is not Success. DvripSession drives
 * two such clients: it connects a command socket, logs in to get a session ID and keep-alive
 * interval, then opens a media socket, claims the stream there and starts it on the command
 * socket. Start must run before MediaStream or KeepAliveIfDue is used.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Exceptions;
using Basic.Extensions;
using Basic.Network;
using Basic.Utils.Structure;

internal class DvripClient
{
	protected enum ResponseCode
	{
		Success = 100,
		InvalidLogin = 205,
		InvalidPassword = 203
	}

	/// <summary>
	/// Shared by outgoing and incoming packets and grown only when needed, so a chunk returned by
	/// BuildPacket is overwritten by the next build or read on this client.
	/// </summary>
	protected byte[] PacketBuffer;

	protected readonly NetworkStream Connection;

	private int sessionId;


	public int SessionId
	{
		get
		{
			return sessionId;
		}

		set
		{
			sessionId = value;
		}
	}

	private readonly StructureSerializer<CameraRawFrameHeader> HeaderSerializer = new StructureSerializer<CameraRawFrameHeader>();

	protected readonly StructureDeserializer<CameraRawFrameHeader> HeaderDeserializer = new StructureDeserializer<CameraRawFrameHeader>();

	/// <summary>
	/// Lazily takes the first run of digits after the first "Ret", so a reply containing "Ret" :
	/// 100 yields 100.
	/// </summary>
	private readonly Regex RetCodeRegex = new Regex("Ret.*?(?<retCode>\\d+)");

	public DvripClient(NetworkStream stream, int sessionId = 0)
	{
		Connection = stream;
		PacketBuffer = new byte[HeaderDeserializer.UnmanagedSize];
		SessionId = sessionId;
	}

	/// <summary>
	/// Codes 205 and 203 become UnauthorizedException, 100 passes, and any other number or a
	/// missing Ret field becomes ProtocolValidationException.
	/// </summary>
	protected void ValidateResponse(string response)
	{
		Match match = RetCodeRegex.Match(response);
		if (!match.Success)
		{
			throw new ProtocolValidationException(string.Format("Не удалось найте поле \"Ret\" в ответе: {0}", response));
		}
		ResponseCode code = (ResponseCode)int.Parse(match.Groups["retCode"].Value);
		if (code == ResponseCode.InvalidLogin || code == ResponseCode.InvalidPassword)
		{
			throw new UnauthorizedException();
		}
		if (code != ResponseCode.Success)
		{
			throw new ProtocolValidationException(string.Format("Устройство ответило кодом ошибки: {0}", code));
		}
	}

	/// <summary>
	/// The current SessionId goes into the header, so packets built after a login carry the
	/// device's session ID rather than 0.
	/// </summary>
	protected ByteDataChunk BuildPacket(int command, string payload)
	{
		CameraRawFrameHeader header;
		header.ValueA = 0xff;
		header.ValueB = SessionId;
		header.ValueC = 0;
		header.ShortA = 0;
		header.ShortB = (ushort)command;
		byte[] payloadBytes = Encoding.ASCII.GetBytes(payload);
		header.ValueD = payloadBytes.Length;
		// With a 20-character payload the packet is the header size plus 20 bytes, and the buffer
		// grows only if it is shorter than that.
		int totalLength = payloadBytes.Length + HeaderSerializer.UnmanagedSize;
		if (PacketBuffer.Length < totalLength)
		{
			PacketBuffer = new byte[totalLength];
		}
		int headerLength = HeaderSerializer.Serialize(PacketBuffer, header);
		Buffer.BlockCopy(payloadBytes, 0, PacketBuffer, headerLength, payloadBytes.Length);
		return new ByteDataChunk(PacketBuffer, 0, totalLength);
	}

	public void SendCommand(int command, string payload)
	{
		StreamHelper.WriteBytes(Connection, BuildPacket(command, payload));
	}

	public string ReadResponse()
	{
		// Reads exactly one header first, because the header's ValueD gives the payload length to
		// read next.
		StreamHelper.ReadFully(Connection, PacketBuffer, 0, HeaderDeserializer.UnmanagedSize);
		CameraRawFrameHeader header = HeaderDeserializer.Deserialize(PacketBuffer);
		// Replies must carry 0x1ff here, while BuildPacket sends 0xff in the same field.
		if (header.ValueA != 0x1ff)
		{
			throw new ProtocolValidationException("Получен неверный заголовок от устройства");
		}
		// A negative length is rejected before it can reach the buffer allocation or the read.
		if (header.ValueD < 0)
		{
			throw new ProtocolValidationException("Получен неверный размер пакета");
		}
		if (PacketBuffer.Length < header.ValueD)
		{
			PacketBuffer = new byte[header.ValueD];
		}
		StreamHelper.ReadFully(Connection, PacketBuffer, 0, header.ValueD);
		string response = Encoding.ASCII.GetString(PacketBuffer, 0, header.ValueD);
		ValidateResponse(response);
		return response;
	}
}

internal class DvripSession
{
	protected readonly ConnectionParameters ConnectionParameters;

	protected readonly SubStreamParameters SubStreamParameters;

	protected TcpClient MainClient;

	protected TcpClient MediaClient;

	protected DvripClient CommandChannel;

	protected int SessionId;

	protected int KeepAliveIntervalMs;

	protected int? LastKeepAliveTick;

	public DvripSession(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
	{
		ConnectionParameters = connectionParameters;
		SubStreamParameters = subStreamParameters;
	}

	public NetworkStream MediaStream
	{
		get
		{
			return MediaClient.GetStream();
		}
	}

	/// <summary>
	/// Both sockets use the same address and the same port, taken from the external port table
	/// entry keyed 34567.
	/// </summary>
	protected TcpClient CreateConnection()
	{
		int port = ConnectionParameters.ExternalNetworkPortStorage[34567].PortValue;
		TcpClient client = SocketFactory.CreateClient(ConnectionParameters.IsNarrow, ConnectionParameters.IsIpv6Enabled);
		client.Connect(ConnectionHelper.GetIpAddress(ConnectionParameters), port);
		return client;
	}

	/// <summary>
	/// Order matters: login on the first socket supplies the SessionId that the media channel's
	/// headers and the claim text both need.
	/// </summary>
	public virtual void Start()
	{
		MainClient = CreateConnection();
		NetworkStream mainStream = MainClient.GetStream();
		CommandChannel = new DvripClient(mainStream, 0);
		Login();
		SendKeepAlive();
		MediaClient = CreateConnection();
		// Unlike CommandChannel, this client is created with the session ID already known.
		DvripClient mediaChannel = new DvripClient(MediaStream, SessionId);
		// Any nonzero StreamType selects "Extra1", and 0 selects "Main".
		string streamType = (SubStreamParameters.StreamType != 0) ? "Extra1" : "Main";
		int channel = ConnectionHelper.GetChannelNumberThatStartsFromZero(ConnectionParameters);
		string claimRequest = string.Format("{{ \"Name\" : \"OPMonitor\", \"OPMonitor\" : {{ \"Action\" : \"{0}\", \"Parameter\" : {{ ", new object[1]
		{
"Claim"
		});
		claimRequest = claimRequest + "\"Channel\" : " + channel + ", \"CombinMode\" : \"NONE\", \"StreamType\" : \"" + streamType + "\", \"TransMode\" : \"TCP\"";
		// ToString("X") gives no padding, so session 26 is written as 0x1A here but as 0x0000001A
		// in the keep-alive request.
		claimRequest = claimRequest + " } }, \"SessionID\" : \"0x" + SessionId.ToString("X") + "\" }\n";
		mediaChannel.SendCommand(1413, claimRequest);
		mediaChannel.ReadResponse();
		string startRequest = string.Format("{{ \"Name\" : \"OPMonitor\", \"OPMonitor\" : {{ \"Action\" : \"{0}\", \"Parameter\" : {{ ", new object[1]
		{
"Start"
		});
		startRequest = startRequest + "\"Channel\" : " + channel + ", \"CombinMode\" : \"NONE\", \"StreamType\" : \"" + streamType + "\", \"TransMode\" : \"TCP\"";
		startRequest = startRequest + " } }, \"SessionID\" : \"0x" + SessionId.ToString("X") + "\" }\n";
		CommandChannel.SendCommand(1410, startRequest);
		CommandChannel.ReadResponse();
	}

	protected void Login()
	{
		string request = string.Format("{{ \"EncryptType\" : \"MD5\", \"LoginType\" : \"DVRIP-Web\", \"PassWord\" : \"{0}\", \"UserName\" : \"{1}\" }}\n", AlphanumericKeyGenerator.ConvertHexToAlphanumericKey(ConnectionParameters.Password), ConnectionParameters.Login);
		CommandChannel.SendCommand(1000, request);
		string response = CommandChannel.ReadResponse();
		// Expects AliveInterval to come before SessionID in the reply; otherwise the match fails
		// and the login is rejected.
		Match match = Regex.Match(response, "AliveInterval.*?(?<keepAliveInterval>\\d+).*?SessionID.*?0x(?<sessionId>\\w+)");
		if (!match.Success)
		{
			throw new ProtocolValidationException("Не удалось разобрать сообщение от устройства: " + response);
		}
		// Parsed as hex, so "0x0000001A" yields 26, which is copied into CommandChannel so its
		// later headers carry it.
		SessionId = int.Parse(match.Groups["sessionId"].Value, System.Globalization.NumberStyles.HexNumber);
		CommandChannel.SessionId = SessionId;
		// The device gives the interval in seconds, so 20 becomes 20000 ms.
		KeepAliveIntervalMs = int.Parse(match.Groups["keepAliveInterval"].Value) * 1000;
	}

	protected void SendKeepAlive()
	{
		string request = string.Format("{{ \"Name\" : \"KeepAlive\", \"SessionID\" : \"0x{0:X8}\" }}\n", SessionId);
		CommandChannel.SendCommand(1006, request);
		CommandChannel.ReadResponse();
	}

	/// <summary>
	/// LastKeepAliveTick starts as null and is passed by reference so IntervalTimer can keep it
	/// between calls.
	/// </summary>
	public void KeepAliveIfDue()
	{
		if (IntervalTimer.HasTimedOut(ref LastKeepAliveTick, (double)KeepAliveIntervalMs, false))
		{
			SendKeepAlive();
		}
	}

	public void Close()
	{
		// Null checks let Close run after a Start that failed before one or both sockets were
		// created.
		if (MainClient != null)
		{
			SocketCloser.ReleaseClient(MainClient);
		}
		if (MediaClient != null)
		{
			SocketCloser.ReleaseClient(MediaClient);
		}
	}
}
