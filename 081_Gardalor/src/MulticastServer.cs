using System;
using System.Net;
using System.Net.Sockets;

using Gardalor.Config;

/// <summary>
/// MultiCast-сервер
/// </summary>
public class MulticastServer : ThreadedWorker
{
    /// <summary>
    /// Гуид Канала, который транслируем
    /// </summary>
    public System.Guid ChannelId { get; private set; }

    /// <summary>
    /// Точка multicast-соединения
    /// </summary>
    private readonly IPEndPoint _endPoint;

    /// <summary>
    /// Разбиение данных на датаграммы.
    /// </summary>
    private readonly DatagramPacketizer _packetizer;

    /// <summary>
    /// Сериализатор кадров.
    /// </summary>
    private readonly FrameSerializer _serializer;

    /// <summary>
    /// Время жизни MultiCast-пакетов в сети
    /// </summary>
    private const int MulticastTtl = 10;

    /// <summary>
    /// Получение типов потоков (видео, аудио)
    /// </summary>
    public Gardalor.StreamTypes StreamType { get { return _streamTypes; } }

    /// <summary>
    /// Тип получаемых потоков данных
    /// </summary>
    private readonly Gardalor.StreamTypes _streamTypes;

    /// <summary>
    /// Логгер
    /// </summary>
    private readonly Gardalor.IMcLogger _logger;

    //Рандомайзер задержки
    private readonly Random _random = new Random();

    //MultiCast-сокет
    private Socket _socket;

    //Поставщик видеопотоков
    private ChannelStreamMultiplexer _multiplexer;

    //Адрес сетевого интерфейса, на котором работает трансляция
    private readonly string _interfaceAddress;


    /// <summary>
    /// конструктор
    /// </summary>
    /// <param name="channelId">Идентификатор канала</param>
    /// <param name="name">Имя трансляции</param>
    /// <param name="address">MultiCast-адрес</param>
    /// <param name="port">MultiCast-порт</param>
    /// <param name="interfaceAddress">IPадрес сетевого интерфейса, на котором работает трансляция</param>
    /// <param name="streamTypes">Тип трансляции (видео, аудио)</param>
    public MulticastServer(System.Guid channelId, string name, string address, int port, string interfaceAddress, Gardalor.StreamTypes streamTypes) : base(name, Gardalor.Util.ThreadUtils.ThreadMaxStackSize, true)
    {
        // The logger is created first because every later step can throw and the name is fixed for
        // all instances.
        _logger = LoggerFactory.GetLogger("MulticastServer");
        _streamTypes = streamTypes;
        ChannelId = channelId;
        _interfaceAddress = interfaceAddress;

        //Точка multicast-соединения
        var endpointAddr = System.Net.IPAddress.Parse(address);

        // IPAddress.Parse throws FormatException on a malformed address, so a bad multicast
        // address fails construction before any socket exists.
        _endPoint = new System.Net.IPEndPoint(endpointAddr, port);

        //Пул кэша
        Gardalor.IBytesMemoryManager c3 = BytesMemoryManagerFactory.Create(16 * 1024 * 1024, 512*1024);

        // Each serialized frame is cut into datagrams of at most 1400 bytes, so a 4200-byte frame
        // goes out as three sends.
        _packetizer = new DatagramPacketizer(c3, 1400);
        _serializer =
            new FrameSerializer();

        //Создание сборки MultiCast
        JoinMulticastGroup();
    }


    /// <summary>
    /// Создание сборки MultiCast
    /// </summary>
    public void JoinMulticastGroup()
    {
        //Создание MultiCast-сокета
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        //Установка параметров MultiCast-сокета
        _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
            new MulticastOption(_endPoint.Address, IPAddress.Parse(_interfaceAddress)));
        _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface,
            IPAddress.Parse(_interfaceAddress).GetAddressBytes());

        // A TTL of 10 lets packets cross up to ten routers before they are dropped.
        _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, MulticastTtl);
    }


    public override void OnStart()
    {
        try
        {
            //Добавляем канал
            var channel = ServerContext.GetServerRealTimeCameraChannel(ChannelId);
            // A fresh multiplexer is built on every start, so a restart never reuses streams from
            // an earlier run.
            _multiplexer = new ChannelStreamMultiplexer();

            var vType = _streamTypes.ToVideoChannelStreamType();
            var sType = _streamTypes.ToSoundChannelStreamType();

            _multiplexer.AttachStream(channel, vType);
            // Sound is attached only when the channel's definition has it switched on, even if the
            // requested stream types include sound.
            if (channel.ChDef.IsSoundOn)
            {
                _multiplexer.AttachStream(channel, sType);
            }

            // The worker thread starts only after both streams are attached, so SendFrames never
            // sees a null multiplexer.
            base.OnStart();
            _logger.LogInfo($"Multicast трансляция на {_endPoint.Address}:{_endPoint.Port} запущена. Id канала {ChannelId}");
        }
        //Пробрасываем OutOfMemory
        catch (OutOfMemoryException)
        {
            // Out-of-memory is rethrown unchanged so it is not hidden inside a Gardalor exception.
            throw;
        }
        //Для любых других ошибок создаем Gardalor-исключение и пробрасываем дальше
        catch (Exception ex)
        {
            throw new Gardalor.GardalorException($"Не удалось запустить multicast-трансляцию на интерфейсе {_interfaceAddress}. Id канала: {ChannelId}",ex);
        }
    }


    //Закрытие мультикаст-соединения
    public override void OnStop()
    {
        // The worker is stopped before the socket is closed, so no send runs against a closed
        // socket.
        base.OnStop();
        try
        {
            // A failure while closing is only logged, so stopping never throws from here.
            _socket.Close();
        }
        catch(Exception ex) { ErrorLogger.Log(this, ex, "Не удалось закрыть соединение с группой "+_endPoint); }
    }


    //Трансляция кадров в сеть
    protected override void SendFrames()
    {
        //Получение очереди с пачками кадров.
        var cQueue = _multiplexer.GetFrames();

            foreach (var frame in cQueue)
            {
                var serialized = _serializer.Serialize(frame);
                var dgrams = _packetizer.Split(serialized);

                try
                {
                    // Datagrams of one frame are sent in order; if a send throws, the rest of that
                    // frame is dropped.
                    for (int i = 0; i < dgrams.Count; i++)
                        _socket.SendTo(dgrams[i].Buffer, dgrams[i].Offset, dgrams[i].Length, SocketFlags.None, _endPoint);
                }
                finally
                {
                    // Datagrams are always disposed, even when a send fails, so their pooled
                    // buffers go back to the memory manager.
                    for (int i = 0; i < dgrams.Count; i++) dgrams[i].Dispose();
                }
            }

        // With no frames the thread sleeps a random 0 to 9 ms instead of spinning; the TTL
        // constant only sets the upper bound.
        if (cQueue.Count == 0)
            System.Threading.Thread.Sleep(_random.Next(MulticastTtl));
    }
}
