/*
 * Turns an SDP description from an RTSP DESCRIBE answer into the settings needed to set up each
 * wanted stream, and then reads the SETUP answers. ConfigureStreams cuts the SDP into media
 * sections with SplitMediaSections and hands the first matching section of each requested kind to
 * the video, audio-in, audio-out or metadata step. Each step fills in a payload type, a track id
 * or control path, a clock rate and, for audio, a codec object. StreamFlags is the shared record
 * of which kinds worked (A video, B audio input, C audio output, D metadata), and
 * ResolvedStreamType is derived from it at the end. ParseSetupResponse stores the timeout, session
 * id and channels; the other Parse methods reuse a stored session id and parse one only when none
 * is set.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Protocols.RtspRtp.Rtsp;

#endregion

/// <summary>
/// Этот класс представляет информацию о сетевом видеопотоке для Rtsp протокола
/// </summary>
public abstract partial class SdpTrackParser
{
	#region Fields

	public string SessionName;
	public int StreamNumber;
	public bool IsIpv6Enabled;
	public string VideoCodecLine;

	/// <summary>
	/// RTP channel or client port taken from the SETUP response.
	/// </summary>
	public string RtpChannel;

	/// <summary>
	/// RTCP channel or client port taken from the SETUP response.
	/// </summary>
	public string RtcpChannel;

	/// <summary>
	/// Контрол урла для видео потока.
	/// </summary>
	public string TrackId;

	/// <summary>
	/// Контрол урла для аудио потока.
	/// </summary>
	public string AudioTrackId;

	/// <summary>
	/// Контрол урла для передачи аудио на камеру.
	/// </summary>
	public string OutputAudioTrackId;

	/// <summary>
	/// Контрол урла для метаданных потока.
	/// </summary>
	public string MetadataTrackId;

	/// <summary>
	/// RTP channel taken from the transport header.
	/// </summary>
	public string SetupRtpChannel;

	/// <summary>
	/// RTCP channel taken from the transport header.
	/// </summary>
	public string SetupRtcpChannel;

	public string ControlRtpChannel;

	public string ControlRtcpChannel;

	public string SessionRtpChannel;

	public string SessionRtcpChannel;

	public string SessionId;
	public string SessionInfo;

	/// <summary>
	/// Codec chosen by ParseAudioMedia from the rtpmap name or from CodecName; it is left untouched
	/// when audio parsing fails.
	/// </summary>
	public CodecBase AudioCodec;

	/// <summary>
	/// Codec chosen by ParseAudioOutputMedia for the send-only audio section; it may stay unset
	/// when the codec name is unknown.
	/// </summary>
	public Gardalor.IpDevices.OutputSoundCodecs.OutputSoundCodec OutputAudioCodec;

	#region Связка NetworkStreamType и булевых значений

	/// <summary>
	/// Set by the caller before ConfigureStreams; it decides which kinds of SDP section are
	/// searched for.
	/// </summary>
	public NetworkStreamType RequestedStreamType;
	/// <summary>
	/// Output of ConfigureStreams, derived from StreamFlags once kinds missing from the SDP have
	/// been dropped.
	/// </summary>
	public NetworkStreamType ResolvedStreamType;
	/// <summary>
	/// Shared state of the parse: FlagA is video, FlagB audio input, FlagC audio output and FlagD
	/// metadata, as set by the Configure and Parse methods below.
	/// </summary>
	public StateFlags StreamFlags;

	#endregion

	#endregion

	#region Properties
	private VideoCodec2 setupState;
	public virtual VideoCodec2 SetupState {
		get { return setupState; }
		set { setupState = value; }
	}
	#endregion

	#region Constants

	/// <summary>
	/// Used when the timeout in a SETUP answer is present but cannot be parsed.
	/// </summary>
	protected const int DefaultTimeoutSeconds = 60; // in seconds

	#endregion

	#region SdpFields
	public string MediaSection;
	public string LastSdpResponse;
	public string ContentBase;
	public string AuthorizationHeader;
	/// <summary>
	/// When not empty, this replaces the codec name read from rtpmap in ParseAudioMedia;
	/// ApplySettings fills it.
	/// </summary>
	public string CodecName = String.Empty;

	/// <summary>
	/// Payload types stay -1 until their section has been parsed.
	/// </summary>
	public int VideoPayloadType = -1;
	public int AudioPayloadType = -1;
	public int OutputAudioPayloadType = -1;
	public int MetadataPayloadType = -1;

	public string ServerName = UrlQueryBuilder.ProductName;

	/// <summary>
	/// Starts at 60 and is later replaced by settings, by TimeoutOverride or by the SETUP answer.
	/// </summary>
	public int TimeoutSeconds = DefaultTimeoutSeconds;

	#endregion SdpFields

	#region Private Fields

	/// <summary>
	/// Clock rate per payload type. Entries are added with Dictionary.Add, so each payload type may
	/// be entered only once, and -1 is stored for types that GetDefaultClockRate does not know.
	/// </summary>
	public Dictionary<int, int> PayloadClockRates = new Dictionary<int, int>();

	public int ChannelCount = 1;

	public int VideoBitrate;

	public bool UseRtspTcp;

	public bool DisableRtspKeepAlive, DisableRtcpReports;

	/// <summary>
	/// When true, a track id is first taken from 'track…' text or from an 'xxxID=' value, before
	/// the control attribute is read.
	/// </summary>
	public bool ParseTrackIds = true;

	public DigestChallenge Challenge;

	/// <summary>
	/// Keeps the control value only when it is absolute, that is when it contains 'rtsp'; a
	/// relative value is moved into the track id and this field is emptied.
	/// </summary>
	public string VideoControlPath = "";

	public string AudioControlPath = "";

	public string OutputAudioControlPath = "";

	public string MetadataControlPath = "";

	public bool IsMetadataEnabled;

	public bool IsRtpStarted = true;

	public bool KeepRequestUrl;
	public bool SupportsGetParameter;
	public bool UseTrafficControl;
	public string StreamOptions;

	public bool IsPlaying;
	public bool HasMetadata;
	public bool IsInterleaved;
	public bool IsMulticast;
	public bool IsSecure;

	public int JitterBufferSize = 0;
	/// <summary>
	/// When set, ParseSetupResponse uses this value instead of the timeout in the answer.
	/// </summary>
	public int? TimeoutOverride;

	public GBitOrder BitOrder;

	/// <summary>
	/// Событие, срабатывающее, когда требуется нужно переформатировать видеопоток
	/// </summary>
	public EventHandler VideoFormatError;

	#region RegEx

	// частица регулярного выражния, отвечающая за парсинг видеопотока
	protected const string VideoMediaPattern = @"m\s?=\s?video";

	// частица регулярного выражния, отвечающая за парсинг аудиопотока
	protected const string AudioMediaPattern = @"m\s?=\s?audio";
	/// <summary>
	/// Built in the constructor from the patterns given, so a derived parser can change how video
	/// and audio sections are recognised.
	/// </summary>
	protected readonly Regex VideoMediaRegex;
	protected readonly Regex AudioMediaRegex;

	/// <summary>
	/// Looks for the value of the control attribute
	/// </summary>
	private static readonly Regex ControlUrlRegex = new Regex(@"control\s*:\s*/?(?<controlUrl>[\w-\._~:/%?#\[\]@!\$&'()\+,;=]+)", RegexOptions.IgnoreCase);

	/// <summary>
	/// RegEx component looks for an audio section marked as sendonly
	/// </summary>
	protected readonly Regex AudioSendOnlyRegex =
		new Regex("m\\s?=\\s?audio.*a\\s?=\\s?sendonly");

	/// <summary>
	/// RegEx component looks for payloadType and codec on a rtpmap attribute
	/// </summary>
	protected readonly Regex RtpmapRegex =
		new Regex("rtpmap:(?<payloadType>\\d+)\\s(?<codecName>\\w+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
	#endregion RegEx

	#endregion

	#region Ctor

	/// <summary>
	/// The default patterns are the same as VideoMediaPattern and AudioMediaPattern; they are
	/// compiled once here and then used by IsVideoMedia and IsAudioMedia.
	/// </summary>
	protected SdpTrackParser(string videoPattern = @"m\s?=\s?video", string audioPattern = @"m\s?=\s?audio")
	{
		VideoMediaRegex = new Regex(videoPattern);
		AudioMediaRegex = new Regex(audioPattern);
	}
	/// <summary>
	/// Copies the connection settings. A non-empty AudioEncodingName forces the input audio codec
	/// choice, and TimeoutOverride takes precedence over the timeouts in SETUP answers.
	/// </summary>
	public void ApplySettings(RtspStreamSettings settings)
	{
		TimeoutSeconds = settings.Timeout;
		CodecName = settings.AudioEncodingName;
		ServerName = settings.ProductName;
		UseRtspTcp = settings.UseRtspTcp;
		TimeoutOverride = settings.TimeoutOverride;
		IsInterleaved = settings.IsInterleaved;
		IsSecure = settings.IsSecure;
		BitOrder = settings.BitOrder;
		DisableRtspKeepAlive = settings.DisableRtspKeepAlive;
		DisableRtcpReports = settings.DisableRtcpReports;
	}
	#endregion

	#region Abstract Members

	/// <summary>
	/// A false result only logs and raises VideoFormatError; parsing goes on.
	/// </summary>
	protected abstract bool IsVideoTrack(string section);

	/// <summary>
	/// A false result makes ConfigureVideoTrack, and so ConfigureStreams, fail.
	/// </summary>
	public abstract bool TryParseVideoFormat(string section);

	#endregion

	#region Building of a Setup Command

	/// <summary>
	/// Основной метод, заполняющий требуемые поля в зависимости от типа потока
	/// </summary>
	public virtual bool ConfigureStreams(string sdp, bool useRtpmap)
	{
		// The result replaces LastSdpResponse; the earlier value is passed in along with the new
		// SDP.
		LastSdpResponse = SdpUrlResolver.ResolveBaseUrl(sdp, LastSdpResponse);

		List<string> sections = SplitMediaSections(sdp);

		// Video is handled first because ConfigureVideoTrack resets StreamFlags, so running it
		// later would erase the flags set for audio or metadata. Only a video failure ends this
		// method with false; the other steps always return true and report a missing kind by
		// clearing their flag.
		if (RequestedStreamType == NetworkStreamType.VideoOnly ||
		    RequestedStreamType == NetworkStreamType.VideoAndAudio ||
		    RequestedStreamType == NetworkStreamType.VideoAndMetadata ||
		    RequestedStreamType == NetworkStreamType.VideoAndAudioAndMetadata)
		{
			// The flag is set before the call, and the step clears it again when its kind is
			// missing.
			StreamFlags.FlagA = true;

			if (!ConfigureVideoTrack(sections, useRtpmap))
			{
				return false;
			}
		}

		if (RequestedStreamType == NetworkStreamType.AudioOnly ||
		    RequestedStreamType == NetworkStreamType.VideoAndAudio ||
		    RequestedStreamType == NetworkStreamType.VideoAndAudioAndMetadata)
		{
			StreamFlags.FlagB = true;

			if (!ConfigureAudioInput(sections, useRtpmap))
			{
				return false;
			}
		}

		// Audio output is configured only when it is requested on its own, never together with
		// other kinds.
		if (RequestedStreamType == NetworkStreamType.AudioOutput)
		{
			StreamFlags.FlagC = true;

			if (!ConfigureAudioOutput(sections, useRtpmap))
			{
				return false;
			}
		}

		if (RequestedStreamType == NetworkStreamType.MetadataOnly ||
		    RequestedStreamType == NetworkStreamType.VideoAndMetadata ||
		    RequestedStreamType == NetworkStreamType.VideoAndAudioAndMetadata)
		{
			StreamFlags.FlagD = true;

			if (!ConfigureMetadata(sections, useRtpmap))
			{
				return false;
			}
		}

		// Example: VideoAndAudio is requested but the SDP has no audio section, so
		// ConfigureAudioInput clears FlagB and the result is VideoOnly. Flag combinations with no
		// branch here, such as B and D without A, leave ResolvedStreamType as it was.
		if (StreamFlags.FlagA &&
		    StreamFlags.FlagB &&
		    StreamFlags.FlagD)
		{
			ResolvedStreamType = NetworkStreamType.VideoAndAudioAndMetadata;
		}
		else if (StreamFlags.FlagA &&
		         StreamFlags.FlagB &&
		         !StreamFlags.FlagD)
		{
			ResolvedStreamType = NetworkStreamType.VideoAndAudio;
		}
		else if (StreamFlags.FlagA &&
		         !StreamFlags.FlagB &&
		         StreamFlags.FlagD)
		{
			ResolvedStreamType = NetworkStreamType.VideoAndMetadata;
		}
		else if (StreamFlags.FlagA &&
		         !StreamFlags.FlagB &&
		         !StreamFlags.FlagD)
		{
			ResolvedStreamType = NetworkStreamType.VideoOnly;
		}
		else if (!StreamFlags.FlagA &&
		         !StreamFlags.FlagB &&
		         StreamFlags.FlagD)
		{
			ResolvedStreamType = NetworkStreamType.MetadataOnly;
		}
		else if (!StreamFlags.FlagA &&
		         StreamFlags.FlagB &&
		         !StreamFlags.FlagD)
		{
			ResolvedStreamType = NetworkStreamType.AudioOnly;
		}
		else if (StreamFlags.FlagC)
		{
			ResolvedStreamType = NetworkStreamType.AudioOutput;
		}

		return true;
	}

	public virtual bool ParseSetupResponse(string response, bool option)
	{
		// собираем информацию о том, на какой срок действительна сессия stream-а. Таймаут стандартный.
		if (TimeoutOverride.HasValue)
		{
			TimeoutSeconds = TimeoutOverride.Value;
		}
		else
		{
			// Nothing is given as an end character, so for 'Session: 4711;timeout=30' the value
			// read is '30'.
			string timeout = TextParser.ExtractBetweenChars(response, "timeout", new []{'='}, new char[0]);

			// An empty value keeps the current TimeoutSeconds. A non-numeric value is replaced by
			// 60, because a failed TryParse has already written 0 into the field.
			if (!String.IsNullOrEmpty(timeout) && !Int32.TryParse(timeout, out TimeoutSeconds))
			{
				TimeoutSeconds = DefaultTimeoutSeconds;
				LogFacade.LogDebugMessage(
					"Не удалось распарсить значение таймаута кип-аливов. Будет использоваться значение, заданное заранее или значение по умолчанию");
			}
		}

		// Here SessionId is overwritten on every call, unlike in the other Parse methods.
		if (!TryParseSessionId(response, out SessionId))
		{
			return false;
		}

		// The out arguments write straight into RtpChannel and RtcpChannel, so both become empty
		// strings when parsing fails.
		if (!TryParseInterleavedChannels(response, out RtpChannel, out RtcpChannel))
		{
			return false;
		}

		return true;
	}

	public virtual bool ParseTransportHeader(string response, bool option)
	{
		if (!TryParseInterleavedChannels(response, out SetupRtpChannel, out SetupRtcpChannel))
		{
			return false;
		}

		// A session id stored by an earlier answer is kept; only a missing one is looked for in
		// this response.
		if (SessionId == null)
		{
			if (!TryParseSessionId(response, out SessionId))
			{
				return false;
			}
		}

		return true;
	}

	public virtual bool ParseControlTransport(string response, bool option)
	{
		// Same steps as ParseTransportHeader, but the channels go into the Control pair of fields.
		if (!TryParseInterleavedChannels(response, out ControlRtpChannel, out ControlRtcpChannel))
		{
			return false;
		}

		if (SessionId == null)
		{
			if (!TryParseSessionId(response, out SessionId))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Unlike the other Parse methods, a missing session id is only logged here, and the result
	/// depends on the channels alone.
	/// </summary>
	public virtual bool ParseSessionHeader(string response)
	{
		if (!TryParseInterleavedChannels(response, out SessionRtpChannel, out SessionRtcpChannel))
		{
			return false;
		}

		if (SessionId == null)
		{
			if (!TryParseSessionId(response, out SessionId))
			{
				LogFacade.LogErrorMessage(string.Format("Could not get the session number from: {0}", response));
			}
		}

		return true;
	}
	#endregion

	#region Sdp Parsing

	protected virtual bool ConfigureVideoTrack(List<string> sections, bool useRtpmap)
	{
		// FirstOrDefault yields null when no section matches the video pattern.
		string videoSection = sections.FirstOrDefault(IsVideoMedia);

		if (!TryParsePayloadType(useRtpmap, videoSection, out VideoPayloadType))
		{
			LogFacade.LogDebugMessage("Error while parsing videoTrack info. Can't parse payload type.");
			return false;
		}

		if (!IsVideoTrack(videoSection))
		{
			OnVideoFormatError(videoSection);
		}

		MediaSection = TextParser.ExtractBetweenChars(videoSection, "0", new[] { ' ' }, new[] { ' ' });
		string videoId = null;
		if (ParseTrackIds)
		{
			// A line 'a=control:trackID=1' gives 'trackID=1'. When no 'trac…k' text follows, only
			// 'track' is left, and the videoID= value is tried instead.
			TrackId = ("track" + TextParser.ExtractBetweenChars(videoSection, "trac", new[] { 'k' }, new[] { '%', '?' }));
			if (TrackId == "track")
			{
				videoId = TextParser.ExtractBetweenChars(videoSection, "videoID", new[] { '=' }, new[] { '%', '?' });
				TrackId = ("videoID=" + videoId);
			}
		}

		// For IPv6 link-local hosts ('[fe80') the control URL is read with ControlUrlRegex rather
		// than the ':'-delimited extraction, because such hosts contain ':' characters.
		bool isLinkLocal = IsIpv6Enabled && StringExtensions.ContainsIgnoreCase(videoSection, "[fe80");

		VideoControlPath = isLinkLocal ? ExtractControlUrl(videoSection) : TextParser.ExtractBetweenChars(videoSection, "control", new[] { ':' }, new[] { '%' });
		// A relative value such as '/trackID=1' becomes TrackId 'trackID=1' (the leading '/' is
		// cut) unless a videoID was found. An absolute rtsp URL or an empty value empties TrackId
		// and keeps VideoControlPath.
		if (!String.IsNullOrEmpty(VideoControlPath) && !VideoControlPath.Contains("rtsp"))
		{
			if (String.IsNullOrEmpty(videoId))
			{
				TrackId = VideoControlPath[0] != '/' ? VideoControlPath : VideoControlPath.Substring(1);
			}
			VideoControlPath = string.Empty;
		}
		else
		{
			TrackId = string.Empty;
		}

		// 'a=rtpmap:96 H264/90000' gives 90000. The lazy '.*?' can run past the rtpmap line,
		// because the section has no '\n' left in it.
		Match controlMatch = Regex.Match(videoSection, @"rtpmap:.*?/(?<value>\d+)");
		int clockRate;
		if (Int32.TryParse(controlMatch.Groups["value"].Value, out clockRate))
		{
			// Add throws if this payload type is already in the dictionary.
			PayloadClockRates.Add(VideoPayloadType, clockRate);
		}
		else
		{
			// For a dynamic type such as 96 without a rate, the stored value is -1.
			PayloadClockRates.Add(VideoPayloadType, GetDefaultClockRate(VideoPayloadType));
		}

		// b=AS is the bandwidth line. VideoBitrate becomes 0 when it is absent, since a failed
		// TryParse writes 0.
		Match bitSpeedMatch = Regex.Match(videoSection, @"b=AS:(?<value>\d+)");
		Int32.TryParse(bitSpeedMatch.Groups["value"].Value, out VideoBitrate);

		if (!TryParseVideoFormat(videoSection))
		{
			return false;
		}

		// Clears flags left from an earlier run; ConfigureStreams sets B, C and D only after this
		// call returns.
		StreamFlags.Reset();
		StreamFlags.FlagA = true;

		return true;
	}

	/// <summary>
	/// Splits on '%%', the line end that SplitMediaSections produces for CRLF text, and returns the
	/// first control value found, or an empty string. The regex character class also accepts '%',
	/// so lines ending in a single '%' (LF-only input) are not separated.
	/// </summary>
	private static string ExtractControlUrl(string section)
	{
		foreach (string line in section.Split(new[] { "%%" }, StringSplitOptions.None))
		{
			Match match = ControlUrlRegex.Match(line);

			if (match.Success)
			{
				return match.Groups["controlUrl"].Value;
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// Without rtpmap, the first format number after 'RTP/AVP' is used: 'm=video 0 RTP/AVP 96 97'
	/// gives 96. With rtpmap, the text after 'rtpmap:' up to a space or 'H' is used, so 'rtpmap:96
	/// H264/90000' gives 96. On that path a non-numeric value makes Int32.Parse throw instead of
	/// returning false.
	/// </summary>
	private bool TryParsePayloadType(bool useRtpmap, string section, out int payloadType)
	{
		payloadType = -1;

		if (!useRtpmap)
		{
			string value = TextParser.ExtractBetweenChars(section, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });

			if (!String.IsNullOrEmpty(value))
			{
				payloadType = Int32.Parse(value);
			}
			else
			{
				return false;
			}
		}
		else
		{
			payloadType = Int32.Parse(TextParser.ExtractBetweenChars(section, "rtpmap", new[] { ':' }, new[] { ' ', 'H' }));
		}

		return true;
	}

	#region ответственные за разбор аудио- и видеопотоков

	/// <summary>
	/// Разбор строки, отвечающей за аудиопоток
	/// </summary>
	/// <param name="sections">Выделенные ранее строки, описывающие потоки</param>
	protected virtual bool ConfigureAudioInput(List<string> sections, bool useRtpmap)
	{
		try
		{
			// Only the first section matching AudioMediaRegex is used.
			string audioSection = sections.FirstOrDefault(IsAudioMedia);
			if (!String.IsNullOrEmpty(audioSection))
			{
				ParseAudioMedia(audioSection);
			}
			else
			{
				StreamFlags.FlagB = false;
				LogFacade.LogDebugMessage("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}

		}
		catch (Exception ex)
		{
			// Any exception from ParseAudioMedia, including parse errors and
			// UnsupportedCodecException, only drops audio; the method still returns true.
			LogFacade.LogDebugException(ex, "Ошибка парсинга аудио");
			StreamFlags.FlagB = false;
		}

		return true;
	}

	/// <summary>
	/// Разбор строки, отвечающей за создание канала для передачи аудио
	/// </summary>
	/// <param name="sections">Выделенные ранее строки, описывающие потоки</param>
	protected virtual bool ConfigureAudioOutput(List<string> sections, bool useRtpmap)
	{
		try
		{
			// The match can span the whole section, since sections hold no '\n' for '.' to stop
			// at, so an a=sendonly line anywhere after the audio m-line qualifies.
			string outputSection = sections.FirstOrDefault(IsAudioSendOnlyMedia);

			if (!String.IsNullOrEmpty(outputSection))
			{
				ParseAudioOutputMedia(outputSection);
			}
			else
			{
				StreamFlags.FlagC = false;
				LogFacade.LogDebugMessage("В RTP-сообщении отсутствует информация о канале передачи звука на камеру. Возможно, устройство не поддерживает передачу звука.");
			}
		}
		catch (Exception ex)
		{
			LogFacade.LogDebugException(ex, "Ошибка парсинга аудио для передачи на камеру");
			StreamFlags.FlagC = false;
		}

		return true;
	}

	/// <summary>
	/// Разбор строки, отвечающей за метаданные
	/// </summary>
	/// <param name="sections">Выделенные ранее строки, описывающие потоки</param>
	protected virtual bool ConfigureMetadata(List<string> sections, bool useRtpmap)
	{
		try
		{
			// m=application sections are preferred; m=event is tried only when there is none.
			Regex mediaRegex = new Regex(@"m\s?=\s?application");
			string metadataSection = sections.FirstOrDefault(mediaRegex.IsMatch);
			if (String.IsNullOrEmpty(metadataSection))
			{
				mediaRegex = new Regex(@"m\s?=\s?event");
				metadataSection = sections.FirstOrDefault(mediaRegex.IsMatch);
			}

			if (String.IsNullOrEmpty(metadataSection))
			{
				StreamFlags.FlagD = false;
			}
			else
			{
				// Exceptions thrown while parsing clear FlagD in the catch below, and the method
				// still returns true.
				ParseMetadataMedia(metadataSection);
			}
		}
		catch (Exception ex)
		{
			LogFacade.LogDebugException(ex, "Ошибка парсинга метаданных");
			StreamFlags.FlagD = false;
		}

		return true;
	}

	#endregion

	/// <summary>
	/// Similar to RTP's timestamp, SamplingFrequency indicates how to map between
	/// SamplingIndex and actual sampling value.
	/// For example, if the "samplingFrequencyIndex" is equal to 5, the corresponding
	/// sampling frequency will be 32000.
	/// </summary>
	protected static int GetDefaultClockRate(int payloadType)
	{
		// http://www.iana.org/assignments/rtp-parameters/rtp-parameters.xml
		switch (payloadType)
		{
			// Static RTP payload types: most audio types run at 8000 Hz and the video types at
			// 90000 Hz. Dynamic types and unknown ones give -1, which callers store as it is.
			case 0: // PCMU
			case 2: // G721
			case 3: // GSM
			case 4: // G723
			case 5: // DVI4
			case 7: // LPC
			case 8: // PCMA
			case 9: // G722
			case 12: // QCELP
			case 15: // G728
			case 18: // G729
				return 8000;
			case 6: // DVI4
				return 16000;
			case 10: // L16_2
			case 11: // L16
				return 44100;
			case 16: // DVI4
				return 11025;
			case 17: // DVI4
				return 22050;
			case 14: // MPA
			case 25: // CelB
			case 26: // JPEG
			case 28: // nv
			case 31: // H261
			case 32: // MPV
			case 33: // MP2T
			case 34: // H263
				return 90000;
			default:
				return -1;
		}
	}

	/// <summary>
	/// Выделяет строки о поддерживаемых видео-, аудио- и метапотоках из сообщения, возвращенного камерой в ответ на команду Describe
	/// </summary>
	/// <param name="sdp">Информация, возвращенная камерой в ответ на команду Describe</param>
	protected List<string> SplitMediaSections(string sdp)
	{
		// Example: 'v=0\r\nm=video 0 RTP/AVP 96\r\na=control:trackID=1\r\n' gives one section,
		// 'm=video 0 RTP/AVP 96%%a=control:trackID=1%%'.
		List<string> sections = new List<string>();
		StringBuilder current = new StringBuilder();

		// '\r' becomes '%' and each kept line gets one more '%', so CRLF lines end in '%%' and
		// LF-only lines end in '%'. The extraction calls use '%' as their line terminator.
		foreach (string line in sdp.Replace("\r", "%").Split(new[] { '\n' }))
		{
			if (!String.IsNullOrEmpty(line))
			{
				// Any line starting with 'm' opens a new section. Lines before the first one
				// (session-level lines) are dropped, because current is still empty then.
				if (line[0] == 'm')
				{
					if (current.Length != 0)
					{
						sections.Add(current.ToString());
						current.Clear();
					}
					current.Append(line);
					current.Append("%");
				}
				else
				{
					if (current.Length != 0)
					{
						current.Append(line);
						current.Append("%");
					}
				}
			}
		}

		// Adds the last section, which no later m-line has closed.
		if (current.Length != 0)
		{
			sections.Add(current.ToString());
		}

		return sections;
	}

	#region Парсинг аудио- и видеопотоков

	/// <summary>
	/// Разбор строки, описывающей аудиопоток, и выбор аудиодекодера
	/// </summary>
	protected void ParseAudioMedia(string section)
	{
		// A section with no number after 'RTP/AVP' goes to the end of the method and clears FlagB.
		string payload = TextParser.ExtractBetweenChars(section, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
		if (!String.IsNullOrEmpty(payload))
		{
			AudioPayloadType = Int32.Parse(payload);
			string audioId = null;
			if (ParseTrackIds)
			{
				AudioTrackId = ("track" + TextParser.ExtractBetweenChars(section, "trac", new[] { 'k' }, new[] { '%', '?' }));
				if (AudioTrackId == "track")
				{
					audioId = TextParser.ExtractBetweenChars(section, "audioID", new[] { '=' }, new[] { '%', '?' });
					AudioTrackId = ("audioID=" + audioId);
				}
			}

			// Control path and track id follow the same rules as in ConfigureVideoTrack.
			AudioControlPath = TextParser.ExtractBetweenChars(section, "control", new[] { ':' }, new[] { '%' });
			if (!String.IsNullOrEmpty(AudioControlPath) && !AudioControlPath.Contains("rtsp"))
			{
				if (String.IsNullOrEmpty(audioId))
				{
					AudioTrackId = AudioControlPath[0] != '/' ? AudioControlPath : AudioControlPath.Substring(1);
				}
				AudioControlPath = string.Empty;
			}
			else
			{
				AudioTrackId = string.Empty;
			}

			var controlMatch = System.Text.RegularExpressions.Regex.Match(section, @"rtpmap:.*?/(?<value>\d+)");
			int clockRate;
			// Checked first because a payload type already entered, for example by the video step,
			// would make Add throw.
			if (!PayloadClockRates.ContainsKey(AudioPayloadType))
			{
				if (Int32.TryParse(controlMatch.Groups["value"].Value, out clockRate))
				{
					PayloadClockRates.Add(AudioPayloadType, clockRate);
				}
				else
				{
					PayloadClockRates.Add(AudioPayloadType, GetDefaultClockRate(AudioPayloadType));
				}
			}

			string lowered = section.ToLower();
			string codec;
			if (String.IsNullOrEmpty(CodecName))
			{
				// 'a=rtpmap:8 PCMA/8000' is lowercased, so the name read is 'pcma'. A configured
				// CodecName is used as it is, without lowercasing.
				codec = TextParser.ExtractBetweenChars(lowered, "rtpmap", new[] { ' ' }, new[] { '/' });
			}
			else
			{
				codec = CodecName;
			}

			// The order of the tests matters because the names overlap: 'adpcm' and 'l16' must be
			// tested before the plain 'pcm' case.
			if (codec.Contains("mpeg"))
			{
				string mode = TextParser.ExtractBetweenChars(lowered, "mode", new[] { ';' }, new[] { '%' });
				string config = TextParser.ExtractBetweenChars(mode, "config", new[] { '=' }, new[] { ';' });
				// Int32.Parse throws when one of these fmtp values is missing; ConfigureAudioInput
				// catches that and drops audio.
				int sizeLength = Int32.Parse(TextParser.ExtractBetweenChars(mode, "SizeLength", new[] { '=' }, new[] { ';' }));
				int indexLength = Int32.Parse(TextParser.ExtractBetweenChars(mode, "IndexLength", new[] { '=' }, new[] { ';' }));
				int indexDeltaLength = Int32.Parse(TextParser.ExtractBetweenChars(mode, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
				int bitrate;
				Int32.TryParse(TextParser.ExtractBetweenChars(mode, "bitrate", new[] { '=' }, new[] { ';' }), out bitrate);
				AudioCodec = new AacConfigCodec(config, sizeLength, indexLength, indexDeltaLength, bitrate);
			}
			else if (codec.Contains("726"))
			{
				// 'a=rtpmap:97 g726-32/8000' gives 32 * 1000 = 32000 bit/s at 8000 Hz; with no
				// rate given, 8000 is used.
				Match g726Match = Regex.Match(lowered, @"a=rtpmap\s*:\s*\d+\s*g726-(?<bitRate>\d+)(/(?<sampleRate>\d+))?(/(?<channels>\d+))?", RegexOptions.IgnoreCase);
				string bitRate = g726Match.Groups["bitRate"].Value;
				string sampleRate = g726Match.Groups["sampleRate"].Value;
				AudioCodec = new G726Codec(Int32.Parse(bitRate) * 1000, BitOrder, !String.IsNullOrEmpty(sampleRate) ? Int32.Parse(sampleRate) : 8000);
			}
			else if (codec.Contains("7221"))
			{
				// from the RTP Payload Format for the G.722.1 Codec
				// RFC: 5577 page 7
				// Name: G7221
				Match rtpmap = Regex.Match(lowered, @"a=rtpmap\s*:\s*\d+\s*G7221\s*.\s*(?<bitrate>\d+)", RegexOptions.IgnoreCase);
				string bitRate = rtpmap.Groups["bitrate"].Value;
				// With no bitrate the audio kind is dropped and no codec is created.
				if (String.IsNullOrEmpty(bitRate))
				{
					StreamFlags.FlagB = false;
					LogFacade.LogDebugMessage("Аудиокодек G722.1. Не удалось определить BitRate");
					return;
				}
				else
				{
					int parsedBitRate = StringExtensions.ParseIntOrDefault(bitRate, 0);
					const int sampleRate = 16000;
					AudioCodec = new G7221Codec(parsedBitRate, sampleRate);
				}
			}
			else if (codec.Contains("amr"))
			{
				AudioCodec = new AmrCodec();
			}
			else if (codec.Contains("pcma"))
			{
				// 'pcma/16000/2' gives 16000 Hz and 2 channels; missing parts default to 8000 Hz
				// and 1 channel.
				Match rtpmap = Regex.Match(lowered, @"pcma/(?<sampleRate>\d+)(/(?<channels>\d+))?");
				string sampleRate = rtpmap.Groups["sampleRate"].Value;
				string channels = rtpmap.Groups["channels"].Value;
				AudioCodec = new G711ACodec
					(
						!String.IsNullOrEmpty(sampleRate) ? Int32.Parse(sampleRate) : 8000,
						!String.IsNullOrEmpty(channels) ? Int32.Parse(channels) : 1
					);
			}
			else if (codec.Contains("pcmu"))
			{
				// note: ffmpeg specify codec name "pcmu" for 'audio/basic'
				Match rtpmap = Regex.Match(lowered, @"pcmu/(?<sampleRate>\d+)(/(?<channels>\d+))?");
				string sampleRate = rtpmap.Groups["sampleRate"].Value;
				string channels = rtpmap.Groups["channels"].Value;
				AudioCodec = new G711UCodec
					(
						!String.IsNullOrEmpty(sampleRate) ? Int32.Parse(sampleRate) : 8000,
						!String.IsNullOrEmpty(channels) ? Int32.Parse(channels) : 1
					);
			}
			else if (codec.Contains("adpcm"))
			{
				int sampleRate = 8000;
				// 'adpcm/16000' gives 16000; when nothing can be parsed, the rate goes back to
				// 8000.
				if (!Int32.TryParse(TextParser.ExtractBetweenChars(lowered, "adpcm", new[] { '/' }, new[] { '%', ' ' }), out sampleRate))
				{
					sampleRate = 8000;
				}
				AudioCodec = new ImaAdpcmFormat(sampleRate, GBitOrder.MSB16);
			}
			else if (codec.Contains("mpa"))
			{
				AudioCodec = new MpegAudioFormat();
			}
			else if (codec.Contains("l16"))
			{
				//example: a=rtpmap:115 L16/8001/1
				Match rtpmap = Regex.Match(lowered, @"l\s*(?<bitsPerSample>\d+)(/(?<sampleRate>\d+))?(/(?<channels>\d+))?");
				Match rtpmap2 = Regex.Match(lowered, @"l16/(?<sampleRate>\d+)(/(?<channels>\d+))?");
				// rtpmap2 is used only when the first pattern fails. It has no bitsPerSample
				// group, so CreatePcmFormat then falls back to 16 bits.
				Match rtpmap3 = rtpmap.Success ? rtpmap : rtpmap2;
				AudioCodec = CreatePcmFormat(rtpmap3, GBitOrder.LSB16);
			}
			else if (codec.Contains("pcm"))
			{
				Match rtpmap = Regex.Match(lowered, @"pcm/(?<sampleRate>\d+)(/(?<channels>\d+))?");
				// This pattern has no bitsPerSample group, so 16 bits is always used here.
				AudioCodec = CreatePcmFormat(rtpmap, GBitOrder.MSB16);
			}
			else if (String.IsNullOrEmpty(codec))
			{
				// With no codec name, only static payload types 0 (PCMU), 8 (PCMA) and 14 (MPA)
				// are accepted.
				if (AudioPayloadType == 0)
				{
					AudioCodec = new G711UCodec();
				}
				else if (AudioPayloadType == 8)
				{
					AudioCodec = new G711ACodec();
				}
				else if (AudioPayloadType == 14)
				{
					AudioCodec = new MpegAudioFormat();
				}
				else
				{
					// The exception is caught in ConfigureAudioInput, which clears FlagB.
					throw new UnsupportedCodecException(section);
				}
			}
			else
			{
				LogFacade.LogDebugMessage("Macroscop не поддерживает тип кодека " + codec);
				throw new UnsupportedCodecException(section);
			}

			StreamFlags.FlagB = true;
			return;
		}

		StreamFlags.FlagB = false;
		LogFacade.LogDebugMessage("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
	}

	/// <summary>
	/// Each missing group falls back to its default: 'l16/8000' gives 8000 Hz, 16 bits and 1
	/// channel.
	/// </summary>
	private PcmAudioFormat CreatePcmFormat(Match match, GBitOrder bitOrder, int defaultChannels = 1, int defaultBitsPerSample = 16, int defaultSampleRate = 8000)
	{
		string chanString = match.Groups["channels"].Value;
		string bpsString = match.Groups["bitsPerSample"].Value;
		string srateString = match.Groups["sampleRate"].Value;

		int channels = String.IsNullOrEmpty(chanString) ? defaultChannels : Int32.Parse(chanString);
		int bitsPerSample = String.IsNullOrEmpty(bpsString) ? defaultBitsPerSample : Int32.Parse(bpsString);
		return new PcmAudioFormat(String.IsNullOrEmpty(srateString) ? defaultSampleRate : Int32.Parse(srateString), bitsPerSample, channels, bitOrder);
	}

	/// <summary>
	/// Разбор канала создания и передачи звука на камеру
	/// </summary>
	/// <param name="section">Строка, содержащая информацию о передаче аудио</param>
	protected void ParseAudioOutputMedia(string section)
	{
		// The same buffer length is passed to every output codec created below.
		const int bufferLength = 1200;

		string payload = TextParser.ExtractBetweenChars(section, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
		if (!String.IsNullOrEmpty(payload))
		{
			OutputAudioPayloadType = Int32.Parse(payload);
			string audioId = null;
			if (ParseTrackIds)
			{
				OutputAudioTrackId = ("track" + TextParser.ExtractBetweenChars(section, "trac", new[] { 'k' }, new[] { '%', '?' }));
				if (OutputAudioTrackId == "track")
				{
					audioId = TextParser.ExtractBetweenChars(section, "audioID", new[] { '=' }, new[] { '%', '?' });
					OutputAudioTrackId = ("audioID=" + audioId);
				}
			}

			OutputAudioControlPath = TextParser.ExtractBetweenChars(section, "control", new[] { ':' }, new[] { '%' });
			if (!String.IsNullOrEmpty(OutputAudioControlPath) && !OutputAudioControlPath.Contains("rtsp"))
			{
				if (String.IsNullOrEmpty(audioId))
				{
					OutputAudioTrackId = OutputAudioControlPath[0] != '/' ? OutputAudioControlPath : OutputAudioControlPath.Substring(1);
				}
				OutputAudioControlPath = string.Empty;
			}
			else
			{
				OutputAudioTrackId = string.Empty;
			}

			string lowered = section.ToLower();

			// Unlike input audio, CodecName is not consulted; the rtpmap name alone decides the
			// codec.
			string codec = TextParser.ExtractBetweenChars(lowered, "rtpmap", new[] { ' ' }, new[] { '/' });

			if (codec.Contains("mpeg"))
			{
				int bitrate;
				Int32.TryParse(TextParser.ExtractBetweenChars(TextParser.ExtractBetweenChars(lowered, "mode", new[] { ';' }, new[] { '%' }), "bitrate", new[] { '=' }, new[] { ';' }), out bitrate);
				// Only the bitrate comes from the SDP; the rate is fixed at 16000 Hz with one
				// channel.
				OutputAudioCodec = new AACOutputSoundCodec(bitrate, 16000, 1, bufferLength);
			}
			else if (codec.Contains("726"))
			{
				Match g726Match = Regex.Match(lowered, @"a=rtpmap\s*:\s*\d+\s*g726-(?<bitRate>\d+)(/(?<sampleRate>\d+))?(/(?<channels>\d+))?", RegexOptions.IgnoreCase);
				string bitRate = g726Match.Groups["bitRate"].Value;
				string sampleRateText = g726Match.Groups["sampleRate"].Value;
				int sampleRate = !String.IsNullOrEmpty(sampleRateText) ? Int32.Parse(sampleRateText) : 8000;
				OutputAudioCodec = new G726OutputSoundCodec(Int32.Parse(bitRate) * 1000, BitOrder, sampleRate, bufferLength);
			}
			else if (codec.Contains("pcma"))
			{
				var rtpmap = Regex.Match(lowered, @"pcma/(?<sampleRate>\d+)");
				string sampleRateText = rtpmap.Groups["sampleRate"].Value;
				int sampleRate = !String.IsNullOrEmpty(sampleRateText) ? Int32.Parse(sampleRateText) : 8000;
				OutputAudioCodec = new G711AOutputSoundCodec(sampleRate, bufferLength);
			}
			else if (codec.Contains("pcmu"))
			{
				// note: ffmpeg specify codec name "pcmu" for 'audio/basic'
				var rtpmap = Regex.Match(lowered, @"pcmu/(?<sampleRate>\d+)");
				string sampleRateText = rtpmap.Groups["sampleRate"].Value;
				int sampleRate = !String.IsNullOrEmpty(sampleRateText) ? Int32.Parse(sampleRateText) : 8000;
				OutputAudioCodec = new G711UOutputSoundCodec(sampleRate, bufferLength);
			}
			else if (codec.Contains("adpcm"))
			{
				int sampleRate;
				if (!Int32.TryParse(TextParser.ExtractBetweenChars(lowered, "adpcm", new[] { '/' }, new[] { '%', ' ' }), out sampleRate))
				{
					sampleRate = 8000;
				}
				OutputAudioCodec = new IMAOutputSoundCodec(sampleRate, GBitOrder.MSB16, bufferLength);
			}
			else if (codec.Contains("l16"))
			{
				// Here the bits-per-sample group must match, because its value is parsed without a
				// default.
				Match rtpmap = Regex.Match(lowered, @"l\s*(?<BitsPerSample>\d+)(/(?<sampleRate>\d+))?(/(?<channels>\d+))?");
				string sampleRateText = rtpmap.Groups["sampleRate"].Value;
				string channelsText = rtpmap.Groups["channels"].Value;
				string bitsPerSampleText = rtpmap.Groups["BitsPerSample"].Value;
				int sampleRate = !String.IsNullOrEmpty(sampleRateText) ? Int32.Parse(sampleRateText) : 8000;
				int channels = !String.IsNullOrEmpty(channelsText) ? Int32.Parse(channelsText) : 1;
				OutputAudioCodec = new PCMOutputSoundCodec(sampleRate, Int32.Parse(bitsPerSampleText), channels, bufferLength);
			}
			else if (String.IsNullOrEmpty(codec))
			{
				// Payload types other than 0 and 8 leave OutputAudioCodec as it was.
				if (OutputAudioPayloadType == 0)
				{
					OutputAudioCodec = new G711UOutputSoundCodec(bufferLength);
				}
				else if (OutputAudioPayloadType == 8)
				{
					OutputAudioCodec = new G711AOutputSoundCodec(bufferLength);
				}
			}
			else
			{
				// An unknown codec is only logged; FlagC is still set below.
				LogFacade.LogDebugMessage("Macroscop не поддерживает тип кодека " + codec);
			}

			StreamFlags.FlagC = true;
			return;
		}

		StreamFlags.FlagC = false;
		LogFacade.LogDebugMessage("В RTP-сообщении отсутствует информация о канале передачи звука на камеру. Возможно, устройство не поддерживает передачу звука.");
	}

	/// <summary>
	/// Разбор строки, отвечающей за метаданные
	/// </summary>
	/// <param name="section">Выделенная ранее строка, описывающая метаданные</param>
	protected void ParseMetadataMedia(string section)
	{
		string payload = TextParser.ExtractBetweenChars(section, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });

		if (!String.IsNullOrEmpty(payload))
		{
			// Track id and control path are handled as for video and audio, with metadataID= as
			// the fallback key.
			MetadataPayloadType = Int32.Parse(payload);
			string metadataId = null;
			if (ParseTrackIds)
			{
				MetadataTrackId = "track" + TextParser.ExtractBetweenChars(section, "trac", new[] { 'k' }, new[] { '%', '?' });
				if (MetadataTrackId == "track")
				{
					metadataId = TextParser.ExtractBetweenChars(section, "metadataID", new[] { '=' }, new[] { '%', '?' });
					MetadataTrackId = "metadataID=" + metadataId;
				}
			}

			MetadataControlPath = TextParser.ExtractBetweenChars(section, "control", new[] { ':' }, new[] { '%' });
			if (!string.IsNullOrEmpty(MetadataControlPath) && !MetadataControlPath.Contains("rtsp"))
			{
				if (string.IsNullOrEmpty(metadataId))
				{
					MetadataTrackId = MetadataControlPath[0] != '/' ? MetadataControlPath : MetadataControlPath.Substring(1);
				}
				MetadataControlPath = String.Empty;
			}
			else
			{
				MetadataTrackId = String.Empty;
			}

			// FlagD is set before the clock rate is stored.
			StreamFlags.FlagD = true;

			Match controlMatch = Regex.Match(section, @"rtpmap:.*?/(?<value>\d+)");
			int clockRate;
			if (Int32.TryParse(controlMatch.Groups["value"].Value, out clockRate))
			{
				// No ContainsKey test here, so Add throws if the payload type was already entered;
				// ConfigureMetadata then clears FlagD.
				PayloadClockRates.Add(MetadataPayloadType, clockRate);
				return;
			}

			PayloadClockRates.Add(MetadataPayloadType, GetDefaultClockRate(MetadataPayloadType));
			return;
		}

		StreamFlags.FlagD = false;
		LogFacade.LogDebugMessage("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
	}

	/// <summary>
	/// Выделение session из где-либо найденной строки
	/// </summary>
	protected static bool TryParseSessionId(string response, out string sessionId)
	{
		// 'Session: 12345678;timeout=60' gives ' 12345678', which is cut at ';' and then trimmed
		// of spaces to '12345678'.
		sessionId = TextParser.ExtractBetweenChars(response, "Session", new[] { ':' }, new[] { ';', '\n', '\r' });
		sessionId = sessionId.Trim(new[] { ' ' });

		if (String.IsNullOrEmpty(sessionId))
		{
			LogFacade.LogDebugMessage("Error while processing SETUP response. Can't parse Session Header.");
			return false;
		}

		return true;
	}

	protected static bool TryParseInterleavedChannels(string response, out string rtpChannel, out string rtcpChannel)
	{
		// Both outputs are emptied first, so a failed parse leaves empty strings in the fields
		// passed by the caller.
		rtpChannel = rtcpChannel = "";
		// 'interleaved=0-1' gives RTP '0' and, below, RTCP '1'.
		string rtp = TextParser.ExtractBetweenChars(response, "interleaved", new[] { '=' }, new[] { '-' });
		if (String.IsNullOrEmpty(rtp))
		{
			// Without interleaved channels, UDP client ports are used instead:
			// 'client_port=5000-5001' gives '5000' and '5001'.
			rtp = TextParser.ExtractBetweenChars(response, "client_port", new[] { '=' }, new[] { '-' });
			if (String.IsNullOrEmpty(rtp))
			{
				LogFacade.LogDebugMessage("Error while processing SETUP response. Can't parse RTP interleaved channel.");
				return false;
			}
		}

		// The RTCP value runs from '-' to ';' or the line end, and falls back to client_port in
		// the same way as the RTP value.
		string rtcp = TextParser.ExtractBetweenChars(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
		if (String.IsNullOrEmpty(rtcp))
		{
			rtcp = TextParser.ExtractBetweenChars(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
			if (String.IsNullOrEmpty(rtcp))
			{
				LogFacade.LogDebugMessage("Error while processing SETUP response. Can't parse RTCP interleaved channel.");
				return false;
			}
		}

		rtpChannel = rtp;
		rtcpChannel = rtcp;
		return true;
	}
	#endregion
	private void OnVideoFormatError(string videoSection)
	{
		LogFacade.LogDebugMessage
			(String.Format("Возможно, выбран неверный формат видео.\r\n Информация о видео кодеке \r\n {0}", videoSection));
		// The '?.' operator skips the call when no handler is attached.
		VideoFormatError?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Checks whether the section describes a video stream
	/// </summary>
	private bool IsVideoMedia(string section)
	{
		return VideoMediaRegex.IsMatch(section);
	}

	/// <summary>
	/// Checks whether the section describes an audio stream
	/// </summary>
	private bool IsAudioMedia(string section)
	{
		return AudioMediaRegex.IsMatch(section);
	}

	private bool IsAudioSendOnlyMedia(string section)
	{
		return AudioSendOnlyRegex.IsMatch(section);
	}
	#endregion
}
