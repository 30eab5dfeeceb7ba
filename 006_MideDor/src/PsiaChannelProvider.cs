/*
 * Talks to a PSIA-style HTTP device to find streaming channels, archive tracks, the PTZ channel id
 * and the motion detector id for the channel in ConParams, and can switch a stream to RTP over
 * TCP. Each lookup sends a GET through HttpRequestExecutor, parses the XML reply with its root
 * default namespace, and reads elements by local name. Most requests run inside a HashLock keyed
 * by the device address. GetArchiveTrack relies on FindArchiveChannels, which calls
 * GetStreamingChannels first. IsChannelUsingTcpTransportType may end in a GET and PUT round trip
 * through TrySetStreamChannelTcpTransportType.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;
using Basic.Utils.Threading;
using MideDor.DevCon.PSIA.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

public class PsiaChannelProvider
{
    /// <summary>
    /// Transport value treated as TCP. It is assumed when a channel omits rtpTransportType, and it
    /// is written into channel configs when TCP is forced.
    /// </summary>
    protected const string RtpTcpTransport = "RTP/TCP";

    /// <summary>
    /// Id returned by GetMotionDetectionChannel when the device gives no usable answer.
    /// </summary>
    private const string Default = "1";

    private const string StreamingChannelsPath = "/Streaming/channels";

    private const string TracksPath = "/Streaming/tracks";

    private const string ArchivedTracksPath = "/ContentMgmt/record/tracks";

    private const string VideoInputsAttributePath = "/System/Video/inputs";

    private const string CapabilitiesAttributePath = "/capabilities";

    protected readonly ConnectionParameters ConParams;
    protected readonly CgiWebClient CgiExecutor;

    /// <summary>
    /// Static, so every provider instance shares one throttled logger for device errors.
    /// </summary>
    protected static readonly RateLimitedLogger Notifier = new RateLimitedLogger(60000, false);

    /// <summary>
    /// Copied from ConParams once; used as the HashLock key so requests to the same address share a
    /// lock.
    /// </summary>
    private readonly string _deviceIpAddress;

    /// <summary>
    /// When no executor is passed, one comes from CgiCommandExecutorFactory, so callers can inject
    /// their own client.
    /// </summary>
    public PsiaChannelProvider(ConnectionParameters conParams, CgiWebClient cgiCommandExecutor = null)
    {
        ConParams = conParams;
        _deviceIpAddress = conParams.Address;
        CgiExecutor = cgiCommandExecutor ?? CgiCommandExecutorFactory.Create();
    }

    /// <summary>
    /// Subclasses override this prefix and the element names below for other URL layouts; every
    /// composed URL starts with it, so the default channels URL is "/PSIA/Streaming/channels".
    /// </summary>
    public virtual string GetHttpBaseAddress { get { return "/PSIA"; } }
    public virtual string IdElementName { get { return "id"; } }

    protected virtual string StreamingChannelsUrl
    {
        get { return GetHttpBaseAddress + StreamingChannelsPath; }
    }

    protected virtual string TracksUrl
    {
        get { return GetHttpBaseAddress + TracksPath; }
    }

    protected virtual string RecordTracksUrl
    {
        get { return GetHttpBaseAddress + ArchivedTracksPath; }
    }

    protected virtual string VideoInputsUrl
    {
        get { return GetHttpBaseAddress + VideoInputsAttributePath; }
    }

    protected virtual string StreamingChannelElement { get { return "StreamingChannel"; } }

    protected virtual string VideoInputChannelElement { get { return "VideoInputChannel"; } }

    /// <summary>
    /// streamIndex is 1-based: it picks the Nth channel, in device order, whose ExtraNumber equals
    /// channelNumber. It returns false when fewer than streamIndex channels match.
    /// </summary>
    internal static bool TryFindByVideoInputIndex(List<ChannelReference> channels, int channelNumber, int streamIndex, out ChannelReference channel)
    {
        channel = null;
        var inputChannels = channels.Where(_ => _.ExtraNumber == channelNumber).ToList();
        if (inputChannels.Count < streamIndex)
        {
            return false;
        }

        channel = inputChannels[streamIndex - 1];
        return true;
    }

    internal static bool TryFindByCompositeId(List<ChannelReference> channels, int channelNumber, int streamIndex, out ChannelReference channel)
    {
        // Id is channel number, a literal zero, then stream index: channel 3 stream 2 gives "302",
        // and channel 12 stream 1 gives "1201".
        var compositeId = string.Format("{0}0{1}", channelNumber, streamIndex);
        channel = channels.FirstOrDefault(_ => _.ChannelId == compositeId);
        return channel != null;
    }

    /// <summary>
    /// Fallback that assumes channels are numbered flat, two per input. The index is channelNumber
    /// * 2 + offset - 1, lowered by one when a channel with id "0" exists. If the offset call
    /// returns 1 for channel 2, the id sought is "4", or "3" with a zero channel.
    /// </summary>
    internal static bool TryFindByStreamType(List<ChannelReference> channels, int channelNumber, StreamTypes streamType, out ChannelReference channel)
    {
        var streamIndex = StreamTypeExtensions.ApplyStreamOffset(streamType, 0);
        var hasZeroChannel = channels.Any(_ => _.ChannelId == "0");
        var channelIndex = channelNumber * 2 + streamIndex - 1;
        if (hasZeroChannel)
        {
            channelIndex = channelIndex - 1;
        }

        channel = channels.FirstOrDefault(_ => _.ChannelId == string.Format("{0}", channelIndex));
        return channel != null;
    }

    /// <summary>
    /// path is requested as given. The fallback is the channel number from ConnectionHelper,
    /// returned when the reply is empty, has no root or has no id element.
    /// </summary>
    public string GetPtzChannel(string path)
    {
        var channelIndex = ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams).ToString();

        var httpResponse = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, path);
        if (string.IsNullOrEmpty(httpResponse))
        {
            Notifier.ThrottledError("Ошибка при опеределениии канала PTZ", "900B6141-CE1A-4459-A351-2B5F1DF1438C", false);
            return channelIndex;
        }

        var deviceAnswerXml = XDocument.Parse(httpResponse);
        if (deviceAnswerXml.Root == null)
        {
            Notifier.ThrottledError("Ошибка при чтении xml", "978278FF-DE02-43DB-8864-AE31E9F7015C", false);
            return channelIndex;
        }

        var defaultNamespace = deviceAnswerXml.Root.GetDefaultNamespace();
        // Takes the first id element anywhere under the root, not only a direct child.
        var channelIdElement = deviceAnswerXml.Root.Descendants(defaultNamespace + IdElementName).FirstOrDefault();
        if (channelIdElement != null)
        {
            return channelIdElement.Value;
        }

        Logger.LogError("Ошибка при опеределениии канала PTZ", "735C2443-CEBC-4B4A-A619-FA2F5FFAC830");

        return channelIndex;
    }

    /// <summary>
    /// Получить id детектора движения для канала
    /// </summary>
    /// <returns>Id детектора или 1 по умолчанию</returns>
    public string GetMotionDetectionChannel()
    {
        // The channel number goes into GetMotionDetectionUrl, so subclasses that override the URL
        // still use the same flow.
        var channelNumeral = ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams);
        var motionDetectorUrl = GetMotionDetectionUrl(channelNumeral);
        var httpResponse = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, motionDetectorUrl);
        if (string.IsNullOrEmpty(httpResponse))
        {
            Notifier.ThrottledError("Ошибка при получении номера канала детектора движения", "58B095E8-AB1F-4F7F-96DE-B812AE94466A", false);
            return Default;
        }

        var deviceAnswerXml = XDocument.Parse(httpResponse);
        if (deviceAnswerXml.Root == null)
        {
            // Unlike GetPtzChannel, a reply without a root throws instead of falling back to the
            // default.
            throw new ParsingException("Ошибка при чтении xml");
        }

        var defaultNamespace = deviceAnswerXml.Root.GetDefaultNamespace();
        var deviceAnswerXmlRoot = deviceAnswerXml.Root;
        // Only a direct child named id counts here. A missing one yields Default rather than an
        // error.
        var idElement = deviceAnswerXmlRoot?.Element(defaultNamespace + "id");
        if (idElement != null)
        {
            return idElement.Value;
        }

        return Default;
    }

    /// <summary>
    /// Resolves the archive track for the configured channel. It collects tracks, checks the
    /// channel number against their count, and maps the channel's position to a video input id. It
    /// then returns the track whose Host equals that id.
    /// </summary>
    public ServiceEndpoint2 GetArchiveTrack()
    {
        var numChannel = ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams);

        var archiveChannels = FindArchiveChannels();
        // FindArchiveChannels returns an empty list only when the device gives no reply, and it
        // throws itself when the reply has no usable tracks.
        if (archiveChannels.Count == 0)
        {
            throw new PsiaException("Не удалось получить список архивных треков");
        }


        if (numChannel > archiveChannels.Count)
        {
            throw new ConnectionException("Номер канала превысил количество треков");
        }
        var dict = FetchArchiveTrackMap();

        // есть маппинг между id и trackId
        var videoInputName = dict.ContainsKey(numChannel) ? dict[numChannel] : numChannel.ToString();

        var selectedArchiveChannel = archiveChannels.FirstOrDefault(_ => // фильтрация по SrcChannel
            _.Host == videoInputName);
        if (selectedArchiveChannel == null)
        {
            throw new PsiaException("Не удалось найти трек по заданному id-канала");
        }
        if (string.IsNullOrEmpty(selectedArchiveChannel.Id))
        {
            throw new ParsingException("Обнаружен пустой идентификатор трека в архивном канале");
        }
        return selectedArchiveChannel;
    }

    /// <summary>
    /// Tries three lookup strategies in order and returns the first hit: position among the input's
    /// channels, composite id, then flat numbering. An empty channel list is only logged, so all
    /// three strategies then fail and the method returns false.
    /// </summary>
    public bool TryGetStreamingChannel(StreamTypes inputStreamType, out ChannelReference channel)
    {
        var allChannels = GetStreamingChannels();
        if (allChannels.Count == 0)
        {
            ErrorLogger.LogError("No streaming channels were found");
        }
        var inputChannelNumber = ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams);
        // The quality index comes from the stream type with offset 1 and is used as the 1-based
        // index by the first two strategies. The third strategy takes the raw stream type.
        var inputChannelQuality = StreamTypeExtensions.ApplyStreamOffset(inputStreamType, 1);

        // try get required stream by video input channel id
        var ret = TryFindByVideoInputIndex(allChannels, inputChannelNumber, inputChannelQuality, out channel);
        if (ret)
        {
            return true;
        }

        // try get required stream by input channel number
        var ret2 = TryFindByCompositeId(allChannels, inputChannelNumber, inputChannelQuality, out channel);
        if (ret2)
        {
            return true;
        }

        // try get required stream
        var ret3 = TryFindByStreamType(allChannels, inputChannelNumber, inputStreamType, out channel);
        return ret3;
    }

    /// <summary>
    /// Builds one ChannelReference per StreamingChannel element that has an id. A null reply gives
    /// an empty list, and a reply without a root throws ParsingException.
    /// </summary>
    public virtual List<ChannelReference> GetStreamingChannels()
    {
        var list = new List<ChannelReference>();

        string deviceAnswer;
        using (new HashLock<string>(_deviceIpAddress))
        {
            deviceAnswer = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, StreamingChannelsUrl);
        }

        if (deviceAnswer == null)
        {
            Notifier.ThrottledError("Не удалось получить информацию по каналам", "{DB0ECCB0-565A-4069-8806-D63A5F603544}", false);

            return list;
        }

        var changeXmlAnswer = XDocument.Parse(deviceAnswer);

        if (changeXmlAnswer.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }

        var changedNamespace = changeXmlAnswer.Root.GetDefaultNamespace();
        var changeElementsList = changeXmlAnswer.Root.Descendants(changedNamespace + StreamingChannelElement);

        foreach (var elem in changeElementsList)
        {
            var streamingChannelId = elem?.Descendants(changedNamespace + "id").FirstOrDefault();
            if (streamingChannelId == null) continue;

            var streamChannelId = streamingChannelId.Value;
            // The label is the channel's own URL, for example "/PSIA/Streaming/channels/101". The
            // capabilities and config requests are later built from it.
            var uri = StreamingChannelsUrl + "/" + streamChannelId;
            var portNoElem = elem.Descendants(changedNamespace + "rtspPortNo").FirstOrDefault();
            // A missing rtspPortNo means the standard RTSP port 554. A present but unparsable
            // value goes through StringToInt with 0 as its fallback.
            var deviceRtspPort = portNoElem == null ? 554 : Basic.ConvertHelper.StringToInt(portNoElem.Value, 0);
            var transportTypeElem = elem.Descendants(changedNamespace + "rtpTransportType").FirstOrDefault();
            var transportType = transportTypeElem?.Value ?? RtpTcpTransport;
            var videoInputChannelIdElem = elem.Descendants(changedNamespace + "videoInputChannelID").FirstOrDefault();
            int? videoInputChannelId = videoInputChannelIdElem == null
                ? null
                : (int?)int.Parse(videoInputChannelIdElem.Value);

            var streamingChannel = new ChannelReference(deviceRtspPort, streamChannelId, uri, videoInputChannelId)
            {
                Token = transportType
            };

            list.Add(streamingChannel);
        }

        return list;
    }

    /// <summary>
    /// Returns true at once when Token already says RTP/TCP. Otherwise it reads the channel's
    /// capabilities and, where TCP appears supported, may rewrite the device config.
    /// </summary>
    public bool IsChannelUsingTcpTransportType(ChannelReference chan)
    {
        if (chan == null)
        {
            throw new ArgumentNullException("channel");
        }
        if (chan.Token.Equals(RtpTcpTransport))
        {
            return true;
        }

        string deviceAnswer;
        using (new HashLock<string>(_deviceIpAddress))
        {
            deviceAnswer = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, chan.ChannelLabel + CapabilitiesAttributePath);
        }

        if (deviceAnswer == null)
        {
            Notifier.ThrottledError("Не удалось получить характеристики канала", "{3508DF3C-4B17-4DE7-851D-2474EB3F2963}", false);

            return false;
        }

        var deviceAnswerXml = XDocument.Parse(deviceAnswer);
        if (deviceAnswerXml.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }

        var changedNamespace = deviceAnswerXml.Root.GetDefaultNamespace();
        var transportTypeElem = deviceAnswerXml.Root.Descendants(changedNamespace + "rtpTransportType").FirstOrDefault();
        // With no transport in the capabilities, Token is set to TCP before the PUT attempt, so it
        // stays TCP even if that attempt returns false.
        if (transportTypeElem == null)
        {
            chan.Token = RtpTcpTransport;
            return TrySetStreamChannelTcpTransportType(chan);
        }

        // The capabilities value may list several transports. A substring match is enough, and no
        // PUT is sent in this case.
        if (transportTypeElem.Value.Contains(RtpTcpTransport))
        {
            chan.Token = RtpTcpTransport;
            return true;
        }

        // Otherwise only the first attribute of the element is checked for RTP/TCP. If it matches,
        // the config is rewritten, and here Token is left unchanged.
        var thatXAttribute = transportTypeElem.FirstAttribute;
        return thatXAttribute != null && thatXAttribute.Value.Contains(RtpTcpTransport) &&
                TrySetStreamChannelTcpTransportType(chan);
    }

    /// <summary>
    /// Builds archive endpoints from Track elements that have both id and SrcChannel. A null reply
    /// returns an empty list, and a parsed reply with no such tracks throws PsiaException.
    /// </summary>
    private List<ServiceEndpoint2> FindArchiveChannels()
    {
        var list = new List<ServiceEndpoint2>();

        var streamChannels = GetStreamingChannels(); // Сначала стриминговые, потому что для них запросим номера портов, которые могут отличаться

        string devAnswer;
        using (new HashLock<string>(_deviceIpAddress))
        {
            devAnswer = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, RecordTracksUrl);
        }

        if (devAnswer == null)
        {
            Notifier.ThrottledError("Не удалось получить список архивных каналов", "{AC27F399-DEFB-4B79-B564-EBCDA41D18E7}", false);

            return list;
        }

        var devAnswerXml = XDocument.Parse(devAnswer);
        if (devAnswerXml.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml со списком архивных каналов");
        }

        var defaultNamespace = devAnswerXml.Root.GetDefaultNamespace();
        var tracksElements = devAnswerXml.Root.Descendants(defaultNamespace + "Track");

        foreach (var trackElem in tracksElements)
        {
            if (trackElem == null)
            {
                continue;
            }

            var archiveIdElement = trackElem.Descendants(defaultNamespace + "id").FirstOrDefault();
            var archiveSrcChannelElement = trackElem.Descendants(defaultNamespace + "SrcChannel").FirstOrDefault();
            if (archiveIdElement == null || archiveSrcChannelElement == null) { continue; }
            var trackId = archiveIdElement.Value;
            var matchingStreamChannel = streamChannels.Find(_ => _.ChannelId.Equals(trackId)); // Находим стриминговый канал с тем же id
            // A track's port is the ChannelNumber of the streaming channel with the same id, or
            // 554 when there is none.
            var rtspPort = matchingStreamChannel?.ChannelNumber ?? 554;

            // This URI is built from TracksPath alone, without GetHttpBaseAddress, unlike the
            // other URLs here.
            var uri = TracksPath + "/" + trackId; // /Streaming/tracks/<id>
            var archivedSourceNumber = archiveSrcChannelElement.Value; // Будет использоваться для фильтрации по <SrcChannel> (в списке архивных треков на разные каналы указывают одни и те же id *СТРИМИНГОВЫХ* каналов)
            var streamTrack = new ServiceEndpoint2(trackId, archivedSourceNumber, uri, rtspPort);

            list.Add(streamTrack);
        }

        if (list.Count == 0)
        {
            throw new PsiaException("Пустой список каналов");
        }

        return list;
    }

    protected virtual string GetMotionDetectionUrl(int channelNumber)
    {
        return $"{GetHttpBaseAddress}/Custom/MotionDetection/{channelNumber}";
    }

    /// <summary>
    /// Maps the 1-based position of each VideoInputChannel to its id text. An empty reply or a
    /// missing root gives an empty map rather than an error.
    /// </summary>
    private Dictionary<int, string> FetchArchiveTrackMap()
    {
        string deviceAnswer;
        var result = new Dictionary<int, string>();
        using (new HashLock<string>(_deviceIpAddress))
        {
            deviceAnswer = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, VideoInputsUrl);
        }
        if (string.IsNullOrEmpty(deviceAnswer))
        {
            return result;
        }

        var deviceAnswerXml = XDocument.Parse(deviceAnswer);
        if (deviceAnswerXml.Root == null)
        {
            return result;
        }

        var defaultNamespace = deviceAnswerXml.Root.GetDefaultNamespace();
        var videoInputChannels = deviceAnswerXml.Root.Descendants(defaultNamespace + VideoInputChannelElement);
        var idCounter = 1;
        foreach (var inputChannel in videoInputChannels)
        {
            if (inputChannel == null)
            {
                continue;
            }
            var idElement = inputChannel.Descendants(defaultNamespace + "id").FirstOrDefault();
            if (idElement != null)
            {
                result.Add(idCounter, idElement.Value);
            }
            // The counter advances even when an element has no id, so positions stay aligned with
            // input order. If the first input lacks an id, the map starts at key 2.
            idCounter++;
        }

        return result;
    }

    /// <summary>
    /// Fetches the channel's current XML config and sets rtpTransportType to RTP/TCP, or appends it
    /// to the last Unicast element. It PUTs the whole document back. It succeeds only when the
    /// reply's statusString is "OK", ignoring case.
    /// </summary>
    private bool TrySetStreamChannelTcpTransportType(ChannelReference chan)
    {
        string deviceAnswer;
        using (new HashLock<string>(_deviceIpAddress))
        {
            deviceAnswer = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, chan.ChannelLabel);
        }
        if (string.IsNullOrEmpty(deviceAnswer))
        {
            return false;
        }

        // The fetched document is edited in place and sent as the PUT body, so every other setting
        // in it goes back to the device unchanged.
        var channelXml = XDocument.Parse(deviceAnswer);
        if (channelXml.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }

        var defaultNamespace = channelXml.Root.GetDefaultNamespace();
        var transportTypeElem = channelXml.Root.Descendants(defaultNamespace + "rtpTransportType").FirstOrDefault();
        if (transportTypeElem != null)
        {
            transportTypeElem.Value = RtpTcpTransport;
        }
        else
        {
            channelXml.Root.Descendants(defaultNamespace + "Unicast").Last().Add(new XElement(defaultNamespace + "rtpTransportType", RtpTcpTransport));
        }

        string putAnswer;
        var request = new RequestSettings(ConParams, chan.ChannelLabel);
        using (new HashLock<string>(_deviceIpAddress))
        {
            putAnswer = HttpRequestHelper.ExecutePutRequest(CgiExecutor, request, new WebRequestData(channelXml.Root));
        }

        // A null PUT reply counts as failure and returns false.
        if (putAnswer != null)
        {
            channelXml = XDocument.Parse(putAnswer);
            if (channelXml.Root == null)
            {
                throw new ParsingException("Ошибка при чтении xml");
            }

            defaultNamespace = channelXml.Root.GetDefaultNamespace();
            var statusElem = channelXml.Root.Descendants(defaultNamespace + "statusString").First();
            if (statusElem.Value.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
