using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;

#region Вспомогательный класс
// класс, который позволяет сообщить состояние сигнала с аналоговой камеры
internal class ChannelStatusEventArgs : EventArgs
{
    public ChannelStatusEventArgs(int channelId, bool isConnected)
    {
        ChannelId = channelId;
        IsConnected = isConnected;
    }

    public int ChannelId { get; private set; }
    public bool IsConnected { get; private set; }
}
#endregion

/// <summary>
/// Поток канала устройства с отслеживанием состояния сигнала аналоговой камеры.
/// </summary>
public class analogStatusSO : PsiaStreamProvider
{
    #region Внутренние объекты
    // разделяемый объект проверки состояния сигнала с аналоговых камер
    private class AlalogStatusChekerSharedObject : SharedObject<CameraStatusSource>
    {
    }
    #endregion

    #region Внутренние переменные
    private CameraStatusSource _analogStatusSO;
    protected int channelIndex;
    // последнее известное состояние сигнала
    private bool? _lastConnectionState;
    private List<ChannelReference> _AllAnalogChannels;
    #endregion
    #region Конструктор
    /// <summary>
    /// Создает поток для канала из <see cref="conParams" />.
    /// </summary>
    /// <param name="conParams">The con parameters.</param>
    /// <param name="subParams">The sub parameters.</param>
    public analogStatusSO(ConnectionParameters conParams, SubStreamParameters subParams) :
    base(conParams, subParams)
    {
        // ChannelNum is 1-based, so channel 1 maps to index 0; the stream URI picks entries from
        // this index.
        channelIndex = conParams.ChannelNum - 1;
        StreamOptions4._5xndshRV6blaF1pobmbveaWsoqh(false);
    }
    #endregion
    #region Переопределяемые методы

    /// <summary>
    /// Tries the connect.
    /// Создать объекты, необходимые для CreateStreams.
    /// Called when [create object].
    /// </summary>
    /// <param name="b">The token.</param>
    protected override bool TryResolveChannel(System.Threading.CancellationToken b)
    {
        // Cleared on every reconnect so the first status report after it always raises an event,
        // even if it matches the state before the disconnect.
        _lastConnectionState = null;
        VideoLossEventConfigurator c = new VideoLossEventConfigurator(conParams);
        //проверка
        if (c.TryConfigureVideoLossEvents())
        {
            // One status source is shared per device address, so all channels of a recorder poll
            // together; Close returns it under the same key.
            _analogStatusSO = SharedObject<CameraStatusSource>.Get(conParams.Address, CreateStatusSource);
            if (_analogStatusSO != null)
            {
                // Only subscribed when video loss events could be configured; otherwise
                // _analogStatusSO stays as it was and no signal events are raised.
                _analogStatusSO._Bv5HAtzFloaBC1qkL75vcELvaoI += OnChannelStatusChanged;
            }
        }
        // The client and channel list are built before the base call, because the stream URI
        // override reads _AllAnalogChannels.
        StreamClient = CreateStreamClient();
        _AllAnalogChannels = StreamClient.GetStreamingChannels();

        return base.TryResolveChannel(b);
    }

    /// <summary>
    /// Disconnects.
    /// Отключиться от камеры. Called when [free object].
    /// </summary>
    protected override void Close()
    { 
        if (_analogStatusSO != null)
        {
            _analogStatusSO._Bv5HAtzFloaBC1qkL75vcELvaoI -= OnChannelStatusChanged;
            // Returned only when Get handed out a source, under the same address key.
            SharedObject<CameraStatusSource>.Return(conParams.Address);
            _analogStatusSO = null;
        }

        base.Close();
    }

    /// <summary>
    /// Gets the type of the data.
    /// При подключении по RTSP устанавливает тип соединения. TCP или UDP.
    /// </summary>
    /// <returns>Тип соединения.</returns>
    protected override Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType GetNetworkStreamType()
    {
        return Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.TCP;
    }

    /// <summary>
    /// Gets the stream URI for specified parameters.
    /// Возвращает URL.
    /// </summary>
    /// <returns>URL for stream.</returns>
    protected override string _Wo9D6XDf3P2ISebiqIAvkINo2SkA()
    {
        if(subParams.StreamType == Gardalor.StreamTypes.Primary)
        { 
            if (_AllAnalogChannels.Count > 0)
            {
                // The device lists two streams per analog channel, main then sub. Example:
                // channelIndex 2 gives entry 4 for the primary stream.
                int chanID = 2 * channelIndex;
                // A negative value comes from ChannelNum 0; an index past the list means the
                // device reports fewer channels than configured.
                if (chanID >= _AllAnalogChannels.Count || chanID < 0)
                {
                    Logger.Log(String.Format("Неверный номер канала: {0}", chanID));
                    return null;
                }
                ChannelInfo = _AllAnalogChannels[chanID];
                _kuSsGUixflv8faQWPtOXR8iEayb = ChannelInfo.ChannelNumber;
            }
        }
        else
        {
            if (subParams.StreamType == Gardalor.StreamTypes.Additional && _AllAnalogChannels.Count > 1)
            {
                // The sub stream is the odd entry next to the main one. Example: channelIndex 2
                // gives entry 5.
                int chanID = 2 * channelIndex + 1;
                if (chanID >= _AllAnalogChannels.Count || chanID < 0)
                {
                    Logger.Log(String.Format("Неверный номер канала: {0}", chanID));
                    return null;
                }
                ChannelInfo = _AllAnalogChannels[chanID];
                _kuSsGUixflv8faQWPtOXR8iEayb = ChannelInfo.ChannelNumber;
            }
        }
        // If neither branch assigned ChannelInfo, for example on an empty list, the value left
        // from before is checked here.
        if (StreamClient._86nE7zm3HiCvBbvrzI3B3L3Bibj(ChannelInfo)) 
        {
            return ChannelInfo.ChannelLabel;
        }
        
        return null;
    }
    #endregion

    #region Обработка состояния аналоговой камеры
    // при изменении состояния сигнала своего канала формирует событие подключения или отключения камеры
    private void OnChannelStatusChanged(object sender, ChannelStatusEventArgs e)
    {
        // The shared source reports every channel of the device, so each stream keeps only its own
        // 1-based channel number.
        if (e.ChannelId != conParams.ChannelNum)
        {
            return;
        }

        // Repeated polls with an unchanged state raise no event; with null as the starting state,
        // the first report always passes.
        if (e.IsConnected == _lastConnectionState)
        {
            return;
        }

        _lastConnectionState = e.IsConnected;
        IpDeviceEvent deviceEvent;
        if (!e.IsConnected)
        {
            deviceEvent = new DisconnectingAnalogCameraEvent(conParams.ChannelNum);
        }
        else
        {
            deviceEvent = new EstablishedConnectionAnalogCameraEvent(conParams.ChannelNum);
        }

        base._VaEhcqWyczs2OXtUPvAM4WKrPdB(deviceEvent);
    }

    private CameraStatusSource CreateStatusSource()
    {
        return new AnalogCameraStatusMonitor(conParams);
    }
    #endregion
}

/// <summary>
/// Вспомогательный класс для проверки аналоговых каналов.
/// Кэшируем проверку на COUPLING_INTERVAL, чтобы сервер не захлебывался запросами.
/// </summary>
internal class AnalogChannelStatusService
{
    #region Переменные и классы доступа
    /// <summary>
    /// Milliseconds. Requests for one address within 1 s of the last fetch get the cached response.
    /// </summary>
    private const int COUPLING_INTERVAL = 1000;
    // Запрос на получение состояния аналоговых каналов.
    private const string AnalogStatusUrl = "/ISAPI/ContentMgmt/InputProxy/analogchanstatus";
    // кеширование статуса аналоговых каналов
    private static readonly Dictionary<string, CacheEntry> _cache =
        new Dictionary<string, CacheEntry>();
    // лочка для GetAllCamerasStatusesString из-за потенциальной возможности гоночных состояний
    // они могут возникать из-за того, что данные кешируются
    private static readonly object _cacheLock = new object();
    private static readonly CgiWebClient _requestSender = new CgiWebClient();
    #endregion
    #region Внутренние классы
    //закешированный запрос
    private class CacheEntry
    {
        public string Response { get; set; }
        public DateTime CachedAt { get; set; }
    }
    #endregion
    /// <summary>
    /// Gets all analog channel statuses response document.
    /// кеширует ответы сервера раз в COUPLING_INTERVAL
    /// </summary>
    /// <param name="conParams">The con parameters.</param>
    public static string GetAllCamerasStatusesString(ConnectionParameters conParams)
    {
        // The HTTP request is made inside the lock, so concurrent callers for any address wait for
        // it and then get the newly cached answer.
        lock (_cacheLock)
        {
            CacheEntry c;
            string e = conParams.Address;
            string g;
            if (_cache.TryGetValue(e, out c))
            {
                TimeSpan h = (DateTime.UtcNow - c.CachedAt);
                if (h < TimeSpan.FromMilliseconds(COUPLING_INTERVAL))
                {
                    return c.Response;
                }
            }
            // If the request throws, the old entry stays and the next call retries.
            g = HttpRequestExecutor.ExecuteGetRequest(_requestSender, conParams, AnalogStatusUrl);
            _cache[e] = new CacheEntry
            {
                Response = g,
                CachedAt = (DateTime.UtcNow)
            };
            return g;
        }
    }

    // Получить значения аналоговых сигналов по всем каналам.
    public static Dictionary<int, bool> ParseAnalogStatuses(string response)
    {
        // Throws on a response that is not XML. Element names are looked up in the root's default
        // namespace, so a prefixed namespace would match nothing.
        var responseDocument = XDocument.Parse(response);
        //определяет пространство имён, которое используется при обработке документа
        XNamespace defaultNamespace = responseDocument.Root.GetDefaultNamespace();
        var elements = responseDocument.Descendants(defaultNamespace + "AnalogInputProxyChannel");
        var allConnectionStatuses = new Dictionary<int, bool>();
        foreach (var element in elements)
        {
            var idElement = element.Descendants(defaultNamespace + "id")
                                   .FirstOrDefault();
            var analogStatus = element.Descendants(defaultNamespace + "AnalogVideoStatus").FirstOrDefault();
            // Channels missing either element are skipped. A duplicate id makes Add throw, and a
            // non-numeric id or non-boolean status makes Parse throw.
            if (idElement != null && analogStatus != null)
            {
                // Идентификатор канала
                var channelId = int.Parse(idElement.Value);
                // значение статуса подключения камеры к каналу:
                // true подключена камера к каналу
                // false нет подключения
                var isConnected = bool.Parse(analogStatus.Value);
                // добавить результат в словарь
                allConnectionStatuses.Add(channelId, isConnected);
            }
        }
        // возвращаем список всех каналов с результатом
        return allConnectionStatuses;
    }

    /// <summary>
    /// Определяет, подключена ли камера к каналу.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <param name="cameraNumber">The channelID.</param>
    /// <returns></returns>
    public static bool IsChannelConnected(string response, int cameraNumber)
    {
        // ответ Сервера значения сигнала
        var connectionStatuses = ParseAnalogStatuses(response);
        // Throws KeyNotFoundException if the response has no entry for this channel.
        return connectionStatuses[cameraNumber];
    }
}
