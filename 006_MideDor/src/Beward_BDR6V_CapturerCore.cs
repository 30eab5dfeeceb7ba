/*
 * Streams live video and sound from a six- or eight-channel network recorder over one HTTP
 * connection and splits the stream by channel. OpenStream logs in to get a connection ID and a
 * channel count, asks for a live stream of every channel tagged with that ID, and opens the media
 * connection. PlaybackLoop then parses each packet header, passes its alarm-input and motion bytes
 * to helpers, and hands video and audio payloads to per-channel assemblers; only the configured
 * channel reaches the stream's outputs. The connection ID is shared state: the sound, outputs and
 * closing requests all send it as THREAD_ID.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.Detection;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;
using Basic.Utils.Cgi;
using MideDor.DevCon.Beward.Models.BDR6V.Detection;
using MideDor.DevCon.Beward.Models.BDR6V.IO;
using MideDor.DevCon.Beward.Models.BDR6V.Video;
// The recorder's provider base and packet readers joined to the built ones doing that work (as the
// same family is joined in EnotevoRawCamDevCon.cs): the stream base is CameraStreamBase, the HTTP media
// connection HttpStreamClient, the packet reader SingleParser on a CustomStreamParser, the packet HeaderedChunk; the
// N1000 camera's motion helper the N series' CameraStreaming.MotionDetectionHelper (the same detection?type=motion parts
// MotionStream reads); the outputs controller GardalorCameraEmulator (the same THREAD_ID relay).
using BdrProviderBase = CameraStreamBase;
using IDigitalOutputsProvider = IDigitalOutputsControllerFactory;
using AlarmSession = HttpStreamClient;
using ChannelFactory = ParserFactoryImpl;
using HeaderChannel = SingleParser;
using ActiPacketReader = CustomStreamParser;
using IDataPacket = HeaderedChunk;
using BufferCodec = LittleEndianLengthReader;
using Beward_N1000_DetectionHelper = CameraStreaming.MotionDetectionHelper;
using Beward_BDR_DigitalOutputsController = GardalorCameraEmulator;

/// <summary>
/// A motion stream whose detection comes from the aliased camera motion helper, wired to the base's
/// motion and no-motion callbacks.
/// </summary>
public class Beward_BDR6V_CapturerCore : MotionStream
{
	public Beward_BDR6V_CapturerCore(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) { }

	protected override DetectionBaseHelper<string, DetectionArea3> CreateDetectionHelper()
	{
		return new Beward_N1000_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
	}
}

/// <summary>
/// One instance holds one login session and receives every channel of the recorder, though it
/// serves only one of them; OpenStream must run before PlaybackLoop, and ClearSources ends the
/// session.
/// </summary>
internal class BewardBdr6vProvider : BdrProviderBase, IDigitalOutputsProvider
{
	private Beward_BDR_InputsHelper _inputsHelper;
	private VideoCodec2 _videoCodec;
	private AlarmSession _dataReceiver;
	private int _channelsCount;
	private string _connectionId;
	/// <summary>
	/// Carries the login, sound and kick requests, each as a blocking download of the reply text.
	/// </summary>
	private readonly CgiWebClient _tcpResponseProvider = new CgiWebClient(false);

	/// <summary>
	/// Keyed by the packet's channel index, counting from 0; filled on first use by
	/// _GetDetectionHelper and emptied in ClearSources.
	/// </summary>
	private readonly Dictionary<int, Beward_BDR_DetectionHelper> detectionHelpers
		= new Dictionary<int, Beward_BDR_DetectionHelper>();

	public BewardBdr6vProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) { }

	protected override bool OpenStream(CancellationToken token)
	{
		// Sets the recorder's address and port (80 unless the address gives one).
		SetServerAndPort(80);
		// Stored now as 80 seconds, but applied only once the media stream exists, in
		// _ApplyReceivingTimeout.
		_SetReceivingTimeout(80);
		_inputsHelper = new Beward_BDR_InputsHelper(OnInputSignalLevelChanged);
		bool useNalUnitValidation = GetAdditionalParam("usenalunitvalidation", false);
		_videoCodec = VideoCodec2.CreateVideoCodec(SubParams.StreamFormat, useNalUnitValidation, false);

		// Must run first: it sets _connectionId and _channelsCount, which _RequestStream and the
		// header choice in PlaybackLoop depend on. Any failure throws and aborts the open.
		_RequestAuthentication();
		string mediaRequestUri = _RequestStream();

		_dataReceiver = new AlarmSession(ipAddress, port, mediaRequestUri, credentials,
			ConnectionHelper.IsSecureConnectionEnabled(conParams), null, UsesIpv6);
		_dataReceiver.Open();
		_ApplyReceivingTimeout();

		// A sound failure is only logged, so the video stream still opens.
		_TryEnableSound();

		return true;
	}

	private void _TryEnableSound()
	{
		var request = new CgiRequest2(ConParams, string.Format("/audio.set?FOLLOW&THREAD_ID={0}", _connectionId));
		WebRequest webRequest = WebRequestFactory.CreateWebRequest(request);

		string response = _tcpResponseProvider.DownloadString(webRequest, null, null, null);
		// Any reply containing Success, in any letter case, counts as enabled; an empty reply
		// counts as failure.
		if (string.IsNullOrEmpty(response) || response.IndexOf("Success", StringComparison.InvariantCultureIgnoreCase) == -1)
		{
			Logger.LogError("Не удалось включить звук на регистраторе Beward", "{45B05A7A-0B7F-4BA9-89AF-72015AC854EF}");
		}
	}

	private string _RequestStream()
	{
		// For 6 channels and ID abc this builds
		// /video.vdo?action=live&ch1=1&ch2=1&ch3=1&ch4=1&ch5=1&ch6=1&THREAD_ID=abc.
		StringBuilder streamRequest = new StringBuilder("/video.vdo?action=live&");
		for (int i = 1; i <= _channelsCount; i++)
		{
			streamRequest.Append(string.Format("ch{0}=1&", i));
		}
		streamRequest.Append(string.Format("THREAD_ID={0}", _connectionId));
		return streamRequest.ToString();
	}

	private void _RequestAuthentication()
	{
		var request = new CgiRequest2(ConParams, "/auth/login");
		request.SetAuthenticationType(WebRequestAuthenticationType.Digest);

		WebRequest webRequest = WebRequestFactory.CreateWebRequest(request);
		string responseBody = _tcpResponseProvider.DownloadString(webRequest, null, null, null);

		if (string.IsNullOrEmpty(responseBody))
		{
			throw new ConnectionException("Не удалось получить информацию об устройстве");
		}

		// Lazy match of the text between "<p>ID=[" and "]</p>"; for example, "<p>ID=[a1b2]</p>"
		// gives a1b2.
		_connectionId = Regex.Match(responseBody, "(?<=<p>ID=\\[).*?(?=\\]</p>)").Value;
		if (string.IsNullOrEmpty(_connectionId))
		{
			throw new ConnectionException("Не удалось получить идентификатор соединения");
		}

		Match match = Regex.Match(responseBody, "(?<=<p>CHANNELS=\\[)\\d+(?=\\]</p>)");
		if (!match.Success)
		{
			throw new ParsingException("Не удалось узнать количество каналов на регистраторе");
		}

		_channelsCount = int.Parse(match.Value);
		// Only 6 and 8 are accepted, matching the two header layouts PlaybackLoop can pick from.
		if (_channelsCount != 6 && _channelsCount != 8)
		{
			throw new ParsingException("Неподдерживаемое число каналов на регистраторе - " + _channelsCount);
		}
	}

	protected Beward_BDR_DetectionHelper _GetDetectionHelper(int channelIndex)
	{
		Beward_BDR_DetectionHelper detectionHelper;
		if (detectionHelpers.TryGetValue(channelIndex, out detectionHelper))
			return detectionHelper;

		// Initialize runs before Add, so a helper whose Initialize throws is not cached and is
		// built again for that channel's next packet.
		detectionHelper = new Beward_BDR_DetectionHelper(ConParams, channelIndex,
			rects => _HandleDetections(channelIndex, rects),
			() => _HandleDetectionLost(channelIndex));
		detectionHelper.Initialize();
		detectionHelpers.Add(channelIndex, detectionHelper);
		return detectionHelper;
	}

	protected override void ClearSources()
	{
		_inputsHelper.FreeResources();
		foreach (KeyValuePair<int, Beward_BDR_DetectionHelper> keyValuePair in detectionHelpers)
		{
			keyValuePair.Value.FreeResources();
		}
		detectionHelpers.Clear();

		// (the base's ClearSources is abstract: the stream base holds nothing of its own to release)

		try
		{
			// Asks the recorder to drop this session; the finally block closes the media
			// connection even if this request throws.
			var request = new CgiRequest2(ConParams, string.Format("/Forcekick.set?ITSELF&THREAD_ID={0}", _connectionId));
			WebRequest webRequest = WebRequestFactory.CreateWebRequest(request);
			_tcpResponseProvider.DownloadString(webRequest, null, null, null);
		}
		finally
		{
			if (_dataReceiver != null)
				_dataReceiver.Close();
		}
	}

	protected override void PlaybackLoop(CancellationToken token)
	{
		var channelFactory = new ChannelFactory();
		// The header layout follows the channel count found at login: 6 selects the 6V header, any
		// other count the 8V one.
		HeaderChannel packetsCounter = channelFactory.CreateParser<HeaderChannel>(new ActiPacketReader(_dataReceiver.ResponseStream, null));
		if (_channelsCount == 6)
		{
			packetsCounter.InitializeHeader<Beward_BDR_CommonPacket6V>();
		}
		else
		{
			packetsCounter.InitializeHeader<Beward_BDR_CommonPacket8V>();
		}

		while (!isRunning && !token.IsCancellationRequested)
		{
			IDataPacket dataPacket = packetsCounter.ReadPacket();
			var beward_bdr_CommonPacket = (BdrPacketHeaderBase)dataPacket.Header;

			// Alarm-input and motion bytes go to the helpers for every packet, before the payload
			// is sorted by type.
			_inputsHelper.ProcessAlarmInData(beward_bdr_CommonPacket.VideoTag);
			_GetDetectionHelper(dataPacket.Header.ChannelIndex)
				.ProcessDetectionData(beward_bdr_CommonPacket.VideoFlags);

			if (beward_bdr_CommonPacket.PayloadType == Beward_BDR_PayloadType.Video)
			{
				_DispatchConnectionAlive(dataPacket.Header.ChannelIndex)
					.Submit(dataPacket.Data, true, _videoCodec);
				continue;
			}

			// Audio is dropped unless sound is on in the connection settings; a payload of any
			// other type is skipped.
			if (ConParams.IsSoundOn
				&& beward_bdr_CommonPacket.PayloadType == Beward_BDR_PayloadType.Audio)
			{
				_DispatchCoreFrame(dataPacket.Header.ChannelIndex)
					.PushPayload(dataPacket.Data,
						_CreateSoundParameters(beward_bdr_CommonPacket.AudioCodec, beward_bdr_CommonPacket.AudioLength));
			}
		}
	}

	/// <summary>
	/// samplesPerSecond comes from the header's AudioLength, which the header accepts only at 8000.
	/// The G.711 codecs take it as given; each G.726 value fixes its own bit rate, with 8000
	/// samples per second and big-endian bit order. An unknown codec byte throws out of
	/// PlaybackLoop.
	/// </summary>
	private AudioCodec _CreateSoundParameters(Beward_BDR_AudioCodecType audioCodecType, int samplesPerSecond)
	{
		switch (audioCodecType)
		{
			case Beward_BDR_AudioCodecType.G711A:
				return new G711ACodec(samplesPerSecond);

			case Beward_BDR_AudioCodecType.G711U:
				return new G711UCodec(samplesPerSecond);

			case Beward_BDR_AudioCodecType.G726_16k:
				return new G726Codec(16000, Gardalor.Frames.Sound.GBitOrder.BigEndian, 8000);

			case Beward_BDR_AudioCodecType.G726_24k:
				return new G726Codec(24000, Gardalor.Frames.Sound.GBitOrder.BigEndian, 8000);

			case Beward_BDR_AudioCodecType.G726_32k:
				return new G726Codec(32000, Gardalor.Frames.Sound.GBitOrder.BigEndian, 8000);

			case Beward_BDR_AudioCodecType.G726_40k:
				return new G726Codec(40000, Gardalor.Frames.Sound.GBitOrder.BigEndian, 8000);

			default:
				throw new ArgumentOutOfRangeException("audioCodecType");
		}
	}

	public Gardalor.IpDevices.IO.IDigitalOutputsController CreateDigitalOutputsController()
	{
		// Passes a delegate instead of the ID, so the controller reads the current session ID each
		// time, including after a new login.
		var beward_OutputsController = new Beward_BDR_DigitalOutputsController(_GetConnectionId, conParams);

		return beward_OutputsController;
	}

	private string _GetConnectionId()
	{
		return _connectionId;
	}

	// This stream's channel of the recorder's one stream is ConParams.ChannelNum, the packets' ChannelIndex counting from
	// 0; each channel's video and sound are assembled apart, only this channel's are the stream's frames and events.
	private int _receivingTimeout;
	private readonly Dictionary<int, VideoFrameSource> _videoSources = new Dictionary<int, VideoFrameSource>();
	private readonly Dictionary<int, AudioFrameDispatcher> _soundSources = new Dictionary<int, AudioFrameDispatcher>();

	private void _SetReceivingTimeout(int seconds)
	{
		_receivingTimeout = seconds;
	}

	private void _ApplyReceivingTimeout()
	{
		if (_dataReceiver.ResponseStream.CanTimeout)
			_dataReceiver.ResponseStream.ReadTimeout = _receivingTimeout * 1000;
	}

	private bool _IsOwnChannel(int channelIndex)
	{
		// ChannelNum counts from 1 and packet indices from 0, so ChannelNum 4 owns index 3.
		return channelIndex == ConParams.ChannelNum - 1;
	}

	private VideoFrameSource _DispatchConnectionAlive(int channelIndex)
	{
		VideoFrameSource source;
		if (!_videoSources.TryGetValue(channelIndex, out source))
		{
			source = new VideoFrameSource(memoryManager);
			if (_IsOwnChannel(channelIndex))
				source.FrameReceived += PushFrame;
			_videoSources[channelIndex] = source;
		}
		return source;
	}

	private AudioFrameDispatcher _DispatchCoreFrame(int channelIndex)
	{
		AudioFrameDispatcher source;
		if (!_soundSources.TryGetValue(channelIndex, out source))
		{
			source = new AudioFrameDispatcher(memoryManager);
			if (_IsOwnChannel(channelIndex))
				source.FrameReceived += PushSoundFrame;
			_soundSources[channelIndex] = source;
		}
		return source;
	}

	/// <summary>
	/// Motion reports from other channels' helpers stop here.
	/// </summary>
	private void _HandleDetections(int channelIndex, System.Windows.Rect[] rects)
	{
		if (_IsOwnChannel(channelIndex))
			OnMotionDetected(rects);
	}

	private void _HandleDetectionLost(int channelIndex)
	{
		if (_IsOwnChannel(channelIndex))
			OnNoMotionDetected();
	}
}

/// <summary>
/// Parses the header that starts at startIndex into payload type, lengths, channel and side-band
/// bytes; subclasses supply only the signature and which length reader to use.
/// </summary>
internal abstract class BdrPacketHeaderBase : CustomHeaderBase
{
	private const int HDR_TYPE_OFFSET = 4;

	private const int HDR_4SIZE_OFFSET = 64;

	private const int PAYLOAD_LEN_OFFSET = 32;

	private const int ADDR_OFFSET = 14;

	private const int ADDR_0_OFFSET = 13;

	private const int HDATE_OFFSET = 28;

	private const int VDATE_OFFSET = 28;

	private const int ADATE_OFFSET = 24;

	private const int SAMPLE_RATE_OFFSET = 24;

	private const int AUDIO_SAMPLING_RATE = 8000;

	private bool _isCorrect;

	private Beward_BDR_PayloadType _payloadType;

	private byte _detectionState;

	private byte _alarmIn;

	private int _sampleRate;

	private Beward_BDR_AudioCodecType _audioCodecType;

	protected abstract bool SINGLE_DATA_PAYLOAD_LEN_BYTES { get; }

	protected abstract byte[] _Signature { get; }

	public override int MinRecievedBytes
	{
		// The 64-byte video header is the longest, so this many bytes must be present before
		// _Initialize reads any offset.
		get { return HDR_4SIZE_OFFSET; }
	}

	public BigEndianReader LengthReader
	{
		get
		{
			// The 8V layout reads the length with the little-endian reader, and the 6V layout with
			// PayloadLengthReader.
			if (!SINGLE_DATA_PAYLOAD_LEN_BYTES)
				return new BufferCodec();
			return new PayloadLengthReader();
		}
	}

	public override byte[] Signature
	{
		get { return _Signature; }
	}

	public override bool IsCorrect()
	{
		return _isCorrect;
	}

	public Beward_BDR_PayloadType PayloadType
	{
		get { return _payloadType; }
		private set { _payloadType = value; }
	}

	public byte VideoFlags
	{
		get { return _detectionState; }
		private set { _detectionState = value; }
	}

	public byte VideoTag
	{
		get { return _alarmIn; }
		private set { _alarmIn = value; }
	}

	public int AudioLength
	{
		get { return _sampleRate; }
		private set { _sampleRate = value; }
	}

	public Beward_BDR_AudioCodecType AudioCodec
	{
		get { return _audioCodecType; }
		private set { _audioCodecType = value; }
	}

	protected override void _Initialize(byte[] data, int startIndex)
	{
		_isCorrect = true;
		HeaderLength = PAYLOAD_LEN_OFFSET;
		// The length field counts everything after the first 32 bytes. For example, 1032 on a
		// video packet gives header 64, payload 1000 and packet 1064; on an audio packet it gives
		// header 32, payload 1032 and packet 1064.
		PayloadLength = LengthReader.GetUint32(data, startIndex + HDR_TYPE_OFFSET);
		if (PayloadLength == 0)
		{
			_isCorrect = false;
		}
		else
		{
			// Byte 13 equal to 1 marks audio; any other value is taken as video.
			if (data[ADDR_0_OFFSET + startIndex] == 1)
			{
				AudioLength = LengthReader.GetUint32(data, 28 + startIndex);
				// Audio at any rate other than 8000 is marked incorrect, yet its channel and
				// lengths are still set below.
				if (AudioLength != AUDIO_SAMPLING_RATE)
				{
					_isCorrect = false;
				}
				else
				{
					PayloadType = Beward_BDR_PayloadType.Audio;
					AudioCodec = (Beward_BDR_AudioCodecType)data[ADATE_OFFSET + startIndex];
				}
			}
			else
			{
				PayloadType = Beward_BDR_PayloadType.Video;
				HeaderLength = MinRecievedBytes;
				PayloadLength -= PAYLOAD_LEN_OFFSET;
				VideoFlags = data[28 + startIndex];
				VideoTag = data[24 + startIndex];
			}
			// Takes the top five bits of byte 14, so 0x18 gives channel index 3.
			ChannelIndex = (data[ADDR_OFFSET + startIndex] >> 3);
		}
		// Also runs for a zero length, which gives a 32-byte packet marked incorrect.
		PacketLength = HeaderLength + PayloadLength;
	}
}

/// <summary>
/// Six-channel header layout, whose length field is read with PayloadLengthReader.
/// </summary>
internal class Beward_BDR_CommonPacket6V : BdrPacketHeaderBase
{
	protected override bool SINGLE_DATA_PAYLOAD_LEN_BYTES
	{
		get { return true; }
	}

	protected override byte[] _Signature
	{
		get { return _signature; }
	}

	private readonly byte[] _signature = new byte[] { 0x40, 0x38 };

	public Beward_BDR_CommonPacket6V() { }
}

/// <summary>
/// Eight-channel header layout, whose length field is read little-endian.
/// </summary>
internal class Beward_BDR_CommonPacket8V : BdrPacketHeaderBase
{
	protected override bool SINGLE_DATA_PAYLOAD_LEN_BYTES
	{
		get { return false; }
	}

	protected override byte[] _Signature
	{
		get { return _signature; }
	}

	private readonly byte[] _signature = new byte[] { 0x40, 0x36 };

	public Beward_BDR_CommonPacket8V() { }
}
