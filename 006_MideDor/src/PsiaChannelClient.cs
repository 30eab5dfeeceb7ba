/*
 * Talks to a camera's PSIA HTTP interface. It sends GET and PUT requests through CameraHttpClient2
 * and reads the XML replies to pick the streaming channel, archive track and motion-detection id
 * for the configured channel number, and to switch a channel's RTP transport to TCP. Channel lists
 * come from GetStreamingChannels, which both TryGetStreamingChannel and GetRecordedTracks call, so
 * each lookup queries the device again. The channel-list, record-track, video-input and transport
 * requests are each wrapped in a HashLock keyed by the device address. A failed request mostly
 * raises an alarm and returns a default or empty result, while a parsed document without a root
 * throws in most methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Utils.Threading;
using MideDor.DevCon.PSIA.Exceptions;

public class PsiaChannelClient
{
    protected const string RtpTcpTransport = "RTP/TCP";        // Режим передачи данных: RTP/TCP, RTP/UDP
    private const string DefaultChannelId = "1";

    private const string ChannelsPath = "/Streaming/channels";
    private const string TracksPath = "/Streaming/tracks";
    private const string RecordTracksPath = "/ContentMgmt/record/tracks";
    private const string VideoInputsPath = "/System/Video/inputs";
    private const string CapabilitiesPath = "/capabilities";

    /// <summary>
    /// Static, so one alarm logger is shared by every client instance; all alarms below with a GUID
    /// go through it.
    /// </summary>
    protected static readonly AlarmLogger Alarms = new AlarmLogger(60000, false);

    /// <summary>
    /// Used only as the HashLock key, so clients built for the same address take the same lock key.
    /// </summary>
    private readonly string _address;

    protected readonly ConnectionParameters ConParams;
    protected readonly CgiCommandExecutor CgiExecutor;

    public PsiaChannelClient(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor = null)
    {
        ConParams = conParams;
        _address = conParams.Address;
        // A null executor argument is replaced by the one CameraInfoProvider supplies, so
        // CgiExecutor is set from here on.
        CgiExecutor = cgiCommandExecutor ?? CameraInfoProvider.GetCgiCommandExecutor();
    }

    /// <summary>
    /// Overriding PsiaRoot moves ChannelsUrl, TracksUrl, RecordTracksUrl, VideoInputsUrl and
    /// BuildMotionDetectionPath together; with the default, ChannelsUrl is
    /// "/PSIA/Streaming/channels".
    /// </summary>
    public virtual string PsiaRoot => "/PSIA";
    /// <summary>
    /// Read only by QueryIdFromPath; the other parsers look for the literal "id".
    /// </summary>
    public virtual string IdElementName => "id";

    protected virtual string ChannelsUrl => PsiaRoot + ChannelsPath;
    protected virtual string TracksUrl => PsiaRoot + TracksPath;
    protected virtual string RecordTracksUrl => PsiaRoot + RecordTracksPath;
    protected virtual string VideoInputsUrl => PsiaRoot + VideoInputsPath;

    protected virtual string StreamingChannelElementName => "StreamingChannel";  // Тэг канала записи.
    protected virtual string VideoInputChannelElementName => "VideoInputChannel"; // Тэг канала вывода. Пока что используется только здесь.

    /// <summary>
    /// Получить ID Channel запрошенного типа
    /// </summary>
    /// <param name="videoInputId">Номер канала</param>
    /// <param name="streamNumber">Поток</param>
    internal static bool TryFindByVideoInputAndIndex(List<StreamKey3> channels, int videoInputId, int streamNumber, out StreamKey3 channel)
    {
        channel = null;
        // Keeps the channels whose TrackIndex equals the video input, in device order, and takes
        // the streamNumber-th of them, counting from 1. For example, with three matches and
        // streamNumber 2, index 1 picks the second, and streamNumber 4 returns false.
        List<StreamKey3> chWithNeededVideoInput = channels.Where(k => k.TrackIndex == videoInputId).ToList();
        if (chWithNeededVideoInput.Count < streamNumber)
        {
            return false;
        }
        int index = streamNumber - 1;
        channel = chWithNeededVideoInput[index];
        return true;
    }

    /// <summary>
    /// Looks for the id written as the video input number, a literal zero, then the stream number:
    /// input 1 with stream 2 gives "102", and input 12 with stream 1 gives "1201". Returns false
    /// with channel null when nothing matches.
    /// </summary>
    internal static bool TryFindByFormattedId(List<StreamKey3> channels, int videoInputId, int streamNumber, out StreamKey3 channel)
    {
        string requiredId = String.Format("{0}0{1}", videoInputId, streamNumber);
        channel = channels.FirstOrDefault(ch => ch.ChannelId == requiredId);
        return channel != null;
    }

    /// <summary>
    /// The formula gives each video input two consecutive ids, using the index StreamTypeMapper
    /// returns when given 0 as its second argument. For example, input 2 with index 1 gives 2*2+1-1
    /// = "4". If a channel "0" exists, numbering is taken to start at zero and the id becomes "3".
    /// </summary>
    internal static bool TryFindByStreamType(List<StreamKey3> channels, int videoInputId, StreamTypes streamType, out StreamKey3 channel)
    {
        int streamIndex = StreamTypeMapper.GetStreamNumber(streamType, 0);
        bool channelZeroExists = channels.Any(x => x.ChannelId == "0");
        int requiredId = videoInputId * 2 + streamIndex - 1;
        if (channelZeroExists) requiredId -= 1;
        channel = channels.FirstOrDefault(ch => ch.ChannelId == String.Format("{0}", requiredId));
        return channel != null;
    }

    /// <summary>
    /// GETs the given path and returns the text of the first element named IdElementName anywhere
    /// under the root, in the root's default namespace. The configured channel number, as returned
    /// by GetChannelNumberOneIfItIsZero, is the fallback when the response is null or empty, the
    /// root is missing or no id element exists. The first two cases raise an alarm and the last
    /// only logs. Non-XML text makes XDocument.Parse throw.
    /// </summary>
    public string QueryIdFromPath(string path)
    {
        string defaultId = AnalystSettings.GetChannelNumberOneIfItIsZero(ConParams).ToString();
        string response = CameraHttpClient2.ExecuteGetRequest(CgiExecutor, ConParams, path);
        if (string.IsNullOrEmpty(response))
        {
            Alarms.Error("Error in the alarm of the PTZ channel", "900B6141-CE1A-4459-A351-2B5F1DF1438C", false);
            return defaultId;
        }

        XDocument document = XDocument.Parse(response);
        if (document.Root == null)
        {
            Alarms.Error("Error reading XML", "978278FF-DE02-43DB-8864-AE31E9F7015C", false);
            return defaultId;
        }

        XNamespace ns = document.Root.GetDefaultNamespace();
        XElement idElement = document.Root.Descendants(ns + IdElementName).FirstOrDefault();
        if (idElement != null)
        {
            return idElement.Value;
        }

        Logger.Error("Error in the alarm of the PTZ channel", "735C2443-CEBC-4B4A-A619-FA2F5FFAC830");
        return defaultId;
    }

    /// <summary>
    /// получить номер канала детектора трафика
    /// </summary>
    public string GetMotionDetectorChannelId()
    {
        int channelNumber = AnalystSettings.GetChannelNumberOneIfItIsZero(ConParams);
        // With the default root and channel 1 the path is "/PSIA/Custom/MotionDetection/1";
        // subclasses can change it by overriding BuildMotionDetectionPath.
        string path = BuildMotionDetectionPath(channelNumber);
        string response = CameraHttpClient2.ExecuteGetRequest(CgiExecutor, ConParams, path);
        if (string.IsNullOrEmpty(response))
        {
            Alarms.Error("Error when receiving a traffic detector channel number", "58B095E8-AB1F-4F7F-96DE-B812AE94466A", false);
            return DefaultChannelId;
        }

        XDocument document = XDocument.Parse(response);
        if (document.Root == null)
        {
            throw new ParsingException("Error reading XML");
        }

        XNamespace ns = document.Root.GetDefaultNamespace();
        XElement root = document.Root;
        // Unlike QueryIdFromPath, only a direct child of the root named "id" counts, and the
        // fallback is the constant "1" rather than the configured channel number.
        XElement idElement = root?.Element(ns + "id");
        if (idElement != null)
        {
            return idElement.Value;
        }

        return DefaultChannelId;
    }

    /// <summary>
    /// PSIA не регламентирует ID для канала архива, поэтому
    /// реализация не типовая
    /// </summary>
    public DeviceInfo GetArchiveTrack()
    {
        // The channel number counts from 1 and must not exceed the track count; for example,
        // channel 3 with two tracks throws ConnectionException.
        int channelNumber = AnalystSettings.GetChannelNumberOneIfItIsZero(ConParams);
        List<DeviceInfo> tracks = GetRecordedTracks();
        // GetRecordedTracks itself throws when a parsed reply has no usable tracks, so this check
        // mainly catches the empty list it returns when the request fails.
        if (tracks.Count == 0)
        {
            throw new PsiaException("Failed to get a list of archive tracks");
        }
        if (channelNumber > tracks.Count)
        {
            throw new ConnectionException("Channel number exceeded the number of tracks");
        }

        Dictionary<int, string> videoInputIds = GetVideoInputIds();
        // The video-input id at the channel's position is the preferred track key. For example,
        // channel 2 with inputs {1:"101", 2:"201"} looks for "201", and with no entry for 2 it
        // looks for "2".
        string trackId = videoInputIds.ContainsKey(channelNumber) ? videoInputIds[channelNumber] : channelNumber.ToString();

        // The first track whose Address equals the key wins; if that track has an empty Id the
        // method throws rather than trying later tracks.
        DeviceInfo track = tracks.FirstOrDefault(k => k.Address == trackId);
        if (track == null)
        {
            throw new PsiaException("Could not find a track according to a given ID channel");
        }
        if (string.IsNullOrEmpty(track.Id))
        {
            throw new ParsingException("An empty track identifier is found in the archive channel");
        }

        return track;
    }

    public bool TryGetStreamingChannel(StreamTypes streamType, out StreamKey3 channel)
    {
        // An empty list is only logged; the lookups still run, and the method returns false with
        // channel null when none of them matches.
        List<StreamKey3> channels = GetStreamingChannels();
        if (channels.Count == 0)
        {
            Logger.Error("No streaming channels were found");
        }

        int channelNumber = AnalystSettings.GetChannelNumberOneIfItIsZero(ConParams);
        // The 1-based stream position; StreamTypeMapper receives 1 here but 0 in
        // TryFindByStreamType, which computes its own index.
        int streamNumber = StreamTypeMapper.GetStreamNumber(streamType, 1);

        // The three id conventions are tried in this order and the first hit wins, so a device
        // matching several of them yields the variant-1 channel.
        bool variant1 = TryFindByVideoInputAndIndex(channels, channelNumber, streamNumber, out channel);
        if (variant1)
        {
            return true;
        }
        bool variant2 = TryFindByFormattedId(channels, channelNumber, streamNumber, out channel);
        if (variant2)
        {
            return true;
        }
        bool variant3 = TryFindByStreamType(channels, channelNumber, streamType, out channel);

        return variant3;
    }

    public virtual List<StreamKey3> GetStreamingChannels()
    {
        List<StreamKey3> result = new List<StreamKey3>();

        string response;
        // Only the HTTP call is under the address lock; parsing runs after it is released.
        using (new HashLock<string>(_address))
            response = CameraHttpClient2.ExecuteGetRequest(CgiExecutor, ConParams, ChannelsUrl);

        if (response == null)
        {
            // A null response yields an empty list, which callers treat as a device with no
            // channels.
            Alarms.Error("Could not get information on the channels", "{DB0ECCB0-565A-4069-8806-D63A5F603544}", false);
            return result;
        }

        XDocument document = XDocument.Parse(response);
        if (document.Root == null)
        {
            throw new ParsingException("Error reading XML");
        }

        XNamespace ns = document.Root.GetDefaultNamespace();
        IEnumerable<XElement> elements = document.Root.Descendants(ns + StreamingChannelElementName);
        foreach (XElement element in elements)
        {
            // A StreamingChannel without an id is skipped. Otherwise its path is ChannelsUrl plus
            // the id, for example "/PSIA/Streaming/channels/101", and EnsureRtpTransport and
            // SetRtpTcpTransport send their requests there.
            XElement idElement = element?.Descendants(ns + "id").FirstOrDefault();
            if (idElement == null)
            {
                continue;
            }
            string id = idElement.Value;
            string path = ChannelsUrl + "/" + id;
            XElement portElement = element.Descendants(ns + "rtspPortNo").FirstOrDefault();
            // A missing rtspPortNo gives 554; a present one goes through NumberParser with 0 as
            // its second argument.
            int port = portElement == null ? 554 : NumberParser.ParseInt(portElement.Value, 0);
            XElement transportElement = element.Descendants(ns + "rtpTransportType").FirstOrDefault();
            // The transport text is kept in Label, which EnsureRtpTransport checks. An absent
            // element counts as RTP/TCP, so such channels pass that check without a request.
            string rtp = transportElement?.Value ?? RtpTcpTransport;
            XElement videoInputElement = element.Descendants(ns + "videoInputChannelID").FirstOrDefault();
            // int.Parse throws FormatException on a non-integer videoInputChannelID; an absent
            // element passes null.
            int? videoInputID = videoInputElement == null ? (int?) null : int.Parse(videoInputElement.Value);
            StreamKey3 channel = new StreamKey3(port, id, path, videoInputID) { Label = rtp };
            result.Add(channel);
        }

        return result;
    }

    public bool EnsureRtpTransport(StreamKey3 channel)
    {
        if (channel == null)
        {
            throw new ArgumentNullException("channel");
        }

        // A channel already labelled RTP/TCP returns true without any request.
        if (channel.Label.Equals(RtpTcpTransport))
        {
            return true;
        }

        string response;
        using (new HashLock<string>(_address))
            response = CameraHttpClient2.ExecuteGetRequest(CgiExecutor, ConParams, channel.Path + CapabilitiesPath);

        if (response == null)
        {
            Alarms.Error("Could not get the characteristics of the channel", "{3508DF3C-4B17-4DE7-851D-2474EB3F2963}", false);
            return false;
        }
        
        XDocument document = XDocument.Parse(response);
        if (document.Root == null)
        {
            throw new ParsingException("Error reading XML");
        }

        XNamespace ns = document.Root.GetDefaultNamespace();
        XElement transportElement = document.Root.Descendants(ns + "rtpTransportType").FirstOrDefault();
        // Capabilities without a transport element go straight to the PUT. The label is set only
        // when the PUT succeeds.
        if (transportElement == null)
        {
            if (!SetRtpTcpTransport(channel)) return false;
            channel.Label = RtpTcpTransport;
            return true;
        }

        // Uses Contains rather than equality, so a value listing several transports that includes
        // RTP/TCP is accepted, and the label updated, without a PUT.
        if (transportElement.Value.Contains(RtpTcpTransport))
        {
            channel.Label = RtpTcpTransport;
            return true;
        }

        // Otherwise the element's first attribute, if any, must mention RTP/TCP before a PUT is
        // tried. This path returns the PUT's result and leaves Label as it was.
        XAttribute attribute = transportElement.FirstAttribute;
        return attribute != null && attribute.Value.Contains(RtpTcpTransport) && SetRtpTcpTransport(channel);
    }

    #region Получение информации о потоках

    /// <summary>
    /// Список записанных фрагментов.
    /// </summary>
    private List<DeviceInfo> GetRecordedTracks()
    {
        List<DeviceInfo> result = new List<DeviceInfo>();
        // Streaming channels are fetched first, before this method takes its own lock, so that
        // tracks can take their ports from channels with the same id.
        List<StreamKey3> queriedChannels = GetStreamingChannels();

        string response;
        using (new HashLock<string>(_address))
            response = CameraHttpClient2.ExecuteGetRequest(CgiExecutor, ConParams, RecordTracksUrl);

        if (response == null)
        {

            // A null response returns the empty list without throwing; GetArchiveTrack turns it
            // into a PsiaException.
            Alarms.Error("Could not get a list of archive channels", "{AC27F399-DEFB-4B79-B564-EBCDA41D18E7}", false);
            return result;
        }

        XDocument document = XDocument.Parse(response);
        if (document.Root == null)
        {
            throw new ParsingException("Error reading XML со списком архивных каналов");
        }

        XNamespace ns = document.Root.GetDefaultNamespace();
        IEnumerable<XElement> trackElements = document.Root.Descendants(ns + "Track");
        foreach (XElement trackElement in trackElements)
        {
            if (trackElement != null)
            {
                XElement idElement = trackElement.Descendants(ns + "id").FirstOrDefault();
                XElement srcChannelElement = trackElement.Descendants(ns + "SrcChannel").FirstOrDefault();
                // A track is kept only when it has both an id and a SrcChannel.
                if (idElement != null && srcChannelElement != null)
                {
                    string id = idElement.Value;
                    StreamKey3 channel = queriedChannels.Find(ch =>
                    {
                        if (ch.ChannelId.Equals(id))
                        {
                            return true;
                        }
                        return false;
                    });
                    // A track takes its port from the streaming channel with the same id, read
                    // through StreamType, which GetStreamingChannels fills with the channel's
                    // rtspPortNo. The port is 554 when no such channel exists.
                    int port = channel?.StreamType ?? 554;
                    // With id "101" the path is "/Streaming/tracks/101".
                    string path = TracksPath + "/" + id;
                    string channelId = srcChannelElement.Value;
                    DeviceInfo src = new DeviceInfo(id, channelId, path, port);
                    result.Add(src);
                }
            }
        }

        // Reached when the reply parsed but no Track had both an id and a SrcChannel.
        if (result.Count == 0)
        {
            throw new PsiaException("Empty list of channels");
        }

        return result;
    }

    #endregion

    #region вспомогательные методы

    protected virtual string BuildMotionDetectionPath(int channelNumber) => $"{PsiaRoot}/Custom/MotionDetection/{channelNumber}";

    /// <summary>
    /// Maps the 1-based position of each VideoInputChannel element to its id text. An empty or
    /// rootless response yields an empty map, so GetArchiveTrack falls back to the channel number.
    /// </summary>
    private Dictionary<int, string> GetVideoInputIds()
    {
        string response;
        Dictionary<int, string> ids = new Dictionary<int, string>();
        using (new HashLock<string>(_address))
            response = CameraHttpClient2.ExecuteGetRequest(CgiExecutor, ConParams, VideoInputsUrl);

        if (string.IsNullOrEmpty(response))
        {
            return ids;
        }
        IEnumerable<XElement> elements;
        XNamespace ns;
        XDocument document = XDocument.Parse(response);
        if (document.Root == null)
        {
            return ids;

        }
        ns = document.Root.GetDefaultNamespace();

        elements = document.Root.Descendants(ns + VideoInputChannelElementName);
        int i = 1;
        // element id прописан только тогда, когда несколько каналов
        foreach (XElement element in elements)

        {
            if (element != null)
            {
                XElement idElement = element.Descendants(ns + "id").FirstOrDefault();

                if (idElement != null)
                {
                    ids.Add(i, idElement.Value);
                }

                // The counter advances for every element, with or without an id, so positions stay
                // aligned with channel numbers: inputs "a", none, "c" give {1:"a", 3:"c"}.
                i++;
            }
        }
        return ids;
    }

    
    /// <summary>
    /// Reads the channel's current XML, sets rtpTransportType to RTP/TCP and PUTs the whole
    /// document back to the same path, so other settings in that document are sent back as they
    /// were read.
    /// </summary>
    private bool SetRtpTcpTransport(StreamKey3 channel)
    {
        string response;
        // The GET and the PUT take the address lock separately, so the lock is not held between
        // them.
        using (new HashLock<string>(_address))
            response = CameraHttpClient2.ExecuteGetRequest(CgiExecutor, ConParams, channel.Path);

        if (string.IsNullOrEmpty(response))
        {
            return false;
        }

        XDocument document = XDocument.Parse(response);
        if (document.Root == null)
        {
            throw new ParsingException("Error reading XML");
        }

        XNamespace ns = document.Root.GetDefaultNamespace();
        XElement transportElement = document.Root.Descendants(ns + "rtpTransportType").FirstOrDefault();
        if (transportElement != null)
        {
            transportElement.Value = RtpTcpTransport;
        }
        else
        {
            // With no transport element, a new one is appended as the last child of the last
            // Unicast element.
            document.Root.Descendants(ns + "Unicast").Last().Add(new XElement(ns + "rtpTransportType", RtpTcpTransport));
        }

        string answer;
        WebRequestData options = new WebRequestData(document.ToString());
        RequestSettings request = new RequestSettings(ConParams, channel.Path);

        using (new HashLock<string>(_address))
            answer = CameraHttpClient2.ExecutePutRequest(CgiExecutor, request, options);

        // Success needs a non-null reply whose first statusString reads "OK" in any letter case; a
        // null reply or any other status returns false.
        if (answer != null)
        {
            XDocument answerDocument = XDocument.Parse(answer);
            if (answerDocument.Root == null)
            {
                throw new ParsingException("Error reading XML");
            }

            XNamespace answerNs = answerDocument.Root.GetDefaultNamespace();
            XElement status = answerDocument.Root.Descendants(answerNs + "statusString").First();

            if (status.Value.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    #endregion // вспомогательные методы
}
