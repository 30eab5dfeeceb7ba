/*
 * Queries a PSIA camera over HTTP for its streaming channels, video inputs and recording tracks,
 * parses each XML reply under its root's default namespace, and caches the results in the public
 * Channels and ArchiveTracks lists. LoadArchiveTracks first refills Channels through
 * FillChannelsList, because each track takes its RTSP port from the channel with the same id. It
 * then maps 1-based video input positions to input ids through WriteVideoInputs, and
 * GetArchiveTrack uses that map to pick a track. EnableRtpOverTcp reads a channel's capabilities
 * and, when needed, has TuneUnicast rewrite the channel configuration with a PUT so that RTP/TCP
 * is used. Resource paths and element names come from virtual methods that subclasses can
 * override.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Utils.Threading;
using MideDor.DevCon.PSIA.Exceptions;
#endregion

/// <summary>
/// Класс программы, по работе с протоколом PSIA
/// </summary>
public class PsiaStreamingClient
{
    /// <summary>
    /// Конструктор класса 
    /// </summary>
    /// <param name="conParams">Параметры подключения</param>
    public PsiaStreamingClient(ConnectionParameters conParams)
    {
        // The connection address is kept as the key of the HashLock that wraps the reply reads in
        // the list-loading and transport methods.
        _conParams = conParams;
        _lockAddress = conParams.Address;
        // Both lists are created once here and afterwards only cleared and refilled, so the
        // references exposed by the readonly fields stay the same for the client's lifetime.
        ArchiveTracks = new List<StreamTrack>();
        Channels = new List<Channel>();
    }

    #region Constants
    /// <summary>
    /// Основной видео канал
    /// </summary>
    private const string MainVideoChannelId = "1";

    /// <summary>
    /// Ссылка на параметры подключения
    /// </summary>
    private readonly ConnectionParameters _conParams;

    /// <summary>
    /// Ссылка на список каналов
    /// </summary>
    private const string ChannelsRefs = "/PSIA/Streaming/channels";

    /// <summary>
    /// Ссылка на список архивных каналов
    /// </summary>
    private const string ChannelsRefsArchive = "/PSIA/Streaming/tracks";

    /// <summary>
    /// Ссылка на параметры архива камеры
    /// </summary>
    private const string UnicastRef = "/PSIA/ContentMgmt/record/tracks";

    /// <summary>
    /// Ссылка на список видео каналов
    /// </summary>
    private const string VideoInputChannels = "/PSIA/System/Video/inputs";

    /// <summary>
    /// Ссылка на возможности подключения RTP/TCP
    /// </summary>
    private const string TransportCapabilities = "/capabilities";

    /// <summary>
    /// Значение атрибута транспортного соединения
    /// </summary>
    private const string UnicastTransport = "RTP/TCP";
    #endregion

    #region Properties
    /// <summary>
    /// Список архивных каналов
    /// </summary>
    public readonly List<StreamTrack> ArchiveTracks;
    /// <summary>
    /// Список всех видео каналов
    /// </summary>
    public readonly List<Channel> Channels;
    /// <summary>
    /// Блокировщик адреса
    /// </summary>
    private readonly string _lockAddress;
    /// <summary>
    /// Обработчик запросов
    /// </summary>
    private readonly CameraHttpClient _requestHandler = new CameraHttpClient(false);
    /// <summary>
    /// Список идентификаторов видео источников
    /// </summary>
    private readonly Dictionary<int, string> _videoInputChannelDic = new Dictionary<int, string>();

    /// <summary>
    /// Возвращает стрим-ссылку на канал
    /// </summary>
    /// <returns>Основная стрим-ссылка на канал</returns>
    protected virtual string GetChannelsPath()
    {
        // FillChannelsList requests this path; an override changes where channel discovery reads
        // from.
        return ChannelsRefs;
    }

    /// <summary>
    /// Возвращает ссылку на список источников видео
    /// </summary>
    /// <returns>Ссылка на список источников видео</returns>
    protected virtual string GetVideoInputsPath()
    {
        return VideoInputChannels;
    }

    /// <summary>
    /// Возвращает константу элемента описывающего канал
    /// </summary>
    /// <returns>Константа описывающая канал</returns>
    protected virtual string GetChannelElementName()
    {
        // FillChannelsList looks for elements with this name at any depth under the reply root.
        return "StreamingChannel";
    }

    /// <summary>
    /// Возвращает константу элемента описывающего источник видео сигнала камеры
    /// </summary>
    /// <returns>Константа элемента описывающего источник видео сигнала</returns>
    protected virtual string GetVideoInputChannelIdName()
    {
        // The value of this child element becomes Channel.VideoInputId, or null when the element
        // is absent.
        return "videoInputChannelID";
    }

    /// <summary>
    /// Возвращает константу элемента описывающего источник видео сигнала камеры
    /// </summary>
    /// <returns>Константа элемента описывающего источник видео сигнала</returns>
    protected virtual string GetVideoInputElementName()
    {
        // WriteVideoInputs numbers elements with this name from 1 in document order.
        return "VideoInputChannel";
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Возвращает номер канала PTZ по заданному адресу запроса
    /// </summary>
    /// <param name="requestPath">Адрес запроса</param>
    /// <returns>Номер канала</returns>
    public string GetPtzChannelId(string requestPath)
    {
        var request = new PsiaRequest(_conParams, requestPath);
        var webRequest = WebRequestFactory.CreateHttpWebRequest(request);

        var response = _requestHandler.ReadHttpWebResponse(webRequest);

        // A null or empty reply is logged and answered with the main channel "1" instead of an
        // exception.
        if (string.IsNullOrEmpty(response))
        {
            ErrorLogger.Log("Ошибка при опеределениии канала PTZ",
                            "900B6141-CE1A-4459-A351-2B5F1DF1438C");
            return MainVideoChannelId;
        }

        var xElement = XDocument.Parse(response);
        if (xElement.Root == null) throw new ParsingException("Ошибка при чтении xml");

        XNamespace xmlns = xElement.Root.GetDefaultNamespace();
        // Takes the first id element in document order at any depth under the root; if there is
        // none, the main channel "1" is returned.
        var xFirstOrDefault = xElement.Root.Descendants(xmlns + "id").FirstOrDefault();
        if (xFirstOrDefault != null)
            return xFirstOrDefault.Value;

        return MainVideoChannelId;
    }

    /// <summary>
    /// Возвращает номер канала, на топоторый проапдейчен детектор движения
    /// </summary>
    /// <param name="motioinId">Номер детектора движения</param>
    /// <returns>Номер канала</returns>
    public string GetMotionDetectionChannelId(int motioinId)
    {
        // The detector number is inserted into the path in decimal, e.g. 2 gives
        // /PSIA/Custom/MotionDetection/2.
        var request = new PsiaRequest(_conParams, string.Format("/PSIA/Custom/MotionDetection/{0}", motioinId));
        var webRequest = WebRequestFactory.CreateHttpWebRequest(request);

        var response = _requestHandler.ReadHttpWebResponse(webRequest);

        if (string.IsNullOrEmpty(response))
        {
            ErrorLogger.Log("Ошибка при получении номера канала детектора движения",
                            "58B095E8-AB1F-4F7F-96DE-B812AE94466A");
            return MainVideoChannelId;
        }

        var xElement = XDocument.Parse(response);
        if (xElement.Root == null) throw new ParsingException("Ошибка при чтении xml");

        XNamespace xmlns = xElement.Root.GetDefaultNamespace();
        var xFirstOrDefault = xElement.Root;
        if (xFirstOrDefault != null)
        {
            // Only a direct child id of the root counts here, unlike GetPtzChannelId, which
            // searches every depth.
            var firstOrDefault = xFirstOrDefault.Element(xmlns + "id");
            if (firstOrDefault != null)
                return firstOrDefault.Value;
        }
        return MainVideoChannelId;
    }

    /// <summary>
    /// Находит видео трек камеры
    /// </summary>
    /// <param name="channelId">канал</param>
    /// <returns>видео трек</returns>
    public StreamTrack GetArchiveTrack(int channelId)
    {
        // Channels, inputs and tracks are reloaded from the camera on every call, so each lookup
        // makes several requests; LoadArchiveTracks can also throw on its own.
        if (!LoadArchiveTracks()) throw new PsiaException("Не удалось получить список архивных треков");
        // channelId is the 1-based position of a video input element, e.g. inputs A, one without
        // id, C give keys 1→A and 3→C, so asking for 2 throws.
        if (!_videoInputChannelDic.ContainsKey(channelId)) throw new ConnectionException("Номер канала превысил количество треков");
        var videoInputId = _videoInputChannelDic[channelId];

        // When several tracks share the same SrcChannel value, the first one in reply order is
        // returned.
        var track = ArchiveTracks.Select(x => x).Where(x => x.VideoInputId == videoInputId).FirstOrDefault();
        if (track == null) throw new PsiaException("Не удалось найти трек по заданному id-канала");
        // A Track whose id element exists but is empty passes loading and is rejected only here.
        if (string.IsNullOrEmpty(track.Id))
            throw new ParsingException("Обнаружен пустой идентификатор трека в архивном канале");
        return track;
    }

    /// <summary>
    /// Заполняет список всех архивных каналов <see cref="ArchiveTracks"/>
    /// </summary>
    /// <returns>True, если список успешно заполнен</returns>
    public bool LoadArchiveTracks()
    {
        // Channels must be current, since ports below are looked up in it by id; a failed fill
        // returns false before any track request is made.
        if (!FillChannelsList()) return false;
        // The outcome is not checked; a null reply there leaves the input map as it was.
        WriteVideoInputs();
        string response;
        var request = new PsiaRequest(_conParams, UnicastRef);
        var webRequest = WebRequestFactory.CreateHttpWebRequest(request);
        using (new HashLock<string>(_lockAddress))
        {
            response = _requestHandler.ReadHttpWebResponse(webRequest);
        }
        // Only null counts as failure here; an empty string reaches XDocument.Parse, which throws
        // on it.
        if (response == null)
        {
            ErrorLogger.Log("Не удалось получить список архивных каналов",
                            "{AC27F399-DEFB-4B79-B564-EBCDA41D18E7}");
            return false;
        }

        var xDocument = XDocument.Parse(response);
        if (xDocument.Root == null)
            throw new ParsingException("Ошибка при чтении xml со списком архивных каналов");

        XNamespace xmlns = xDocument.Root.GetDefaultNamespace();
        var unicastChannels = xDocument.Root.Descendants(xmlns + "Track");
        // Tracks are cleared only after a reply has been parsed, so a failed request leaves the
        // previous tracks in place.
        ArchiveTracks.Clear();

        foreach (var xelement in unicastChannels)
        {
            if (xelement == null) continue;
            var xId = xelement.Descendants(xmlns + "id").FirstOrDefault();
            var xVideoInputId = xelement.Descendants(xmlns + "SrcChannel").FirstOrDefault();
            // Tracks missing either id or SrcChannel are skipped without logging.
            if (xId == null || xVideoInputId == null) continue;

            var id = xId.Value;

            // The port comes from the channel whose ChannelId equals the track id, e.g. track
            // "101" with no channel "101" gets the default 554.
            var channel = Channels.Find(x => x.ChannelId.Equals(id));
            // The constructor gets null for the input, which the initializer then sets from
            // SrcChannel; StreamPath becomes e.g. /PSIA/Streaming/tracks/101.
            var unicast = new StreamTrack(id, null)
                          {
                              RtspPort = channel != null ? channel.RtspPort : 554,
                              StreamPath = string.Concat("/PSIA/Streaming/tracks/", id),
                              VideoInputId = xVideoInputId.Value
                          };
            ArchiveTracks.Add(unicast);
        }
        // An empty result throws PsiaException instead of returning false, so false only ever
        // means that a request failed.
        return ArchiveTracks.Count != 0 ? true : throw new PsiaException("Пустой список каналов");
    }

    /// <summary>
    /// Заполняет список доступных каналов стриминговой связи <see cref="Channels"/>
    /// </summary>
    /// <returns>True, если список успешно заполнен</returns>
    public bool FillChannelsList()
    {
        string response;
        var request = new PsiaRequest(_conParams, GetChannelsPath());
        var webRequest = WebRequestFactory.CreateHttpWebRequest(request);
        using (new HashLock<string>(_lockAddress))
        {
            response = _requestHandler.ReadHttpWebResponse(webRequest);
        }
        // Channels is emptied before the null check, so a failed request leaves it empty rather
        // than stale.
        Channels.Clear();
        if (response == null)
        {
            ErrorLogger.Log("Не удалось получить информацию по каналам",
                            "{DB0ECCB0-565A-4069-8806-D63A5F603544}");
            return false;
        }

        var xDocument = XDocument.Parse(response);
        if (xDocument.Root == null)
            throw new ParsingException("Ошибка при чтении xml");

        XNamespace xmlns = xDocument.Root.GetDefaultNamespace();
        var streamingChannels = xDocument.Root.Descendants(xmlns + GetChannelElementName());

        foreach (var xelement in streamingChannels)
        {
            if (xelement == null) continue;

            var channel = new Channel();
            var xId = xelement.Descendants(xmlns + "id").FirstOrDefault();
            // Channel elements without an id element are dropped.
            if (xId != null)
            {
                channel.ChannelId = xId.Value;
                // The Url is always built from this fixed prefix, not from GetChannelsPath, e.g.
                // id "102" gives /PSIA/Streaming/channels/102; EnableRtpOverTcp and TuneUnicast
                // build their requests on it.
                channel.Url = string.Concat("/PSIA/Streaming/channels/", channel.ChannelId);

                var xVideoInputId = xelement.Descendants(xmlns + GetVideoInputChannelIdName()).FirstOrDefault();
                channel.VideoInputId = xVideoInputId == null ? null : xVideoInputId.Value;

                var xPort = xelement.Descendants(xmlns + "rtspPortNo").FirstOrDefault();
                // A missing rtspPortNo gives 554; a present value goes through
                // IntParser.ParseToSave with 0 as its fallback argument.
                channel.RtspPort = xPort == null ? 554 : IntParser.ParseToSave(xPort.Value, 0);
                var xTransport = xelement.Descendants(xmlns + "rtpTransportType").FirstOrDefault();
                // A missing transport element counts as RTP/TCP, so EnableRtpOverTcp returns true
                // for such a channel without any request.
                channel.CrudeTransport = (xTransport == null) ? UnicastTransport : xTransport.Value;
                Channels.Add(channel);
            }
        }
        // Succeeds when at least one channel with an id was parsed.
        return Channels.Count >= 1 ? true : false;
    }

    /// <summary>
    /// Возвращает информацию об характиристиках транспортного уровня данного канала, в случае, если не удалось,
    /// возвращает false
    /// </summary>
    /// <param name="channel">Канал</param>
    /// <returns>Транспорт канала</returns>
    public bool EnableRtpOverTcp(Channel channel)
    {
        if (channel == null) throw new ArgumentNullException("channel");
        // Exact comparison: "RTP/TCP" returns at once, while any other value, including a list
        // that contains it, goes on to the capabilities request.
        if (channel.CrudeTransport.Equals(UnicastTransport))
            return true;

        string response;
        // E.g. channel 102 queries /PSIA/Streaming/channels/102/capabilities.
        var request = new PsiaRequest(_conParams, channel.Url + TransportCapabilities);
        var webRequest = WebRequestFactory.CreateHttpWebRequest(request);
        using (new HashLock<string>(_lockAddress))
        {
            response = _requestHandler.ReadHttpWebResponse(webRequest);
        }
        if (response == null)
        {
            ErrorLogger.Log("Не удалось получить характеристики канала",
                            "{3508DF3C-4B17-4DE7-851D-2474EB3F2963}");
            return false;
        }

        var xDocument = XDocument.Parse(response);
        if (xDocument.Root == null)
            throw new ParsingException("Ошибка при чтении xml");

        XNamespace xmlns = xDocument.Root.GetDefaultNamespace();
        var xTransport = xDocument.Root.Descendants(xmlns + "rtpTransportType").FirstOrDefault();
        // Without a transport element in the capabilities, the channel is marked RTP/TCP and the
        // configuration is rewritten to use it.
        if (xTransport == null)
        {
            channel.CrudeTransport = UnicastTransport;
            return TuneUnicast(channel);
        }
        // A substring match, so a value listing several transports that includes RTP/TCP counts as
        // supported and no PUT is sent.
        if (xTransport.Value.Contains(UnicastTransport))
        {
            channel.CrudeTransport = UnicastTransport;
            return true;
        }
        // Otherwise only the element's first attribute is checked for RTP/TCP; both that match and
        // a successful TuneUnicast are needed for true, and CrudeTransport is left unchanged on
        // this path.
        var firstAttribute = xTransport.FirstAttribute;
        return firstAttribute != null
               && firstAttribute.Value.Contains(UnicastTransport) && TuneUnicast(channel);
    }

    /// <summary>
    /// Reads the channel's current XML, sets its transport to RTP/TCP, and PUTs the whole document
    /// back to the same URL; the result is true only when the reply's statusString is OK.
    /// </summary>
    private bool TuneUnicast(Channel channel)
    {
        string response;
        var request = new PsiaRequest(_conParams, channel.Url);
        var webRequest = WebRequestFactory.CreateHttpWebRequest(request);
        using (new HashLock<string>(_lockAddress))
        {
            response = _requestHandler.ReadHttpWebResponse(webRequest);
        }

        if (response == null)
        {
            // A failed read returns false without logging and sends nothing.
            return false;
        }

        var xDocument = XDocument.Parse(response);
        if (xDocument.Root == null)
            throw new ParsingException("Ошибка при чтении xml");
        XNamespace xmlns = xDocument.Root.GetDefaultNamespace();
        var xTransport = xDocument.Root.Descendants(xmlns + "rtpTransportType").FirstOrDefault();
        if (xTransport != null)
        {
            xTransport.Value = UnicastTransport;
        }
        else
        {
            // Without a transport element, the last Unicast element at any depth gets a new
            // rtpTransportType child in the root's namespace; with no Unicast element nothing is
            // sent.
            var xUnicast = xDocument.Root.Descendants(xmlns + "Unicast").LastOrDefault();
            if (xUnicast == null) return false;
            xUnicast.Add(new XElement(xmlns + "rtpTransportType", UnicastTransport));
        }
        // A new request object is built for the PUT to the same channel URL.
        request = new PsiaRequest(_conParams, channel.Url);
        var httpWebRequestPut = WebRequestFactory.CreateHttpWebRequestPut(request);

        string responsePut;
        using (new HashLock<string>(_lockAddress))
        {
            responsePut =
                _requestHandler.ReadHttpWebResponse(httpWebRequestPut,
                                                    new WriteData(xDocument.ToString()));
        }

        if (responsePut != null)
        {
            xDocument = XDocument.Parse(responsePut);
            if (xDocument.Root == null)
                throw new ParsingException("Ошибка при чтении xml");

            xmlns = xDocument.Root.GetDefaultNamespace();
            var xStatus = xDocument.Root.Descendants(xmlns + "statusString").FirstOrDefault();
            // The status comparison ignores case, so "ok" is accepted; a null reply, a missing
            // statusString or any other status gives false.
            if (xStatus != null && xStatus.Value.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Очищает списки каналов и архивных каналов
    /// </summary>
    public void ClearCache()
    {
        // Only these two lists are emptied; the video input map keeps its entries.
        if (Channels != null) Channels.Clear();
        if (ArchiveTracks != null) ArchiveTracks.Clear();
    }

    #endregion Public methods

    #region Private methods

    /// <summary>
    /// Заполняет список идентификаторов видео источников на основе описания
    /// </summary>
    private void WriteVideoInputs()
    {
        // Numbering starts at 1 and advances for every video input element, including ones without
        // an id, so keys follow element position rather than the count of ids.
        int channelId = 1;
        string response;
        var request = new PsiaRequest(_conParams, GetVideoInputsPath());
        var webRequest = WebRequestFactory.CreateHttpWebRequest(request);
        using (new HashLock<string>(_lockAddress))
        {
            response = _requestHandler.ReadHttpWebResponse(webRequest);
        }
        // A null reply returns quietly, leaving the map unchanged.
        if (response == null) return;
        var xDocument = XDocument.Parse(response);
        if (xDocument.Root == null) throw new ParsingException("Ошибка при чтении xml со списком источников видео");

        XNamespace xmlns = xDocument.Root.GetDefaultNamespace();
        var videoInputChannels = xDocument.Root.Descendants(xmlns + GetVideoInputElementName());

        //вытаскиваем список источников видео с их идентификаторами
        foreach (var xVideoInput in videoInputChannels)
        {
            if (xVideoInput == null) continue;

            var xId = xVideoInput.Descendants(xmlns + "id").FirstOrDefault();
            if (xId != null)
            {
                // The indexer overwrites an entry already stored under the same position instead
                // of throwing on a duplicate key.
                _videoInputChannelDic[channelId] = xId.Value;
            }
            channelId++;
        }
    }

    #endregion Private methods
}
