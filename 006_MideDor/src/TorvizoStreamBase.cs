/*
 * Receives a camera's proprietary TCP stream. OpenStream chooses the device port, optionally
 * creates the motion detection helper, connects, and sends the credentials followed by a block of
 * commands that varies with the alternative stream, sound and camera motion detection.
 * PlaybackLoop reads delimiter-separated chunks until cancelled. ProcessChunk routes each chunk by
 * a three-digit prefix to the main or alternative video decoder, the audio dispatcher or the
 * detection helper. Decoded frames return through event handlers and are pushed to the base class.
 * OpenStream must run first, because the parser and playback use the network stream that it
 * creates.
 */
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using MacroscopSDK;
using MideDor.DevCon.Torvizo.Models.V_Series;
using MideDor.DevCon.Torvizo.Models.V_Series.Detection;
using MideDor.DevCon.Torvizo.Models.V_Series.Video;
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ChunkReader3 = PatternParser2;
using NalUnitValidator = H264VideoCodec;
using PcmSoundFormat = PcmAudioFormat;

public abstract class TorvizoStreamBase : CameraStreamBase
{
	/// <summary>
	/// Created only in OpenStream when camera motion detection is enabled, and null otherwise;
	/// ProcessDetectionChunk checks the same flag before using it.
	/// </summary>
	private Torvizo_VSeries_DetectionHelper detectionHelper;

	/// <summary>
	/// Shared by both video decoders. It is built from the usenalunitvalidation parameter, which
	/// defaults to false.
	/// </summary>
	private readonly VideoCodec2 nalUnitValidator;

	private VideoStreamDecoder mainVideoSource;

	private VideoStreamDecoder altVideoSource;

	private AudioFrameDispatcher soundSource;

	private TcpClient tcpClient;

	private NetworkStream networkStream;

	private int port;

	/// <summary>
	/// True when more than one substream parameter set is supplied. It controls the alternative
	/// decoder, the extra command and the audio fan-out.
	/// </summary>
	private readonly bool hasAltStream;

	/// <summary>
	/// The four-byte H.264 start code, searched for so that any header in front of the video
	/// payload can be trimmed.
	/// </summary>
	private byte[] nalStartCode = new byte[]
	{
		0,
		0,
		0,
		1
	};

	/// <summary>
	/// Every audio payload is interpreted with this one fixed PCM format.
	/// </summary>
	private readonly CodecBase soundFormat = new PcmSoundFormat(8000, 16, 1, GBitOrder.LittleEndian);

	protected TorvizoStreamBase(ConnectionParameters conParams, SubStreamParameters[] subParams) : base(conParams, subParams)
	{
		if (subParams.Length > 1)
		{
			this.hasAltStream = true;
		}
		bool useNalUnitValidation = base.GetAdditionalParam("usenalunitvalidation", false);
		this.nalUnitValidator = new NalUnitValidator(useNalUnitValidation);
	}

	protected override bool OpenStream(CancellationToken b)
	{
		// An externally defined port mapping for the device port wins; otherwise the finder's
		// default device port is used.
		this.port = (this.conParams.ExternalNetworkPortStorage[TorvizoDeviceFinder.DevicePort].IsExternallyDefined ? this.conParams.ExternalNetworkPortStorage[TorvizoDeviceFinder.DevicePort].PortValue : TorvizoDeviceFinder.DevicePort);
		if (this.conParams.IsCamMDEnabled)
		{
			this.detectionHelper = new Torvizo_VSeries_DetectionHelper(this.conParams, new Action<System.Windows.Rect[]>(base.OnMotionDetected), new Action(base.OnNoMotionDetected));
			this.detectionHelper.Initialize();
		}
		// Connect returns true or throws, and Authenticate also returns true or throws, so a
		// failure surfaces as an exception rather than false.
		return this.Connect() && this.Authenticate();
	}

	private bool Connect()
	{
		this.tcpClient = SocketFactory.CreateTcpClient(this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);
		this.tcpClient.Connect(this.ipAddress, this.port);
		this.networkStream = this.tcpClient.GetStream();
		return true;
	}

	private bool Authenticate()
	{
		byte[] source = new byte[]
		{
			49,
			48,
			49,
			94
		};
		byte[] userNameBytes = Encoding.UTF8.GetBytes(this.credentials.UserName);
		byte[] source2 = new byte[]
		{
			94
		};
		byte[] passwordBytes = Encoding.UTF8.GetBytes(this.credentials.Password);
		byte[] source3 = new byte[]
		{
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10
		};
		// Login message: prefix, UTF-8 user name, separator, UTF-8 password, then the same
		// trailing byte sequence that CreateRtpParser uses as its chunk pattern.
		byte[] request = ByteArrayJoiner.Concat2(ByteArrayJoiner.Concat2(ByteArrayJoiner.Concat2(ByteArrayJoiner.Concat2(source, userNameBytes), source2), passwordBytes), source3);
		this.networkStream.Write(request, 0, request.Length);
		// A fixed block of commands, each ending in that shared sequence, sent as a second write
		// after the login.
		request = new byte[]
		{
			49,
			51,
			48,
			94,
			48,
			94,
			48,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			55,
			50,
			94,
			48,
			94,
			48,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			52,
			50,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			48,
			50,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			56,
			51,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			53,
			51,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			52,
			57,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			56,
			52,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			56,
			53,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			52,
			48,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			56,
			54,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10,
			49,
			50,
			57,
			94,
			48,
			94,
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10
		};
		// This adds one command without an alternative stream and two with one; sound and motion
		// detection each add one more when enabled.
		if (!this.hasAltStream)
		{
			byte[] source4 = new byte[]
			{
				49,
				48,
				51,
				94,
				48,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10
			};
			request = ByteArrayJoiner.Concat2(request, source4);
		}
		else
		{
			byte[] source5 = new byte[]
			{
				49,
				48,
				51,
				94,
				48,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10,
				49,
				56,
				48,
				94,
				48,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10
			};
			request = ByteArrayJoiner.Concat2(request, source5);
		}
		if (this.conParams.IsSoundOn)
		{
			byte[] source6 = new byte[]
			{
				49,
				48,
				56,
				94,
				48,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10
			};
			request = ByteArrayJoiner.Concat2(request, source6);
		}
		if (this.conParams.IsCamMDEnabled)
		{
			byte[] source7 = new byte[]
			{
				49,
				50,
				50,
				94,
				48,
				36,
				36,
				98,
				111,
				117,
				110,
				100,
				97,
				114,
				121,
				13,
				10
			};
			request = ByteArrayJoiner.Concat2(request, source7);
		}
		// All the commands go out in one write before any reply is read.
		this.networkStream.Write(request, 0, request.Length);
		byte[] reply = new byte[32];
		int replyLength = this.networkStream.Read(reply, 0, 21);
		// Only the first three bytes decide the outcome. Only 201 succeeds; 202 or anything else
		// throws UnauthorizedException, and the full reply text is logged only in the warning
		// case.
		switch (Encoding.UTF8.GetString(reply, 0, 3))
		{
		case "201":
			Logger.WriteInfo("Аутентификация пройдена успешно.");
			return true;
		case "202":
			Logger.WriteInfo("Аутентификация не пройдена. Логин или пароль неверны.");
			throw new UnauthorizedException();
		default:
			Logger.Warning("Аутентификация не пройдена. Ответ камеры: " + Encoding.UTF8.GetString(reply, 0, replyLength));
			throw new UnauthorizedException();
		}
	}

	/// <summary>
	/// Closes and clears only the TCP client; the decoders and the detection helper are left
	/// untouched.
	/// </summary>
	protected override void ClearSources()
	{
		if (this.tcpClient != null)
		{
			this.tcpClient.Close();
			this.tcpClient = null;
		}
	}

	protected override void PlaybackLoop(CancellationToken b)
	{
		// The decoders are rebuilt on each playback run and subscribed before the first chunk is
		// read.
		this.mainVideoSource = new VideoStreamDecoder(this.memoryManager);
		this.mainVideoSource.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(this.OnMainVideoFrame);
		if (this.hasAltStream)
		{
			this.altVideoSource = new VideoStreamDecoder(this.memoryManager);
			this.altVideoSource.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(this.OnAltVideoFrame);
		}
		// The sound dispatcher is created even with sound off, so ProcessAudioChunk never meets a
		// null source.
		this.soundSource = new AudioFrameDispatcher(this.memoryManager);
		this.soundSource.FrameReceived += new Action<RawSoundFrame>(this.OnSoundFrame);
		ChunkReader3 chunkReader = this.frameAssembler.CreateParser<ChunkReader3>(this.frameSource);
		while (!b.IsCancellationRequested)
		{
			this.ProcessChunk(chunkReader.ReadChunk(b));
		}
	}

	protected override ParserParameters CreateRtpParser()
	{
		byte[] array = new byte[]
		{
			36,
			36,
			98,
			111,
			117,
			110,
			100,
			97,
			114,
			121,
			13,
			10
		};
		// The same byte sequence serves as both the start pattern and the end pattern of a chunk.
		return new PatternParser3(this.networkStream, array, array, IncomingBorder.NoBorders);
	}

	private void ProcessChunk(ByteDataChunk chunk)
	{
		// Chunks of six bytes or fewer are dropped before the type prefix is parsed.
		if (chunk.Length <= 6)
		{
			return;
		}
		// The first three bytes are parsed as a decimal payload type. An unlisted number is
		// ignored, while non-digit bytes make int.Parse throw out of the playback loop.
		switch ((KmrnPayloadType)int.Parse(Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, 3)))
		{
		case KmrnPayloadType.MainVideo:
			this.ProcessVideoChunk(chunk, ChannelStreamTypes.Primary);
			break;
		case KmrnPayloadType.AlternativeVideo:
			this.ProcessVideoChunk(chunk, ChannelStreamTypes.ExtraStream);
			break;
		case KmrnPayloadType.Audio:
			this.ProcessAudioChunk(chunk);
			break;
		case KmrnPayloadType.Detection:
			this.ProcessDetectionChunk(chunk);
			break;
		}
	}

	private void ProcessVideoChunk(ByteDataChunk chunk, ChannelStreamTypes streamType)
	{
		if (chunk == null || chunk.Length == 0)
		{
			return;
		}
		// The search covers only the chunk's own range; without a start code, the chunk is
		// dropped.
		int startCodeIndex = ByteSearch.IndexOf2(chunk.Buffer, this.nalStartCode, chunk.BeginOffset, chunk.Length);
		if (startCodeIndex == -1)
		{
			return;
		}
		// Bytes before the start code are cut off. For example, BeginOffset 100 and Length 500
		// with the code at 110 leave BeginOffset 110 and Length 490.
		int skippedBytes = startCodeIndex - chunk.BeginOffset;
		chunk.BeginOffset = startCodeIndex;
		chunk.Length -= skippedBytes;
		if (streamType == ChannelStreamTypes.Primary)
		{
			this.mainVideoSource.Submit(chunk, true, this.nalUnitValidator);
			return;
		}
		if (streamType == ChannelStreamTypes.ExtraStream)
		{
			this.altVideoSource.Submit(chunk, true, this.nalUnitValidator);
		}
	}

	/// <summary>
	/// Decoder events land here and are forwarded with the matching stream type; derived classes
	/// may override this.
	/// </summary>
	protected virtual void OnMainVideoFrame(Gardalor.Frames.Video.RawVideoFrame b)
	{
		base.PushFrame(ChannelStreamTypes.Primary, b);
	}

	protected virtual void OnAltVideoFrame(Gardalor.Frames.Video.RawVideoFrame b)
	{
		base.PushFrame(ChannelStreamTypes.ExtraStream, b);
	}

	private void ProcessAudioChunk(ByteDataChunk chunk)
	{
		if (chunk == null || chunk.Length == 0)
		{
			return;
		}
		this.soundSource.PushPayload(chunk, this.soundFormat);
	}

	protected void ProcessDetectionChunk(ByteDataChunk b)
	{
		if (b == null || 0 >= b.Length)
		{
			return;
		}
		// Rechecked because detectionHelper exists only when motion detection was enabled at open.
		if (this.conParams.IsCamMDEnabled)
		{
			this.detectionHelper.ProcessDetectionData(b);
		}
	}

	private void OnSoundFrame(RawSoundFrame frame)
	{
		// Each sound frame goes to the primary secondary stream, and also to the extra archive
		// stream when an alternative stream exists.
		base.PushSecondaryFrame(ChannelStreamTypes.PrimarySecondary, frame);
		if (this.hasAltStream)
		{
			base.PushSecondaryFrame(ChannelStreamTypes.ExtraArchiveStream, frame);
		}
	}
}
