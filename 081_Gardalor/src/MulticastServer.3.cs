using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Запуск потока с камеры в multicast
/// </summary>
public class MulticastServer : MulticastServerBase
{
	/// <summary>
	/// Информация о хосте сервера
	/// </summary>
	private readonly IPEndPoint _endPointSettings;

	/// <summary>
	/// Разбивает сериализованные кадры на пакеты для отправки
	/// </summary>
	private readonly FramePacker _genericPayloadHeaderMarshaler;

	/// <summary>
	/// Сериализатор
	/// </summary>
	private readonly MultiplexedFrameEncoder _serializer;

	/// <summary>
	/// Used both as the multicast TTL (hop limit 10) and as the upper bound of the idle sleep in
	/// SendPendingFrames, so changing it affects both.
	/// </summary>
	private const int DelayCoef = 10;

	/// <summary>
	/// Тип транслируемого потока
	/// </summary>
	private readonly StreamTypes _streamType;
	private readonly IMcLogger _logger;
	private Socket _socket;

	/// <summary>
	/// Набор потоков канала, из которого забираются кадры
	/// </summary>
	private MultiplexedStreamSet _snapshot;

	/// <summary>
	/// Получает идентификатор канала
	/// </summary>
	public Guid ChannelId { get; private set; }

	/// <summary>
	/// Фильтруемый локальный сетевой интерфейс
	/// </summary>
	private readonly string _localAddress;

	/// <summary>
	/// Получает тип транслируемого потока
	/// </summary>
	public StreamTypes StreamType
	{
		get { return _streamType; }
	}

	private readonly Random _random = new Random();

	/// <summary>
	/// Трансляция с камеры
	/// </summary>
	/// <param name="id">Id потока</param>
	/// <param name="transportId">ID транспорта</param>
	/// <param name="multicastAddress">Адрес группы multicast</param>
	/// <param name="port">Порт</param>
	/// <param name="localAddress">Фильтруемый локальный сетевой интерфейс</param>
	/// <param name="streamType">Тип потока</param>
	public MulticastServer(Guid id, string transportId, string multicastAddress, int port,
		string localAddress, StreamTypes streamType)
		: base(transportId, DefaultSettingsProvider.GetInstance().GetSecureBehaviourInfoFactory().CreateNoSecureInfo(), true)
	{
		_logger = LoggerFactory.GetLogger("MulticastServer");
		_streamType = streamType;
		ChannelId = id;
		_localAddress = localAddress;
		var multicastAddressParsed = IPAddress.Parse(multicastAddress);
		_endPointSettings = new IPEndPoint(multicastAddressParsed, port);

		// Pool sizes are 16 MiB total with 512 KiB blocks; every serialized frame and packet is
		// rented from this pool.
		var bytesMemoryManager = BytesMemoryManagerFactory.Get(16 * 1024 * 1024, 512 * 1024);
		// 1400-byte packets keep each datagram under a typical 1500-byte Ethernet MTU once IP and
		// UDP headers are added, so they are not fragmented.
		_genericPayloadHeaderMarshaler = new FramePacker(bytesMemoryManager, 1400);
		_serializer = new MultiplexedFrameEncoder();

		// The group is joined in the constructor, so an unparsable local or multicast address
		// fails here, before StartStreaming is ever called.
		CreateSocket();
	}

	/// <summary>
	/// Подключиться к группе multicast
	/// </summary>
	public void CreateSocket()
	{
		_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		// В метод JoinMulticastGroup реализованный в .Net Framework 4.0 непонятно зачем отправляется
		// сообщение "is leave" (версия в dotnetframework 4.5 отличается, поэтому используется SetSocketOption)
		_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
			new MulticastOption(_endPointSettings.Address, IPAddress.Parse(_localAddress)));
		// The TTL is the number of router hops multicast packets may cross; here it is 10.
		_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, DelayCoef);
	}

	public override void StartStreaming()
	{
		try
		{
			var channel = GatewayResolverFactory.GetServerRealTimeCameraChannel(ChannelId);
			_snapshot = new MultiplexedStreamSet();
			// Streams default to the secondary pair; only StreamTypes.Primary switches to the
			// primary pair.
			var vStreamType = ChannelStreamTypes.Secondary;
			var aStreamType = ChannelStreamTypes.SecondaryAudio;

			if (_streamType == StreamTypes.Primary)
			{
				vStreamType = ChannelStreamTypes.Primary;
				aStreamType = ChannelStreamTypes.PrimaryAudio;
			}

			_snapshot.AttachStream(channel, vStreamType);
			// Audio is attached only when sound is enabled for the channel, so frames may be
			// video-only.
			if (channel.ChDef.IsSoundOn)
				_snapshot.AttachStream(channel, aStreamType);

			// Streams must be attached before the base loop starts, because SendPendingFrames
			// reads _snapshot without a null check.
			base.StartStreaming();
			_logger.LogInfo(string.Format("Multicast трансляция на {0}:{1} запущена. Id канала {2}", _endPointSettings.Address, _endPointSettings.Port, ChannelId));
		}
		catch (OutOfMemoryException)
		{
			// Out-of-memory is rethrown as is, so it is not wrapped in a GardalorException like
			// other startup failures.
			throw;
		}	
		catch (Exception e)
		{
			throw new GardalorException(
				string.Format("Не удалось запустить multicast-трансляцию на интерфейсе {0}. Id канала: {1}",
					_localAddress, ChannelId), e);
		}
	}

	public override void StopStreaming()
	{
		// The base loop is stopped before the socket is closed, so SendTo is not called on a
		// closed socket by the next send pass.
		base.StopStreaming();
		try
		{
			_socket.Close();
		}
		catch (Exception e)
		{
			ErrorLogger.CoversException(this, e, "Не удалось закрыть соединение с группой " + _endPointSettings);
		}
	}

	/// <summary>
	/// Передать кадры в multicast
	/// </summary>
	protected override void SendPendingFrames()
	{
		var frames = _snapshot.GetFrames();
		foreach (var frame in frames)
		{
			var usedRentReusableBytes = _serializer.Serialize(frame);
			var sendDataQueue = _genericPayloadHeaderMarshaler.SplitBuffer(usedRentReusableBytes);
			try
			{
				for (var i = 0; i < sendDataQueue.Count; i++)
				{
					_socket.SendTo(sendDataQueue[i].Buffer, sendDataQueue[i].Offset, sendDataQueue[i].Length,
						SocketFlags.None, _endPointSettings);
				}
			}
			finally
			{
				// Packets go back to the pool even when SendTo throws; otherwise the pool would
				// leak on every failed frame.
				for (var i = 0; i < sendDataQueue.Count; i++)
				{
					sendDataQueue[i].Dispose();
				}
			}
		}
		// When no frames are ready, sleeps 0–9 ms so that polling does not spin the CPU.
		if (frames.Count == 0)
			Thread.Sleep(_random.Next(DelayCoef));
	}
}
