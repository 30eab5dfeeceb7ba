/*
 * Connects to cameras that stream over HTTP, in an H.264 flavour and an MJPEG flavour. Each
 * provider asks the camera's GetMultimedia.cgi which codec a channel uses, and builds a
 * GetStream.cgi URL only when the reported mode matches its own codec. H264FrameProvider2 then
 * hands the URL to AbstractCameraStream, while MjpegFrameProvider8 hands it to
 * VdgStreamProviderBase. VdgStreamProviderBase opens a VdgHttpStream on channel 4, and its
 * playback loop feeds that channel's payloads to a frame decoder. OpenStream has to run before
 * PlaybackLoop, which uses the stream that OpenStream created.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;

public class H264FrameProvider2 : AbstractCameraStream
{
	public H264FrameProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool OpenStream(CancellationToken cancelToken)
	{
		// When the address has no host part, the whole address is used as the host; when it has no
		// port, 80 is used. int.Parse throws if the port text is not a number.
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		// Video maps to channel 0 and ArchiveVideo to channel 1. Any other stream type leaves
		// Path2 untouched, and an empty path returns false before any stream is opened.
		if (subParams.StreamType == StreamTypes.Video)
		{
			Path2 = GetMainStreamPath();
		}
		else if (subParams.StreamType == StreamTypes.ArchiveVideo)
		{
			Path2 = GetSubStreamPath();
		}
		if (string.IsNullOrEmpty(Path2))
		{
			return false;
		}
		ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);


		return base.OpenStream(cancelToken);
	}

	protected override string GetMainStreamPath()
	{
		return GetUri("0");
	}

	protected override string GetSubStreamPath()
	{
		return GetUri("1");
	}

	private string GetUri(string n)
	{
		// Requests the channel's multimedia settings and logs the request and the raw reply. It
		// then takes the Mode value delimited by '=' and '<'. Only h264, in any letter case,
		// yields a path; any other mode gives null, so OpenStream returns false.
		string result = HttpDeviceHelper.GetTextWithOptions(Credentials2, string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, n));
		Logger.Log("Определение типа кодека." + Environment.NewLine +
						"Запрос: " + string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, n) + Environment.NewLine +
					   "Ответ:" + Environment.NewLine + result);
		result = JSON.GetFieldValue(result, "Mode", new char[] { '=' }, new char[] { '<' });
		if (result.ToLower() != "h264")
		{
			return null;
		}
		return "/GetStream.cgi?Video=" + n;
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);
		string mStrAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		int mIntPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
	}
}







public abstract class VdgStreamProviderBase : CameraStreamBase
{
	private VideoStreamDecoder mRawVideoFrame_Collector;
	protected VdgHttpStream videoStream;
	private readonly VideoCodec2 mRVFPacketHeaderVideo = new ChunkBuffer();

	public VdgStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	protected override bool OpenStream(CancellationToken cancelToken)
	{
		// Sound only switches the type to VideoAndAudio. The video channel list is {0x04} in both
		// cases, so video sinks are always built for channel 4.
		if (conParams.IsSoundOn)
		{
			videoStream = new VdgHttpStream(credentials, ipAddress, port, ContentBase, conParams.IsNarrow,
				VdgStreamType.VideoAndAudio, new byte[] { 0x04 });
		}
		else
		{
			videoStream = new VdgHttpStream(credentials, ipAddress, port, ContentBase, conParams.IsNarrow,
				VdgStreamType.VideoOnly, new byte[] { 0x04 });
		}

		return videoStream.Connect();
	}
	protected override void ClearSources()
	{
		try
		{
			// Clearing the field after Disconnect keeps a repeated ClearSources from aborting
			// twice.
			if (videoStream != null)
			{
				videoStream.Disconnect();
				videoStream = null;
			}
		}
		catch (Exception)
		{
			// When Disconnect fails, the field is still cleared before the exception propagates,
			// so the broken stream is not reused.
			videoStream = null;
			throw;
		}
	}

	protected override void PlaybackLoop(CancellationToken cancelToken)
	{
		// A new decoder is created for each playback run and subscribed before ReceiveData starts.
		// Only the first handler does work: the channel-4 video sinks feed it to the decoder. The
		// other three fill ReceiveData's audio slots and drop what they get.
		mRawVideoFrame_Collector = new VideoStreamDecoder(memoryManager);
		mRawVideoFrame_Collector.OnBuffer += OnFrameReady;

		videoStream.ReceiveData(Video_VdgDataReceived_h264, ReceivedVideoData_ArchiveHandler,
			ReceivedAudioData_VideoHandler, ReceivedAudioData_ArchiveHandler, cancelToken);
	}
	private void Video_VdgDataReceived_h264(ByteDataChunk data)
	{
		mRawVideoFrame_Collector.Submit(data, true, mRVFPacketHeaderVideo);
	}
	private void ReceivedVideoData_ArchiveHandler(ByteDataChunk data) { }
	private void ReceivedAudioData_VideoHandler(ByteDataChunk data) { }
	private void ReceivedAudioData_ArchiveHandler(ByteDataChunk data)
	{
		var isMDEnabled = conParams.IsCamMDEnabled;
	}
}
public class MjpegFrameProvider8 : VdgStreamProviderBase
{


	public MjpegFrameProvider8(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	/// <summary>
	/// Uses the same address parsing and channel choice as H264FrameProvider2. Here the URL goes to
	/// VdgStreamProviderBase, which wraps it in a VdgHttpStream.
	/// </summary>
	protected override bool OpenStream(CancellationToken cancelToken)
	{
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		if (subParams.StreamType == StreamTypes.Video)
		{
			Path2 = GetMainStreamPath();
		}
		else if (subParams.StreamType == StreamTypes.ArchiveVideo)
		{
			Path2 = GetSubStreamPath();
		}
		if (string.IsNullOrEmpty(Path2))
		{
			return false;
		}
		ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);


		return base.OpenStream(cancelToken);
	}

	protected override string GetMainStreamPath()
	{
		return GetUri("0");
	}

	protected override string GetSubStreamPath()
	{
		return GetUri("1");
	}

	private string GetUri(string n)
	{
		string result = HttpDeviceHelper.GetTextWithOptions(Credentials2, string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, n));
		Logger.Log("Определение типа кодека." + Environment.NewLine +
						"Запрос: " + string.Format("http://{0}/GetMultimedia.cgi?CH={1}", conParams.Address, n) + Environment.NewLine +
					   "Ответ:" + Environment.NewLine + result);
		result = JSON.GetFieldValue(result, "Mode", new char[] { '=' }, new char[] { '<' });
		// Accepts only a reported mode of mjpeg, in any letter case.
		if (result.ToLower() != "mjpeg")
		{
			return null;
		}
		return "/GetStream.cgi?Video=" + n;
	}

	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);
		string mStrAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		int mIntPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
	}
}




/// <summary>
/// Pairs a payload handler with one channel id. DispatchChunk calls the handler for every packet
/// whose header channel byte equals that id.
/// </summary>
public class ChannelSink
{
	public System.Action<ByteDataChunk> callback;
	public byte channelId;
	public ChannelSink(Action<ByteDataChunk> recivedDataHandler, byte channelId)
	{
		callback = recivedDataHandler;
		this.channelId = channelId;
	}
}
