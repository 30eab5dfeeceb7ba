/*
 * Receives frames for one channel sub-stream from a UDP multicast group and keeps the server
 * informed with keep-alive and exit requests. Initialize must run before IsAvailable or
 * GetEndpointString, because it sets the local and group endpoints they use. IsAvailable opens a
 * fresh socket, joins the group and waits for one datagram. ReceiveFrame then reads datagrams into
 * a PacketBuffer until a packet group is complete, splits that group into fragments and
 * deserializes a frame. The _isReceiving flag is set by both methods; CanContinue reports it, and
 * HasNextFrame checks it before probing again.
 */
namespace Gardalor.RealTimeFrameProviding
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Linq;
	using global::System.Net;
	using global::System.Net.Sockets;
	using global::System.Threading;
	using Gardalor;
	using Gardalor.ClientServer;
	using Gardalor.Config;
	using Gardalor.Frames.Sound;
	using Gardalor.Frames.Video;
	using Gardalor.Util.Memory;

	public class MulticastConnection : IFrameSource
	{
		/// <summary>
		/// Serves both as the socket receive timeout and as the deadline for one ReceiveFrame call.
		/// </summary>
		public const int ReceiveTimeoutMs = 2000;
		/// <summary>
		/// ReceiveFrame sends a keep-alive only after this interval has passed since the last one,
		/// while IsAvailable always sends one.
		/// </summary>
		public const int KeepAliveIntervalMs = 9000;

		/// <summary>
		/// Created new for each instance and sent in every keep-alive and exit request.
		/// </summary>
		private readonly Guid _connectionId;

		private readonly Guid _channelId;

		private readonly StreamTypes _streamType;

		private Socket _socket;

		private EndPoint _localEndPoint;

		private EndPoint _groupEndPoint;

		private readonly FrameHeaderParser _headerParser;

		private readonly IMcLogger _logger;

		private readonly PacketBuffer _packetBuffer;

		private readonly IBytesMemoryManager _memoryManager;

		private IMultiServerConfigReader _multiServerConfigReader;

		private readonly OperationTimeout _keepAliveTimeout;

		private readonly OperationTimeout _receiveTimeout;

		private readonly ConnectionParameters _conParams;

		private readonly SubStreamParameters _subParams;

		/// <summary>
		/// True only after the last IsAvailable or ReceiveFrame got data; IsAvailable and Start
		/// clear it before doing anything else.
		/// </summary>
		private volatile bool _isReceiving;

		private readonly FrameDeserializer _deserializer = new FrameDeserializer();

		/// <summary>
		/// IsAvailable throws away the datagram it reads here, while ReceiveFrame copies each
		/// datagram out through the memory manager before the next receive overwrites it.
		/// </summary>
		private readonly byte[] _receiveBuffer = new byte[65000];

		public MulticastConnection(ConnectionParameters conParams, SubStreamParameters subParams)
		{
			_conParams = conParams;
			_subParams = subParams;
			_connectionId = Guid.NewGuid();
			_logger = ErrorReporter.GetLogger("MulticastAnalytics");
			_channelId = conParams.Id;
			_streamType = subParams.StreamType;
			// Rejects the parameters before any buffer is allocated if multicast is off or no
			// group address is set.
			if (!conParams.IsMulticast || string.IsNullOrEmpty(conParams.MulticastGroup))
			{
				throw new GardalorException("Невозможно установить мультикаст соединение так как передача по мультикаст выключена или не задан адрес группы.");
			}
			_memoryManager = BytesMemoryManagerFactory.Create(16777216L, 524288);
			_headerParser = new FrameHeaderParser(_memoryManager, 1400);
			_packetBuffer = new PacketBuffer(25);
			_keepAliveTimeout = new OperationTimeout(KeepAliveIntervalMs);
			_receiveTimeout = new OperationTimeout(ReceiveTimeoutMs);
		}

		public bool IsAvailable()
		{
			_isReceiving = false;
			if (_socket != null)
			{
				_socket.Close();
			}
			// Sends a keep-alive without waiting for the interval; if no server is found for the
			// channel, nothing is sent and the join still goes ahead.
			SendKeepAlive(true);
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
			{
				ReceiveTimeout = ReceiveTimeoutMs
			};
			// Joins the group on any local interface; this option and the next are set outside the
			// try, so their exceptions reach the caller.
			_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(((IPEndPoint)_groupEndPoint).Address, IPAddress.Any));
			_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, optionValue: true);
			try
			{
				_socket.Bind(_localEndPoint);
			}
			catch (Exception e)
			{
				_logger.LogException(e, "Не удалось подключиться к группе multicast.");
				return false;
			}
			// Short pause after binding, before the single probe receive, which then blocks for at
			// most ReceiveTimeoutMs.
			Thread.Sleep(200);
			try
			{
				// A receive timeout raises SocketException, which is swallowed, so an empty group
				// logs a message and returns false.
				if (_socket.Receive(_receiveBuffer) > 0)
				{
					_isReceiving = true;
					return true;
				}
			}
			catch (SocketException)
			{
			}
			_logger.LogInfo("В группе multicast нет данных.");
			return false;
		}

		/// <summary>
		/// Closes the socket and, if a server is known for the channel, sends an exit request for
		/// this connection id; it opens nothing.
		/// </summary>
		public void Start()
		{
			_isReceiving = false;
			if (_socket != null)
			{
				_socket.Close();
			}
			if (TryGetServerAddress(out string ipPortString))
			{
				ExitMulticastRequest request = new ExitMulticastRequest(ipPortString, _channelId, NetworkProtocolProvider.CurrentUser.GetAuthInfo(), _streamType, _connectionId);
				ServerRequestExecutor.ExecuteCommand(request);
			}
		}

		public string GetEndpointString()
		{
			IPEndPoint iPEndPoint = (IPEndPoint)_groupEndPoint;
			return $"{iPEndPoint.Address}:{iPEndPoint.Port}";
		}

		public RawFrameWrapper ReceiveFrame()
		{
			PacketGroup packetGroup = null;
			try
			{
				// Throttled keep-alive, sent at most once per KeepAliveIntervalMs across calls.
				SendKeepAlive();
				_receiveTimeout.Restart();
				// Reads whole datagrams until PacketBuffer reports a complete group or the
				// deadline passes; datagrams already added stay in _packetBuffer across calls.
				while (packetGroup == null && !_receiveTimeout.IsExpired())
				{
					int received = _socket.Receive(_receiveBuffer);
					_packetBuffer.AddPacket(_memoryManager.CreateReferencedBytesFrom(_receiveBuffer, 0, received));
					packetGroup = _packetBuffer.TakeFirstComplete();
				}
			}
			catch (SocketException ex)
			{
				_logger.LogInfo("Не было получено ни одного пакета данных за время таймаута: " + ex.Message);
			}
			// A timeout leaves packetGroup null, so the method returns null and CanContinue turns
			// false; a deserialization failure further down still leaves the flag true.
			_isReceiving = packetGroup != null;
			if (!_isReceiving)
			{
				return null;
			}
			// The parts are copied before the group is disposed, and ToList runs SplitFragments to
			// the end before the loop below disposes the copies.
			IReferencedBytes[] bytes = packetGroup.CopyParts();
			packetGroup.Dispose();
			List<ReusableArray<byte>> fragments = _headerParser.SplitFragments(bytes).ToList();
			foreach (IReferencedBytes v in bytes)
			{
				v.Dispose();
			}
			// An out-of-memory error propagates; any other deserialization error is logged and the
			// frame is skipped with a null result.
			try
			{
				return _deserializer.Deserialize(fragments).FrameWrapper;
			}
			catch (OutOfMemoryException)
			{
				throw;
			}
			catch (Exception x)
			{
				_logger.LogException(x, "Не удалось десериализовать кадр: " + x.Message);
				return null;
			}
		}

		public bool CanContinue()
		{
			return _isReceiving;
		}

		/// <summary>
		/// Probes only when not already receiving; a successful probe closes its socket again and
		/// clears the flag, so the connection is later opened afresh through IsAvailable.
		/// </summary>
		public bool HasNextFrame()
		{
			if (CanContinue())
			{
				return true;
			}
			if (!IsAvailable())
			{
				return false;
			}
			_isReceiving = false;
			if (_socket != null)
			{
				_socket.Close();
			}
			return true;
		}

		internal void Initialize(int multicastPort, int multicastAltPort, IMultiServerConfigReader multiServerConfigReader)
		{
			int port = ((_subParams.StreamType == StreamTypes.Primary) ? multicastPort : multicastAltPort);
			IPAddress address = IPAddress.Parse(_conParams.MulticastGroup);
			_localEndPoint = new IPEndPoint(IPAddress.Any, port);
			_groupEndPoint = new IPEndPoint(address, port);
			_multiServerConfigReader = multiServerConfigReader;
		}

		private void SendKeepAlive(bool b = false)
		{
			// The interval restarts even when no server address is found, so a failed lookup is
			// retried only after the next interval.
			if (b || _keepAliveTimeout.IsExpired())
			{
				_keepAliveTimeout.Restart();
				if (TryGetServerAddress(out string ipPortString))
				{
					KeepAliveMulticastRequest request = new KeepAliveMulticastRequest(ipPortString, _channelId, NetworkProtocolProvider.CurrentUser.GetAuthInfo(), _streamType, _connectionId);
					ServerRequestExecutor.ExecuteCommand(request);
				}
			}
		}

		/// <summary>
		/// Returns false with an empty string when the channel has no server or the lookup throws;
		/// callers then skip their request.
		/// </summary>
		private bool TryGetServerAddress(out string b)
		{
			b = string.Empty;
			try
			{
				SecServer secServer = _multiServerConfigReader.FindServerByChannel(_channelId);
				if (secServer == null)
				{
					return false;
				}
				b = secServer.GetServerUrl();
				return true;
			}
			catch (Exception x)
			{
				_logger.LogException(x, $"Cannot find server for multicast request (channelId: {_channelId}");
				return false;
			}
		}
	}
}
