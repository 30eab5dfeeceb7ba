/*
 * Talks to a PSIA-style device over HTTP through CameraCommandSender. It reads XML documents for
 * streaming channels, video inputs, recording tracks and channel capabilities, and returns plain
 * values or ArchiveTrack and InputProxyChannel objects. GetArchiveChannel is the main archive
 * path: it lists recording tracks, which first lists streaming channels to learn each track's RTSP
 * port, then maps the requested ordinal to a video-input id and picks the track whose source
 * channel matches. EnsureRtpTransport checks a channel's capabilities and, when needed, rewrites
 * the channel configuration with a PUT so that RTP runs over TCP. Every request path is built from
 * the overridable PathPrefix, so a subclass can retarget the whole API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Config;

using Basic.Exceptions;
using Basic.Utils.Threading;

using MideDor.DevCon.PSIA.Exceptions;
using Gardalor;
using System.Web;

/// <summary>
/// Содержит информацию о канале трека для psia-устройств.
/// </summary>
public class ArchiveTrack
{
	/// <summary>
	/// Taken from the rtspPortNo of the streaming channel whose id equals the track id, or 554 when
	/// no such channel is found.
	/// </summary>
	public int RtspPort { get; private set; }
	/// <summary>
	/// Holds the track's SrcChannel text; GetArchiveChannel compares it with the video-input id to
	/// choose a track.
	/// </summary>
	public string SourceChannel { get; private set; }
	/// <summary>
	/// Track id from the recording track list; GetArchiveChannel rejects a track whose id is empty,
	/// and the frame provider passes it to the fragment search.
	/// </summary>
	public string Id { get; private set; }

	/// <summary>
	/// Базовый адрес трека, без rtsp?starttime и endtime
	/// </summary>
	public string StreamPath { get; private set; }

	public ArchiveTrack(string id, string sourceChannel, string streamPath, int rtspPort)
	{
		Id = id;
		SourceChannel = sourceChannel;
		RtspPort = rtspPort;
		StreamPath = streamPath;
	}
}

/// <summary>
/// Реализует API по работе с psia устройством.
/// </summary>
public class PsiaClient
{
	/// <summary>
	/// Compared by Equals and Contains against transport strings reported by the device, so its
	/// exact spelling matters; it is also the value recorded when a channel reports no transport.
	/// </summary>
	protected const string RtpOverTcp = "RTP/TCP";
	/// <summary>
	/// Fallback id returned when a device reply cannot be used, and the PTZ default when ChannelNum
	/// is 0.
	/// </summary>
	private const string DefaultChannelId = "1";

	private const string StreamingChannelsUrl = "/Streaming/channels";
	private const string StreamingTracksUrl = "/Streaming/tracks";

	private const string ArchiveTracksUrl = "/ContentMgmt/record/tracks";
	private const string VideoInputsUrl = "/System/Video/inputs";
	private const string CapabilitiesUrl = "/capabilities";

	protected readonly ConnectionParameters ConParams;

	/// <summary>
	/// Key for every HashLock in this class; it is the device address, so clients built for the
	/// same address use the same key.
	/// </summary>
	private readonly string _lockString;
	/// <summary>
	/// One CgiWebClient is reused for every request this instance sends.
	/// </summary>
	protected readonly CgiWebClient _psiaClient = new CgiWebClient(false);

	public PsiaClient(ConnectionParameters conParams)
	{
		ConParams = conParams;
		_lockString = conParams.Address;
	}

	/// <summary>
	/// All paths below are built from this prefix, so overriding it moves every request; for
	/// example, the default channel list is /PSIA/Streaming/channels.
	/// </summary>
	public virtual string PathPrefix{ get { return "/PSIA"; } }
	protected virtual string ChannelsPath{ get { return PathPrefix + StreamingChannelsUrl; } }
	protected virtual string TracksPath{ get { return PathPrefix + StreamingTracksUrl; } }
	protected virtual string RecordTracksPath{ get { return PathPrefix + ArchiveTracksUrl; } }
	
	protected virtual string VideoInputsPath{ get { return PathPrefix + VideoInputsUrl; } }

	/// <summary>
	/// Element names searched for in the channel and video-input lists; they can be overridden
	/// together with the paths.
	/// </summary>
	protected virtual string ChannelElementName{ get { return "StreamingChannel"; } }
	protected virtual string VideoInputElementName{ get { return "VideoInputChannel"; } }

	/// <summary>
	/// Получает идентификатор видеоканала для получения управления PTZ.
	/// </summary>
	/// <param name="uri">Адрес запроса списка каналов устройства</param>
	/// <returns>Идентификатор видеоканала для PTZ управления камерой</returns>
	public string GetPtzChannelId(string uri)
	{
		// ChannelNum 0 falls back to "1"; ChannelNum 3 gives "3".
		string defaultChannel = ConParams.ChannelNum == 0 ? DefaultChannelId : ConParams.ChannelNum.ToString();

		// Unlike the archive methods, this one takes the full request path from the caller.
		string channelsXml = CameraCommandSender.ExecuteGetRequest(_psiaClient, ConParams, uri);

		if (string.IsNullOrEmpty(channelsXml))
		{
			Logger.ThrottledError("Ошибка при опеределениии канала PTZ", "900B6141-CE1A-4459-A351-2B5F1DF1438C", false);
			return defaultChannel;
		}
		XDocument doc = XDocument.Parse(channelsXml);
		if (doc.Root == null)
		{
			Logger.ThrottledError("Ошибка при чтении xml", "978278FF-DE02-43DB-8864-AE31E9F7015C", false);
			return defaultChannel;
		}
		XNamespace ns = doc.Root.GetDefaultNamespace();
		// Takes the first id element anywhere under the root, in document order, so an id nested
		// inside a child element can also match.
		XElement dataEl = doc.Root.Descendants(ns + "id").FirstOrDefault();
		if (dataEl != null)
			return dataEl.Value;
		global::Logger.WriteMessage("Ошибка при опеределениии канала PTZ", "735C2443-CEBC-4B4A-A619-FA2F5FFAC830");
		return defaultChannel;
	}

	/// <summary>
	/// Получает номер видеоканала детектора движения.
	/// </summary>
	/// <param name="chnlNo">Порядковый номер трека, используется для определения канала детектора.</param>
	/// <returns>Номер видеоканала детектора.</returns>
	public string GetMotionDetectionChannelId(int chnlNo)
	{
		// With the default prefix, chnlNo 2 yields /PSIA/Custom/MotionDetection/2.
		string chnlInfoUrl = BuildMotionDetectionPath(chnlNo);
		string channelsXml = CameraCommandSender.ExecuteGetRequest(_psiaClient, ConParams,
		                                                           chnlInfoUrl);

		if (string.IsNullOrEmpty(channelsXml))
		{
			Logger.ThrottledError("Ошибка при получении номера канала детектора движения", "58B095E8-AB1F-4F7F-96DE-B812AE94466A", false);
			// Falls back to "1" here whatever ChannelNum is.
			return DefaultChannelId;
		}

		XDocument doc = XDocument.Parse(channelsXml);
		if (doc.Root == null)
			throw new ParsingException("Ошибка при чтении xml");

		XNamespace ns = doc.Root.GetDefaultNamespace();
		XElement chnl = doc.Root;
		// Only a direct child id of the root is read, unlike the descendant searches in the other
		// methods.
		XElement chnnlId = chnl?.Element(ns + "id");
		if (chnnlId != null)
			return chnnlId.Value;
		return DefaultChannelId;
	}

	/// <summary>
	/// Получает архивный трек по порядковому номеру видеоканала.
	/// </summary>
	public ArchiveTrack GetArchiveChannel(int chnlNo)
	{
		// Throws PsiaException itself when the reply parses but holds no usable tracks; an empty
		// list comes back only when the request returns null.
		var channelsInfo = GetAllArchiveTracksInfo();

		if (channelsInfo.Count == 0)
		{
			throw new PsiaException("Не удалось получить список архивных треков");
		}

		// chnlNo is a 1-based ordinal, so it may equal the track count but not exceed it.
		if (chnlNo > channelsInfo.Count)
		{
			throw new ConnectionException("Номер канала превысил количество треков");
		}

		var srcChannel = GetSourceChannelIds();
		// Maps the ordinal to a video-input id; when the device lists no input at that position,
		// the ordinal text itself is used, so chnlNo 2 becomes "2".
		var trackChannelId = srcChannel.ContainsKey(chnlNo) ? srcChannel[chnlNo] : chnlNo.ToString();
		// If several tracks share the same SrcChannel, the first one in the list wins.
		var requredChannel = channelsInfo.FirstOrDefault(channel => channel.SourceChannel == trackChannelId);

		if (requredChannel == null)
		{
			throw new PsiaException("Не удалось найти трек по заданному id-канала");
		}

		if (string.IsNullOrEmpty(requredChannel.Id))
			throw new ParsingException("Обнаружен пустой идентификатор трека в архивном канале");

		return requredChannel;
	}

	/// <summary>
	/// Получает информацию о каналах камер
	/// </summary>
	/// <returns>Коллекция кортежей (id канала, порт, базовый url'а)</returns>
	public virtual List<InputProxyChannel> GetChannels()
	{
		var result = new List<InputProxyChannel>();

		string chnlXmlInfo;
		// The request runs inside a HashLock keyed by the device address; parsing happens after
		// the using block ends.
		using (new HashLock<string>(_lockString)) {
			chnlXmlInfo = CameraCommandSender.ExecuteGetRequest(_psiaClient, ConParams,
			                                                    ChannelsPath);
		}

		if (chnlXmlInfo == null)
		{
			Logger.ThrottledError("Не удалось получить информацию по каналам", "{DB0ECCB0-565A-4069-8806-D63A5F603544}", false);
			return result;
		}

		XDocument streamChnls = XDocument.Parse(chnlXmlInfo);
		if (streamChnls.Root == null)
			throw new ParsingException("Ошибка при чтении xml");

		XNamespace ns = streamChnls.Root.GetDefaultNamespace();
		// Descendants matches channel elements at any depth, and channels without an id element
		// are skipped.
		var streamingChannels = streamChnls.Root.Descendants(ns + ChannelElementName);
		foreach (var streamingChannel in streamingChannels) {
			var chnlIdElem = streamingChannel?.Descendants(ns + "id")
			                                .FirstOrDefault();
			if (chnlIdElem != null) {
				string rtspId = chnlIdElem.Value;
				// BaseUrl is the channel's own resource, for example /PSIA/Streaming/channels/101;
				// EnsureRtpTransport and SetRtpTransportTunnel build their requests from it.
				string chnlBaseUrl = ChannelsPath + "/" + rtspId;
				var portNoElem = streamingChannel.Descendants(ns + "rtspPortNo").FirstOrDefault();
				// A missing rtspPortNo means port 554; a value that is present is parsed by
				// IntParser.TryParse with 0 passed as its second argument.
				int port = portNoElem == null ? 554 : IntParser.TryParse(portNoElem.Value, 0);
				var transportElem = streamingChannel.Descendants(ns + "rtpTransportType").FirstOrDefault();
				// A channel without rtpTransportType is recorded as RTP/TCP, so EnsureRtpTransport
				// returns true for it at once.
				string transportType = transportElem?.Value ?? RtpOverTcp;
				var chnlData = new InputProxyChannel(port, rtspId, chnlBaseUrl)
				               	{Transport = transportType};

				result.Add(chnlData);
			}
		}
		return result;
	}

	/// <summary>
	/// Опрашивает устройство о включении tcp-туннелирования.
	/// </summary>
	/// <param name="chnlData">Информация по видео-каналу устройства.</param>
	/// <returns>True, если туннелирование включено, false в противном случае.</returns>
	public bool EnsureRtpTransport(InputProxyChannel chnlData)
	{
		if (chnlData == null)
			throw new ArgumentNullException("channel");

		// Transport must be non-null here; channels built by GetChannels always have it set.
		if (chnlData.Transport.Equals(RtpOverTcp))
			return true;

		string chnlCapabilityInfo;
		using (new HashLock<string>(_lockString)) {
			// Capabilities are read from the channel's BaseUrl followed by /capabilities.
			chnlCapabilityInfo = CameraCommandSender.ExecuteGetRequest(_psiaClient, ConParams,
			                                                           chnlData.BaseUrl + CapabilitiesUrl);
		}
		if (chnlCapabilityInfo == null)
		{
			Logger.ThrottledError("Не удалось получить характеристики канала", "{3508DF3C-4B17-4DE7-851D-2474EB3F2963}", false);
			return false;
		}

		XDocument cpbltsDoc = XDocument.Parse(chnlCapabilityInfo);
		if (cpbltsDoc.Root == null)
			throw new ParsingException("Ошибка при чтении xml");

		XNamespace ns = cpbltsDoc.Root.GetDefaultNamespace();

		var rtpTransportType = cpbltsDoc.Root.Descendants(ns + "rtpTransportType").FirstOrDefault();

		// When the capabilities have no transport entry, the channel is marked RTP/TCP before the
		// tunnel is set, so Transport stays RTP/TCP even if SetRtpTransportTunnel returns false.
		if (rtpTransportType == null) {
			chnlData.Transport = RtpOverTcp;
			return SetRtpTransportTunnel(chnlData);
		}
		// Contains also matches a value that names several transports; in this case TCP is
		// accepted without sending any change to the device.
		if (rtpTransportType.Value.Contains(RtpOverTcp)) {
			chnlData.Transport = RtpOverTcp;
			return true;
		}

		// Only the first attribute is checked; the tunnel is set only when its value contains
		// RTP/TCP, and Transport is then left as it was.
		XAttribute optionsAttr = rtpTransportType.FirstAttribute;
		return (optionsAttr != null &&
			optionsAttr.Value.Contains(RtpOverTcp) &&
			SetRtpTransportTunnel(chnlData));
	}

	/// <summary>
	/// Получает список архивных треков.
	/// </summary>
	/// <returns>Треки с идентификатором, каналом-источником, 
	/// адресом потока и rtsp-портом.</returns>
	/// <exception cref="ParsingException"></exception>
	/// <exception cref="PsiaException"></exception>
	private List<ArchiveTrack> GetAllArchiveTracksInfo()
	{
		var archiveChannels = new List<ArchiveTrack>();
		// Streaming channels are fetched first, under their own lock, and are used only to look up
		// each track's RTSP port.
		var streamingChannels = GetChannels();

		string trackInfoXml;
		using (new HashLock<string>(_lockString)) {
			trackInfoXml = CameraCommandSender.ExecuteGetRequest(_psiaClient, ConParams,
			                                                     RecordTracksPath);
		}
		if (trackInfoXml == null) {
			Logger.ThrottledError("Не удалось получить список архивных каналов", "{AC27F399-DEFB-4B79-B564-EBCDA41D18E7}", false);
			return archiveChannels;
		}

		var xdoc = XDocument.Parse(trackInfoXml);
		if (xdoc.Root == null)
			throw new ParsingException("Ошибка при чтении xml со списком архивных каналов");

		XNamespace ns = xdoc.Root.GetDefaultNamespace();
		// Tracks lacking either an id or a SrcChannel element are skipped.
		var tracksXml = xdoc.Root.Descendants(ns + "Track");
		foreach (var track in tracksXml) {
			if (track != null) {
				
				var trackIdEl = track.Descendants(ns + "id").FirstOrDefault();
				var sourceChannelEl = track.Descendants(ns + "SrcChannel").FirstOrDefault();
				if (trackIdEl != null && sourceChannelEl != null) {
					var trackIdStr = trackIdEl.Value;
					// Track ids are matched against streaming channel ids by exact, case-sensitive
					// string equality.
					var trackSearch = streamingChannels.Find(delegate(InputProxyChannel channel)
					{
						if (channel.Id.Equals(trackIdStr))
							return true;
						return false;
				});
					int port = trackSearch == null ? 554 : trackSearch.RtspPort;
					// StreamPath omits PathPrefix, so track 101 gives /Streaming/tracks/101; the
					// frame provider appends the time range to it.
					string trackBaseUrl = StreamingTracksUrl + "/" + trackIdStr;
					var sourceChannelName = sourceChannelEl.Value;
					var archiveTrck = new ArchiveTrack(trackIdStr, sourceChannelName, trackBaseUrl, port);
					
					archiveChannels.Add(archiveTrck);
				}
			}
		}
		// A reply with no usable Track elements becomes an exception, whereas a null reply
		// returned an empty list above.
		if (archiveChannels.Count == 0)
			throw new PsiaException("Пустой список каналов");
		return archiveChannels;
	}

	protected virtual string BuildMotionDetectionPath(int chnlNo)
	{
		return String.Format("{0}/Custom/MotionDetection/{1}", PathPrefix, chnlNo);
	}

	/// <summary>
	/// Мапит видеоканалы с их идентификаторами.
	/// </summary>
	/// <returns>Коллекцию, сопоставляющию порядковый номер видеоканала и его идентификатор.</returns>
	private Dictionary<int, string> GetSourceChannelIds()
	{
		string chnlXmlInfo;
		var trackChannels = new Dictionary<int, string>();
		
		using (new HashLock<string>(_lockString)) {
			chnlXmlInfo = CameraCommandSender.ExecuteGetRequest(_psiaClient, ConParams,
			                                                    VideoInputsPath);
		}

		// A null reply yields an empty map, which makes GetArchiveChannel use the ordinal text as
		// the channel id.
		if (chnlXmlInfo == null)
			return trackChannels;
		
		XDocument streamChnls = XDocument.Parse(chnlXmlInfo);
		if (streamChnls.Root == null)
			throw new ParsingException("Ошибка при чтении xml со списком источников видео");

		XNamespace ns = streamChnls.Root.GetDefaultNamespace();
		var streamingChannels = streamChnls.Root.Descendants(ns + VideoInputElementName);
		// Ordinals start at 1 and advance for every input element, including those without an id,
		// so positions are kept. Inputs with ids "1", none and "3" give {1:"1", 3:"3"}, and
		// ordinal 2 then falls back to "2" in GetArchiveChannel.
		int srcChannelNum = 1;
		foreach (var streamingChannel in streamingChannels) {
			if (streamingChannel != null) {
				var chnlIdElem = streamingChannel.Descendants(ns + "id").FirstOrDefault();
				if (chnlIdElem != null)
					trackChannels.Add(srcChannelNum, chnlIdElem.Value);
				++srcChannelNum;
			}
		}
		return trackChannels;
	}

	/// <summary>
	/// Устанавливает режим RTP туннелирования для оборудования, не имеющего 
	/// такого режима по умолчанию.
	/// </summary>
	private bool SetRtpTransportTunnel(InputProxyChannel chnlData)
	{
		string chnlCapabilityInfo;
		using (new HashLock<string>(_lockString)) {
			// The current channel configuration is fetched from BaseUrl, edited and sent back
			// whole, so the device's other settings are resent unchanged.
			chnlCapabilityInfo = CameraCommandSender.ExecuteGetRequest(_psiaClient, ConParams,
			                                                           chnlData.BaseUrl);
		}
		if (string.IsNullOrEmpty(chnlCapabilityInfo)) return false;

		XDocument streamChnls = XDocument.Parse(chnlCapabilityInfo);
		if (streamChnls.Root == null)
			throw new ParsingException("Ошибка при чтении xml");
		XNamespace ns = streamChnls.Root.GetDefaultNamespace();
		XElement chnlRtpTrnsportNode = streamChnls.Root.Descendants(ns + "rtpTransportType").FirstOrDefault();
		// Overwrites an existing transport entry; otherwise a new one is added under the last
		// Unicast element.
		if (chnlRtpTrnsportNode != null) {
			chnlRtpTrnsportNode.Value = RtpOverTcp;
		} else {
			var chlUnicastNode = streamChnls.Root.Descendants(ns + "Unicast").Last();
			// The new element takes the document's default namespace, like the rest of the document.
			chlUnicastNode.Add(new XElement(ns + "rtpTransportType", RtpOverTcp));
		}

		string chnlPutRequest;
		var cgiRequest = new RequestSettings(ConParams, chnlData.BaseUrl);
		using (new HashLock<string>(_lockString)) {
			// The PUT goes to the same BaseUrl the configuration was read from, under the same
			// per-address lock.
			chnlPutRequest = CameraCommandSender.ExecutePutRequest(_psiaClient, cgiRequest,
			                                                       new RequestBody(streamChnls.ToString()));
		}
		if (chnlPutRequest != null)
		{
			streamChnls = XDocument.Parse(chnlPutRequest);
			if (streamChnls.Root == null)
				throw new ParsingException("Ошибка при чтении xml");
			ns = streamChnls.Root.GetDefaultNamespace();
			// Success needs a statusString equal to OK, ignoring case; First throws
			// InvalidOperationException if the reply has no such element.
			var putResponceStatusEl = streamChnls.Root.Descendants(ns + "statusString").First();
			if (putResponceStatusEl.Value.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Static, so one instance is shared by every PsiaClient and subclass.
	/// </summary>
	protected static readonly RateLimitedLogger Logger = new RateLimitedLogger(60000, false);
}
