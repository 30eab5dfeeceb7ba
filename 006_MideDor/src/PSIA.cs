/*
 * Queries a camera's PSIA HTTP interface with XML GET and PUT requests and keeps the results in
 * two public lists: streaming channels and recorded tracks. LoadTracks drives the main path. It
 * refills streamList through GetStreamList, then rebuilds a map from video input position to input
 * id through SetTundedChannels, then reads the recorded track list and pairs each track with the
 * port of the stream that has the same id. GetTrackByChannel calls LoadTracks and resolves a
 * channel number through that map. SetDefaultConnectionTypeForTrack checks a stream's capabilities
 * and, when needed, rewrites its settings to RTP over TCP with a PUT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Basic.Exceptions;
using Basic.Utils.Threading;
using MideDor.DevCon.PSIA.Exceptions;

/// <summary>
/// One recorded track: its id, the source channel id it records, the RTSP port copied from the
/// matching stream, and the URL path used to stream it.
/// </summary>
public class Track
{
    private int _port;

    public int Port
    {
        get { return _port; }
        set { _port = value; }
    }

    private string _channelId; 
    public string ChannelId
    {
        get { return _channelId; }
        set { _channelId = value; }
    }

    private string _trackId;
    public string TrackId
    {
        get { return _trackId; }
        set { _trackId = value; }
    }


    private string _path;
    public string Path
    {
        get { return _path; }
        set { _path = value; }
    }

    /// <summary>
    /// ChannelId may be null here; LoadTracks creates tracks this way and fills ChannelId
    /// afterwards from the SrcChannel element.
    /// </summary>
    public Track(string trackId, string channelId)
    {
        TrackId = trackId;
        ChannelId = channelId;
    }
}

public class PsiaClient
{
    /// <summary>
    /// Fallback PTZ channel id used when the connection parameters give channel number 0.
    /// </summary>
    private const string Channel = "1";

    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;

    private const string DefaultStreamingListUrl = "/PSIA/Streaming/channels";
    private const string DefaultTracksListUrl = "/PSIA/Streaming/tracks";
    private const string DefaultTracksRecordListUrl = "/PSIA/ContentMgmt/record/tracks";

    private const string DefaultArchivingListUrl = "/PSIA/System/Video/inputs";
    private const string Capabilities = "/capabilities";

    /// <summary>
    /// Value written to rtpTransportType and compared against it; a stream with no rtpTransportType
    /// element is also recorded with this value.
    /// </summary>
    private const string TCPTransport = "RTP/TCP";

    public readonly List<Track> Tracks; //каналы архива

    public readonly List<PsiaStreamChannel> streamList; //потоки

    /// <summary>
    /// Holds the connection address and serves as the key of the HashLock taken around requests in
    /// the loading and transport methods.
    /// </summary>
    private readonly string _HASHIDENTIFIER;
    private readonly CameraWebClient _webClient = new CameraWebClient(false);
    /// <summary>
    /// Maps the 1-based position of each video input element to that input's id, so channel number
    /// 2 means the second input listed; a position whose element has no id leaves a gap.
    /// </summary>
    private readonly Dictionary<int, string> _numberToValueChannelTuned = new Dictionary<int, string>();

    public PsiaClient(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        _conParams = conParams;
        _HASHIDENTIFIER = conParams.Address;
        streamList = new List<PsiaStreamChannel>();
        Tracks = new List<Track>();
    }

    /// <summary>
    /// These overridable paths and element names let a subclass target a different PSIA layout; the
    /// recorded track list URL cannot be overridden.
    /// </summary>
    protected virtual string GetChannelsPath()
    {
        return DefaultStreamingListUrl;
    }

    protected virtual string GetVideoInputsPath()
    {
        return DefaultArchivingListUrl;
    }

    protected virtual string GetStreamElementName()
    {
        return "StreamingChannel";
    }

    protected virtual string GetVideoInputIdElementName()
    {
        return "videoInputChannelID";
    }

    protected virtual string GetArchivingElementName()
    {
        return "VideoInputChannel";
    }

    /// <summary>
    /// Метод получает номер канала ptz
    /// </summary>
    /// <returns>Возвращает номер канала, нужно использовать для управления ptz</returns>
    public string GetChannelIdByPath(string path)
    {
        
        var connParams = new RequestSettings(_conParams, path);
        var webrq = WebRequestFactory.CreateWebRequest(connParams);
        var response = _webClient.DownloadString(webrq, null, null, null);
        // The fallback is computed before any parsing: ChannelNum 0 gives "1", and ChannelNum 3
        // gives "3"; each failure branch below returns it.
        var defaultPtzId = _conParams.ChannelNum == 0 ? Channel : _conParams.ChannelNum.ToString();

        if (string.IsNullOrEmpty(response))
        {
            ErrorLogger.Warn("Ошибка при опеределениии канала PTZ", "900B6141-CE1A-4459-A351-2B5F1DF1438C");
            return defaultPtzId;
        }

        var xDoc = XDocument.Parse(response);
        if (xDoc.Root == null)
        {
            ErrorLogger.Warn("Ошибка при чтении xml", "978278FF-DE02-43DB-8864-AE31E9F7015C");
            return defaultPtzId;
        }
        var xmlns = xDoc.Root.GetDefaultNamespace();
        // Takes the first id element at any depth in the root's default namespace, so a nested id
        // can be picked up.
        var el = (xDoc.Root.Descendants(xmlns + "id")).FirstOrDefault();
        if(el == null)
        {
            ErrorLogger.Warn("Ошибка при опеределениии канала PTZ", "735C2443-CEBC-4B4A-A619-FA2F5FFAC830");
            return defaultPtzId;
        }
        return el.Value;                
    }

    public string GetMotionDetectionChannel(int channel)
    {
        var connParams = new RequestSettings(_conParams, $"/PSIA/Custom/MotionDetection/{channel}");
        var webrq = WebRequestFactory.CreateWebRequest(connParams);
        // Unlike GetChannelIdByPath, an empty response here yields "1" whatever ChannelNum is.
        var response = _webClient.DownloadString(webrq, null, null, null);
        if (string.IsNullOrEmpty(response))
        {
            ErrorLogger.Warn("Ошибка при получении номера канала детектора движения", "58B095E8-AB1F-4F7F-96DE-B812AE94466A");
            return "1";
        }

        var xDoc = XDocument.Parse(response);
        if (xDoc.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }
        var xmlns = xDoc.Root.GetDefaultNamespace();
        XElement el = xDoc.Root;
        if(el != null)
        {
            // Only a direct child id of the root counts here, not a nested one.
            XElement elem = el.Element(xmlns + "id");
            if (elem != null)
                return elem.Value;
        }
        return "1";            
    }

    public Track GetTrackByChannel(int channel)
    {
        // Streams, the input map and tracks are all reloaded from the device on every call, so
        // each lookup makes several requests.
        if (!LoadTracks())
            throw new PsiaException("Не удалось получить список архивных треков");

        // With 4 tracks, channel 5 throws here while channel 4 goes on to the lookup.
        if (channel > Tracks.Count)
            throw new ConnectionException("Номер канала превысил количество треков");

        // Channel 2 becomes the id of the second video input if that position was mapped,
        // otherwise the text "2"; the result is then compared with each track's SrcChannel value.
        var targetChannelId = _numberToValueChannelTuned.ContainsKey(channel) ? _numberToValueChannelTuned[channel] : channel.ToString();
        var item = from x in Tracks
                   select x;
        // If several tracks share a source channel, the first one in device order wins.
        var archiveChannel = item.FirstOrDefault(x => x.ChannelId == targetChannelId);
        if (archiveChannel == null)
            throw new PsiaException("Не удалось найти трек по заданному id-канала");
        if (string.IsNullOrEmpty(archiveChannel.TrackId))
            throw new ParsingException("Обнаружен пустой идентификатор трека в архивном канале");
        return archiveChannel;
    }

    /// <summary>
    /// Получает список архивных каналов
    /// </summary>
    public bool LoadTracks()
    {
        // A failed or empty stream list stops the load before the track request is made, so Tracks
        // keeps what an earlier load left.
        if (!GetStreamList())
            return false;

        // This must run after a successful stream list load. It clears and refills the dictionary,
        // so calling LoadTracks a second time on the same client rebuilds the map.
        SetTundedChannels();

        var connParams =
            new RequestSettings(_conParams, DefaultTracksRecordListUrl);

        var webrq = WebRequestFactory.CreateWebRequest(connParams);

        string response;
        using (new HashLock<string>(_HASHIDENTIFIER))
        {
            response = _webClient.DownloadString(webrq, null, null, null);
        }
        // Only null counts as a failed request; an empty string goes on to XDocument.Parse, which
        // throws.
        if (response == null)
        {
            ErrorLogger.Warn("Не удалось получить список архивных каналов", "{AC27F399-DEFB-4B79-B564-EBCDA41D18E7}");
            return false;
        }

        var xDoc = XDocument.Parse(response);
        if (xDoc.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml со списком архивных каналов");
        }
        var xmlns = xDoc.Root.GetDefaultNamespace();
        Tracks.Clear();
        var xlinq = xDoc.Root.Descendants(xmlns + "Track");
        foreach (var e in xlinq)
        {
            if (e == null)
                continue;
            var t = e.Descendants(xmlns + "id").FirstOrDefault();
            var t1 = e.Descendants(xmlns + "SrcChannel").FirstOrDefault();
            // Track elements that lack either an id or a SrcChannel are skipped without a warning.
            if (t != null && t1 != null)
            {
                var trackId = t.Value;
                var channel = new Track(trackId, null);

                // Track and stream are paired by equal id text; with no match the RTSP default
                // port 554 is used.
                var stream = streamList.Find(x => x.Id.Equals(trackId));
                channel.Port = stream != null ? stream.Port : 554;
                channel.Path = "/PSIA/Streaming/tracks/" + trackId;
                channel.ChannelId = t1.Value;
                // Tracks is cleared before this loop, so a repeated load replaces earlier entries.
                Tracks.Add(channel);
            }
        }
        // Having no usable Track elements throws, whereas a missing response only returns false.
        if (Tracks.Count == 0)
            throw new PsiaException("Пустой список каналов");
        return true;
    }

    /// <summary>
    /// Получение списка каналов
    /// </summary>
    public bool GetStreamList()
    {
        var connParams =
            new RequestSettings(_conParams, GetChannelsPath()); 
                  
        var webrq = WebRequestFactory.CreateWebRequest(connParams);

        string response;
        using (new HashLock<string>(_HASHIDENTIFIER))
        {
            response = _webClient.DownloadString(webrq, null, null, null);
        }
        // The list is cleared before the null check, so a failed request leaves it empty.
        streamList.Clear();
        if (response == null)
        {
            ErrorLogger.Warn("Не удалось получить информацию по каналам", "{DB0ECCB0-565A-4069-8806-D63A5F603544}");
            return false;
        }

        var xDoc = XDocument.Parse(response);
        if (xDoc.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }
        var xmlns = xDoc.Root.GetDefaultNamespace();
        IEnumerable<XElement> xs = xDoc.Root.Descendants(xmlns + GetStreamElementName());
        foreach (var e in xs)
        {
            if (e == null) continue;
            var ch = new PsiaStreamChannel();
            var el = e.Descendants(xmlns + "id").FirstOrDefault();
            // Stream elements without an id are left out of the list.
            if (el != null)
            {
                ch.Id = el.Value;
                ch.Path = "/PSIA/Streaming/channels/" + ch.Id;

                var refVideoInputChannelID = e.Descendants(xmlns + GetVideoInputIdElementName()).FirstOrDefault();

                ch.RefVideoInputChannelID = (refVideoInputChannelID == null
                    ? null
                    : refVideoInputChannelID.Value);

                var port = e.Descendants(xmlns + "rtspPortNo").FirstOrDefault();

                // A missing rtspPortNo means the RTSP default port 554.
                ch.Port = (port == null
                    ? 554
                    : Basic.ConvertHelper.StringToInt(port.Value, 0));

                var rtpTransportTypeEl = e.Descendants(xmlns + "rtpTransportType").FirstOrDefault();

                // A missing rtpTransportType is recorded as RTP/TCP, which makes
                // SetDefaultConnectionTypeForTrack return at once for that stream.
                ch.ConnectionType = rtpTransportTypeEl == null
                    ? TCPTransport : rtpTransportTypeEl.Value;

                streamList.Add(ch);
            }
        }
        // True when at least one stream element had an id.
        return streamList.Count >= 1;
    }

    /// <summary>
    /// Reads the video input list and rebuilds _numberToValueChannelTuned; positions count every
    /// input element, with or without an id.
    /// </summary>
    private void SetTundedChannels()
    {
        var connParams = new RequestSettings(_conParams,
                GetVideoInputsPath());

        var webrq = WebRequestFactory.CreateWebRequest(connParams);

        string response;
        using (new HashLock<string>(_HASHIDENTIFIER))
        {
            response = _webClient.DownloadString(webrq, null, null, null);
        }

        var xDoc = XDocument.Parse(response);
        if (xDoc.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml со списком источников видео");
        }
        var xmlns = xDoc.Root.GetDefaultNamespace();
        IEnumerable<XElement> xs = xDoc.Root.Descendants(xmlns + GetArchivingElementName());
        _numberToValueChannelTuned.Clear();
        var index = 1;
        foreach (var e in xs)
        {
            if (e == null)
                continue;

            var el = e.Descendants(xmlns + "id").FirstOrDefault();

            if (el != null)
                _numberToValueChannelTuned.Add(index, el.Value);

            // The index rises even when no id was found, so later inputs keep their positions:
            // inputs with ids A, none and C map 1 to A and 3 to C.
            index++;
        }
    }

    /// <summary>
    /// Устанавливает транспорт по умолчанию
    /// </summary>
    /// <returns>Возвращает true, если присходит попытка установки правильного транспорта и все ок</returns>
    public bool SetDefaultConnectionTypeForTrack(PsiaStreamChannel channel)
    {
        if (channel == null)
            throw new ArgumentNullException("channel");

        // The comparison is exact and case-sensitive, so only the literal RTP/TCP skips the
        // capability check.
        if (channel.ConnectionType.Equals(TCPTransport))
            return true;

        var connParams =
            new RequestSettings(_conParams, channel.Path + Capabilities);

        var webrq = WebRequestFactory.CreateWebRequest(connParams);

        string response;
        using (new HashLock<string>(_HASHIDENTIFIER))
        {
            response = _webClient.DownloadString(webrq, null, null, null);
        }
        if (response == null)
        {
            ErrorLogger.Warn("Не удалось получить характеристики канала", "{3508DF3C-4B17-4DE7-851D-2474EB3F2963}");
            return false;
        }

        var xDoc = XDocument.Parse(response);
        if (xDoc.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }
        var xmlns = xDoc.Root.GetDefaultNamespace();
        // The first rtpTransportType anywhere in the capabilities document decides which of the
        // three paths below is taken.
        var rtpTransportTypeEl = xDoc.Root.Descendants(xmlns + "rtpTransportType").FirstOrDefault();

        if (rtpTransportTypeEl == null)
        {
            // With no transport listed, TCP is written into the stream settings, and the local
            // ConnectionType changes only if the device replied OK.
            var changed = MakeConnectionTypeTCPTransport(channel);
            if (changed)
                channel.ConnectionType = TCPTransport;
            return changed;
        }

        // This is a substring test, so a value that lists several transports including RTP/TCP
        // counts; the stream is then marked TCP without a PUT.
        if (rtpTransportTypeEl.Value.Contains(TCPTransport))
        {
            channel.ConnectionType = TCPTransport;
            return true;
        }

        // Otherwise only the element's first attribute is checked; if it contains RTP/TCP the
        // settings are rewritten, but ConnectionType is not updated on this path.
        var xAttr = rtpTransportTypeEl.FirstAttribute;

        return xAttr != null && xAttr.Value.Contains(TCPTransport)
               && MakeConnectionTypeTCPTransport(channel);
    }

    /// <summary>
    /// Reads the stream's current XML settings, sets or adds rtpTransportType as RTP/TCP, PUTs the
    /// whole document back to the same path, and reports whether the reply's statusString is OK,
    /// ignoring case.
    /// </summary>
    private bool MakeConnectionTypeTCPTransport(PsiaStreamChannel el)
    {
        var connParams = new RequestSettings(_conParams, el.Path);
        var webrq = WebRequestFactory.CreateWebRequest(connParams);

        string data;
        using (new HashLock<string>(_HASHIDENTIFIER))
        {
            data = _webClient.DownloadString(webrq, null, null, null);
        }
        if (data == null) return false;
        var xDoc = XDocument.Parse(data);
        if (xDoc.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }
        var xmlns = xDoc.Root.GetDefaultNamespace();

        var rtpTransportTypeEl = xDoc.Root.Descendants(xmlns + "rtpTransportType").FirstOrDefault();

        if (rtpTransportTypeEl != null)
            rtpTransportTypeEl.Value = TCPTransport;
        else
        {
            // When there is no rtpTransportType element yet, the new one goes under the last
            // Unicast element in the document.
            var unicast = xDoc.Root.Descendants(xmlns + "Unicast").Last();
            unicast.Add(
            new XElement(xmlns + "rtpTransportType", TCPTransport));
        }
        connParams = new RequestSettings(_conParams, el.Path);

        webrq =
         WebRequestFactory.CreatePutRequest(connParams);

        using (new HashLock<string>(_HASHIDENTIFIER))
        {
            data = _webClient.Execute(webrq, new RequestBody(xDoc.ToString()), null, null);
        }
        // A null reply to the PUT counts as not changed.
        if (data == null) return false;
        xDoc = XDocument.Parse(data);
        if (xDoc.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }
        xmlns = xDoc.Root.GetDefaultNamespace();
        var statusStringEl = xDoc.Root.Descendants(xmlns + "statusString").First();
        return statusStringEl.Value.Equals("OK", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Empties both lists but keeps the input map; the next LoadTracks rebuilds that map before it
    /// is used.
    /// </summary>
    public void Clear()
    {
        if (streamList != null)
        {
            streamList.Clear();
        }
        if (Tracks != null)
        {
            Tracks.Clear();
        }
    }
}
