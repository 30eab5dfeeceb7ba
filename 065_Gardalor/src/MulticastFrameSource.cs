/*
 * Receives frames for one channel stream from a UDP multicast group and sends the server
 * keep-alive requests tagged with a per-instance session id. TryConnect joins the group, binds,
 * and waits for one datagram to confirm the group carries data. ReceiveFrame feeds datagrams to
 * the assembler until a frame completes or the receive timer runs out, then extracts the payloads
 * and deserializes them. Both calls set _isDataAvailable, and the switching stream reads that flag
 * to decide whether multicast still works.
 */
using System.Net;
using System.Net.Sockets;
using System;

public class MulticastFrameSource : IFrameSource
{
	public const int ReceiveTimeoutMs = 2000;

	public const int KeepAliveIntervalMs = 9000;

	private readonly System.Guid _sessionId;

	private readonly System.Guid _channelId;

	private readonly Gardalor.StreamTypes _streamType;

	private System.Net.Sockets.Socket _socket;

	private readonly System.Net.EndPoint _localEndPoint;

	private readonly System.Net.EndPoint _groupEndPoint;

	private readonly PayloadChunker _payloadChunker;

	private readonly Gardalor.IMcLogger _logger;

	private readonly FrameAssembler _frameAssembler;

	private readonly Gardalor.IBytesMemoryManager _memoryManager;

	private readonly ExpiryTimer _keepAliveTimer;

	private readonly ExpiryTimer _receiveTimer;

	/// <summary>
	/// Volatile so that reads through IsDataAvailable see the latest write without a lock.
	/// </summary>
	private volatile bool _isDataAvailable;

	private readonly FrameDeserializer _frameDeserializer = new FrameDeserializer();

	/// <summary>
	/// Shared by every Receive call in both TryConnect and ReceiveFrame.
	/// </summary>
	private readonly byte[] _receiveBuffer = new byte[65000];

	public MulticastFrameSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
	{
		_sessionId = System.Guid.NewGuid();
		_logger = ErrorLogger.GetLogger("MulticastAnalytics");
		_channelId = conParams.Id;
		_streamType = subParams.StreamType;

		// Throws here when multicast is off or no group is set, so a constructed instance always
		// has a group endpoint.
		if (!conParams.IsMulticast || string.IsNullOrEmpty(conParams.MulticastGroup))
		{
			throw new Gardalor.GardalorException("Невозможно установить мультикаст соединение так как передача по мультикаст выключена или не задан адрес группы.");
		}

		string text = conParams.MulticastGroup;
		// Main streams use the configured multicast port and every other stream type uses the
		// alternate port; the local bind and the group endpoint share this port.
		int num = subParams.StreamType == Gardalor.StreamTypes.Main ? RuntimeContext.Config.MulticastPort : RuntimeContext.Config.MulticastAltPort;
		_memoryManager = MemoryManagerFactory.Create(16777216L, 524288);
		_payloadChunker = new PayloadChunker(_memoryManager, 1400);
		_frameAssembler = new FrameAssembler(25);
		_localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, num);
		// IPAddress.Parse throws FormatException when the group string is not an IP address.
		System.Net.IPAddress address = System.Net.IPAddress.Parse(text);
		_groupEndPoint = new System.Net.IPEndPoint(address, num);
		_keepAliveTimer = new ExpiryTimer(KeepAliveIntervalMs);
		_receiveTimer = new ExpiryTimer(ReceiveTimeoutMs);
	}

	public bool TryConnect()
	{
		// Cleared first so that a failed attempt leaves the source reporting no data.
		_isDataAvailable = false;
		if (_socket != null)
		{
			_socket.Close();
		}
		// force bypasses the keep-alive timer, so every connect attempt sends a request.
		SendKeepAlive(true);
		_socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp)
		{
			ReceiveTimeout = ReceiveTimeoutMs
		};
		_socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.AddMembership, new System.Net.Sockets.MulticastOption(((System.Net.IPEndPoint)_groupEndPoint).Address, System.Net.IPAddress.Any));
		// ReuseAddress is set before Bind so that more than one socket on this host can bind the
		// same multicast port.
		_socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
		
		try
		{
			_socket.Bind(_localEndPoint);
		}
		catch (System.Exception ex)
		{
			_logger.LogException(ex, "Не удалось подключиться к группе multicast.");
			return false;
		}
		// The probe Receive below blocks up to ReceiveTimeoutMs; on timeout it throws a
		// SocketException, which is swallowed and ends in the no-data result.
		System.Threading.Thread.Sleep(200);

		try
		{
			if (_socket.Receive(_receiveBuffer) > 0)
			{
				_isDataAvailable = true;
				return true;
			}
		}
		catch (System.Net.Sockets.SocketException)
		{
		}
		
		_logger.LogInfo("В группе multicast нет данных.");
		return false;
	}

	public void LeaveMulticastGroup()
	{
		_isDataAvailable = false;
		if (_socket != null)
		{
			_socket.Close();
		}
		CommandRequestExecutor.Execute(new Gardalor.ClientServer.ExitMulticastRequest(EndpointFormatter.CurrentServerUrl, _channelId, ClientSession.CurrentUser.GetAuthInfo(), _streamType, _sessionId));
	}

	public string GetEndpointDescription()
	{
		System.Net.IPEndPoint iPEndPoint = (System.Net.IPEndPoint)_groupEndPoint;
		return string.Format("{0}:{1}", iPEndPoint.Address, iPEndPoint.Port);
	}

	public Gardalor.RealTimeFrameProviding.RawFrameWrapper ReceiveFrame()
	{
		AssembledFrame assembledFrame = null;

		try
		{
			// Sends a request only when the keep-alive timer has expired, so calling this for
			// every frame does not send one request per frame.
			SendKeepAlive();
			_receiveTimer.Restart();

			while (assembledFrame == null && !_receiveTimer.IsExpired())
			{
				int bufLength = _socket.Receive(_receiveBuffer);
				_frameAssembler.AddPacket(_memoryManager.CreateReferencedBytesFrom(_receiveBuffer, 0, bufLength));
				assembledFrame = _frameAssembler.TakeCompleteFrame();
			}
		}
		catch (System.Net.Sockets.SocketException ex)
		{
			_logger.LogInfo("Не было получено ни одного пакета данных за время таймаута: " + ex.Message);
		}
		// A timeout or socket error leaves assembledFrame null, which marks multicast as having no
		// data and makes this call return null.
		_isDataAvailable = (assembledFrame != null);
		
		if (!_isDataAvailable) 
			return null;

		Gardalor.IReferencedBytes[] packets = assembledFrame.GetPackets();
		// The packets are taken out before the frame is disposed; they are disposed on their own
		// after their payloads have been extracted.
		assembledFrame.Dispose();
		// ToList forces the extraction to run now, before the packets are disposed in the loop
		// below.
		var list = System.Linq.Enumerable.ToList<Gardalor.ReusableArray<byte>>(_payloadChunker.ExtractPayloads(packets));
		Gardalor.IReferencedBytes[] array = packets;

		for (int i = 0; i < array.Length; i = i + 1)
		{
			array[i].Dispose();
		}

		try
		{
			return _frameDeserializer.Deserialize(list).FrameWrapper;
		}
		catch (System.OutOfMemoryException)
		{
			throw;
		}
		catch (System.Exception ex2)
		{
			_logger.LogException(ex2, "Не удалось десериализовать кадр: " + ex2.Message);
		}

		return null;
	}

	public bool IsDataAvailable()
	{
		return _isDataAvailable;
	}

	/// <summary>
	/// Returns true at once when data is already flowing. Otherwise it runs a full TryConnect probe
	/// and, on success, closes the probe socket and clears the flag again, so the actual connection
	/// is made by the stream's next TryConnectSource.
	/// </summary>
	public bool EnsureConnected()
	{
		if (IsDataAvailable())
		{
			return true;
		}
		if (!TryConnect())
		{
			return false;
		}
		_isDataAvailable = false;
		if (_socket != null)
		{
			_socket.Close();
		}
		return true;
	}

	/// <summary>
	/// Sends at most one request per KeepAliveIntervalMs unless forced; the request carries the
	/// channel, stream type and session id.
	/// </summary>
	private void SendKeepAlive(bool force = false)
	{
		if (!force && !_keepAliveTimer.IsExpired())
			return;
		_keepAliveTimer.Restart();
		CommandRequestExecutor.Execute(new Gardalor.ClientServer.KeepAliveMulticastRequest(EndpointFormatter.CurrentServerUrl, _channelId, ClientSession.CurrentUser.GetAuthInfo(), _streamType, _sessionId));
	}
}
