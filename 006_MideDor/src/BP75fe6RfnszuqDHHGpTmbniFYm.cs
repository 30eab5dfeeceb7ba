/*
 * Two parallel abstract camera sources, one built on RtspStreamClient2 and one on RtspClient3,
 * open a client in video-only or video-and-audio mode. On Subscribe they create a video frame
 * assembler and an audio decoder that feed PushVideoFrame and PushSoundFrame, then register three
 * callbacks on the client. The audio format is read from the client's RecvData.CmdRecvData buffer
 * rather than from each packet. The two motion-detecting subclasses start a MotionDetector3 before
 * the stream opens and stop it before the client disconnects. They also pass data packets to the
 * detector and send outgoing sound frames back through the client. The open step must run before
 * Subscribe, because Subscribe uses Client.
 */
using System;
using System.Globalization;
using System.Text;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;

public abstract class RtspVideoSource: RtpFrameStreamBase
{
	/// <summary>
	/// Created by TryOpenStreamBase and cleared by Disconnect; Subscribe and the audio callback
	/// dereference it, so they depend on a completed open.
	/// </summary>
	protected RtspStreamClient2 Client;
	private RtspAudioFrameDecoder _soundFrameDecoder;
	private FrameAssembler3 _videoFrameDecoder;
	/// <summary>
	/// Passed unchanged to the client constructor in both branches, so a derived class can set it
	/// before the stream is opened.
	/// </summary>
	protected bool AudioEnabled = true;
	/// <summary>
	/// One instance lives for the source's lifetime and serves as the frame context for every video
	/// Submit call.
	/// </summary>
	private readonly IFrameContext _cameraSideTextNotice = new JpegVideoCodec();
	
	public RtspVideoSource(ConnectionParameters conParams, SubStreamParameters subParams): base(conParams, subParams)
	{
	}

	/// <summary>
	/// Runs the base open first, then builds a new client whose stream type depends only on
	/// IsSoundOn; the result is whatever the client's Состояние returns.
	/// </summary>
	protected override bool TryOpenStreamBase()
	{
		base.TryOpenStreamBase();
		if (conParams.IsSoundOn)
		{
			Client = new RtspStreamClient2(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port,
				Path, conParams.IsNarrow, AudioEnabled, conParams.IsIpv6Enabled);
		}
		else
		{
			Client = new RtspStreamClient2(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port,
				Path, conParams.IsNarrow, AudioEnabled, conParams.IsIpv6Enabled);
		}

		return Client.Состояние();
	}

	protected override void Disconnect()
	{
		// If Отключить throws, Client is still set to null before the exception is rethrown, so a
		// later open starts from null.
		try
		{
			if (Client != null)
			{
				Client.Отключить();
				Client = null;
			}
		}
		catch (Exception)
		{
			Client = null;
			throw;
		}
	}
	
	/// <summary>
	/// The decoders are created and wired to the push methods before the client callbacks are
	/// registered, so the first callback already finds them in place.
	/// </summary>
	protected override void Subscribe()
	{
		_videoFrameDecoder = new FrameAssembler3(ReferencedBytes);
		_videoFrameDecoder.FrameReceived += PushVideoFrame;
		_soundFrameDecoder = new RtspAudioFrameDecoder(ReferencedBytes);
		_soundFrameDecoder.PushSoundFrame += PushSoundFrame;

		Client.Подписаться(OnVideoFrameRaw, OnAudioPacket, OnDataPacket);
	}
	protected virtual void OnVideoFrameRaw(byte[] b, bool c)
	{
		if (b == null || b.Length == 0) return;

		_videoFrameDecoder.Submit(b, c, _cameraSideTextNotice);
	}
	
	/// <summary>
	/// The format is chosen from the client's command buffer, not from the packet. That buffer
	/// holds a 4-byte length n in machine byte order, then n bytes of UTF-8 format name, then a
	/// tail. For example, n = 5 with the name "AACLC" puts the tail at offset 9.
	/// </summary>
	protected virtual void OnAudioPacket(byte[] b, bool c)
	{
		if (b == null || b.Length == 0) return;

		if (Client.RecvData.CmdRecvData == null || Client.RecvData.CmdRecvData.Length < 4) return;
		int lenMetaInfo = BitConverter.ToInt32(Client.RecvData.CmdRecvData, 0);
		// Rejects a negative length or one that runs past the buffer, which keeps the GetString
		// ranges below valid.
		if (lenMetaInfo < 0 || lenMetaInfo > Client.RecvData.CmdRecvData.Length - 4) return;
		string metaInfoFormat = Encoding.UTF8.GetString(Client.RecvData.CmdRecvData, 4, lenMetaInfo);

		// Names are compared without regard to case; a name that matches none of the four branches
		// drops the packet.
		if (String.Compare(metaInfoFormat, EncodingFormats.AACLC.ToString(), true) == 0)
		{
			string sdpDescription = Encoding.UTF8.GetString(Client.RecvData.CmdRecvData,
				4 + lenMetaInfo, Client.RecvData.CmdRecvData.Length - 4 - lenMetaInfo);
			// The tail is SDP text, and config is read as hex; each int.Parse here throws on text
			// that is not a number.
			int audioSpecificConfig = int.Parse(ConfigParser.ExtractValue(sdpDescription, "config", new[] { '=' }, new[] { ';' }),
				NumberStyles.AllowHexSpecifier);
			int sizeLength = int.Parse(ConfigParser.ExtractValue(sdpDescription, "SizeLength", new[] { '=' }, new[] { ';' }));
			int indexLength = int.Parse(ConfigParser.ExtractValue(sdpDescription, "IndexLength", new[] { '=' }, new[] { ';' }));
			int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(sdpDescription, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
			int la;
			// TryParse leaves la at 0 when the value is not numeric, so bitrate is the one field
			// that cannot stop the frame.
			Int32.TryParse(ConfigParser.ExtractValue(sdpDescription, "bitrate", new[] { '=' }, new[] { ';' }), out la);
			_soundFrameDecoder.AddAudioFrame(b,
				new AacAudioFormat(audioSpecificConfig, indexDeltaLength, indexLength, sizeLength, la));
			return;
		}
		if (String.Compare(metaInfoFormat, EncodingFormats.RAWG726.ToString(), true) == 0)
		{
			_soundFrameDecoder.AddAudioFrame(b, new BasicSoundFormat());
			return;
		}
		if (String.Compare(metaInfoFormat, EncodingFormats.RAWG7231.ToString(), true) == 0)
		{
			// The whole tail is read as an integer and multiplied by 1000; a tail of "6" gives
			// 6000 as the first format argument.
			string la = Encoding.UTF8.GetString(Client.RecvData.CmdRecvData,
				4 + lenMetaInfo, Client.RecvData.CmdRecvData.Length - 4 - lenMetaInfo);
			_soundFrameDecoder.AddAudioFrame(b,
				new TimedAudioFormat(Int32.Parse(la) * 1000, GBitOrder.HighByteFirst,
					8000));
			return;
		}
		if (String.Compare(metaInfoFormat, EncodingFormats.RAWG711U.ToString(), true) == 0)
		{
			_soundFrameDecoder.AddAudioFrame(b, new DefaultAudioConfig());
			return;
		}
	}
	/// <summary>
	/// The base handler only screens out empty input; the motion-detecting subclasses override it.
	/// </summary>
	protected virtual void OnDataPacket(byte[] _)
	{
		if (_ == null || _.Length == 0) return;
	}
}

/// <summary>
/// Mirrors RtspVideoSource over RtspClient3 with an H.264 frame context; its open step is Connect,
/// which logs failures and returns false instead of throwing.
/// </summary>
public abstract class ViDecoderV2CameraDriver: ChannelFrameProviderBase
{
	protected RtspClient3 Client;
	private RtspAudioFrameDecoder _soundFrameDecoder;
	private FrameAssembler3 _videoFrameDecoder;
	protected bool AudioEnabled = true;
	protected G711Decoder AudioConverter =
		new G711Decoder(RawG711UFrame.Granularity());
	
	private readonly IFrameContext _cameraSideTextNotice = new H264VideoCodec(false);
	
	public ViDecoderV2CameraDriver(ConnectionParameters conParams, SubStreamParameters subParams): base(conParams, subParams)
	{
	}

	protected override bool Connect()
	{
		base.Connect();
		// Exceptions from client construction or Состояние are logged with their full text and
		// become false, so the caller sees a failed connect rather than an exception.
		try
		{
			if (conParams.IsSoundOn)
			{
				Client = new RtspClient3(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, Host, Port,
					Path, conParams.IsNarrow, AudioEnabled, conParams.IsIpv6Enabled);
			}
			else
			{
				Client = new RtspClient3(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, Host, Port,
					Path, conParams.IsNarrow, AudioEnabled, conParams.IsIpv6Enabled);
			}

			return Client.Состояние();
		}
		catch (Exception e)
		{
			Logger.LogError(String.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
			return false;
		}
	}

	protected override void Disconnect()
	{
		try
		{
			if (Client != null)
			{
				Client.Отключить();
				Client = null;
			}
		}
		catch (Exception)
		{
			// When Отключить throws, Client keeps its previous value on the way out.
			throw;
		} 
	}
	
	protected override void Subscribe()
	{
		_videoFrameDecoder = new FrameAssembler3(ReferencedBytes);
		_videoFrameDecoder.FrameReceived += PushVideoFrame;
		_soundFrameDecoder = new RtspAudioFrameDecoder(ReferencedBytes);
		_soundFrameDecoder.PushSoundFrame += PushSoundFrame;

		Client.Подписаться(OnVideoFrameRaw, OnAudioPacket, OnDataPacket);
	}
	protected virtual void OnVideoFrameRaw(byte[] b, bool c)
	{
		if (b == null || b.Length == 0) return;

		_videoFrameDecoder.Submit(b, c, _cameraSideTextNotice);
	}
	
	/// <summary>
	/// Uses the same command-buffer layout and format branches as RtspVideoSource.OnAudioPacket.
	/// </summary>
	protected virtual void OnAudioPacket(byte[] b, bool c)
	{
		if (b == null || b.Length == 0) return;

		if (Client.RecvData.CmdRecvData == null || Client.RecvData.CmdRecvData.Length < 4) return;
		int lenMetaInfo = BitConverter.ToInt32(Client.RecvData.CmdRecvData, 0);
		if (lenMetaInfo < 0 || lenMetaInfo > Client.RecvData.CmdRecvData.Length - 4) return;
		string metaInfoFormat = Encoding.UTF8.GetString(Client.RecvData.CmdRecvData, 4, lenMetaInfo);

		if (String.Compare(metaInfoFormat, EncodingFormats.AACLC.ToString(), true) == 0)
		{
			string sdpDescription = Encoding.UTF8.GetString(Client.RecvData.CmdRecvData,
				4 + lenMetaInfo, Client.RecvData.CmdRecvData.Length - 4 - lenMetaInfo);
			int audioSpecificConfig = int.Parse(ConfigParser.ExtractValue(sdpDescription, "config", new[] { '=' }, new[] { ';' }),
				NumberStyles.AllowHexSpecifier);
			int sizeLength = int.Parse(ConfigParser.ExtractValue(sdpDescription, "SizeLength", new[] { '=' }, new[] { ';' }));
			int indexLength = int.Parse(ConfigParser.ExtractValue(sdpDescription, "IndexLength", new[] { '=' }, new[] { ';' }));
			int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(sdpDescription, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
			int la;
			Int32.TryParse(ConfigParser.ExtractValue(sdpDescription, "bitrate", new[] { '=' }, new[] { ';' }), out la);
			_soundFrameDecoder.AddAudioFrame(b,
				new AacAudioFormat(audioSpecificConfig, indexDeltaLength, indexLength, sizeLength, la));
			return;
		}
		if (String.Compare(metaInfoFormat, EncodingFormats.RAWG726.ToString(), true) == 0)
		{
			_soundFrameDecoder.AddAudioFrame(b, new BasicSoundFormat());
			return;
		}
		if (String.Compare(metaInfoFormat, EncodingFormats.RAWG7231.ToString(), true) == 0)
		{
			string la = Encoding.UTF8.GetString(Client.RecvData.CmdRecvData,
				4 + lenMetaInfo, Client.RecvData.CmdRecvData.Length - 4 - lenMetaInfo);
			_soundFrameDecoder.AddAudioFrame(b,
				new TimedAudioFormat(Int32.Parse(la) * 1000, GBitOrder.HighByteFirst,
					8000));
			return;
		}
		if (String.Compare(metaInfoFormat, EncodingFormats.RAWG711U.ToString(), true) == 0)
		{
			_soundFrameDecoder.AddAudioFrame(b, new DefaultAudioConfig());
		}
	}
	protected virtual void OnDataPacket(byte[] _)
	{
		if (_ == null || _.Length == 0) return;
	}
}

/// <summary>
/// Adds camera-side motion detection to RtspVideoSource, driven by metadata packets from the
/// stream.
/// </summary>
public abstract class MotionDetectingRtspSource: RtspVideoSource
{
	protected int Port;
	protected MotionDetector3 Detector;

	public MotionDetectingRtspSource(ConnectionParameters conParams, SubStreamParameters subParams): base(conParams, subParams)
	{
	}

	protected override bool TryOpenStreamBase()
	{
		// The detector starts before the base open and is addressed by "Host:Port" text, so it
		// runs even if the stream then fails to open.
		if (conParams.IsCamMDEnabled)
		{
			Detector = new MotionDetector3(OnMotionDetect, OnMotionDetectStop,
				CameraCredentials, String.Format("{0}:{1}", Host, Port));
			Detector.Start();
		}
		return base.TryOpenStreamBase();
	}

	protected override void Disconnect()
	{
		// The null check covers a disconnect when no detector was created; the detector stops
		// before the client is disconnected.
		if (conParams.IsCamMDEnabled && Detector != null)
		{
			Detector.Stop();
		}
		base.Disconnect();
	}

	protected override void OnDataPacket(byte[] _)
	{
		if (_ == null || _.Length == 0) return;
		// Metadata reaches the detector only while camera motion detection is enabled.
		if (conParams.IsCamMDEnabled)
		{
			Detector.ProcessMetaData(_);
		}
	}

	protected override void OnSoundFrame(RawSoundFrame rawSoundFrame)
	{
		// Outgoing sound is sent to the camera through the client, so it requires an open Client.
		Client.SendSoundFrame(rawSoundFrame);
	}
}

/// <summary>
/// Provides the same motion-detection layer for ViDecoderV2CameraDriver, hooked into Connect
/// instead of TryOpenStreamBase.
/// </summary>
public abstract class MotionDetectingVideoSource: ViDecoderV2CameraDriver
{
	protected int Port;
	protected MotionDetector3 Detector;

	public MotionDetectingVideoSource(ConnectionParameters conParams, SubStreamParameters subParams): base(conParams, subParams)
	{
	}

	protected override bool Connect()
	{
		// As in MotionDetectingRtspSource, the detector starts before base.Connect, whose failure
		// is reported only as false.
		if (conParams.IsCamMDEnabled)
		{
			Detector = new MotionDetector3(OnMotionDetect, OnMotionDetectStop,
				CameraCredentials, String.Format("{0}:{1}", Host, Port));
			Detector.Start();
		}
		return base.Connect();
	}

	protected override void Disconnect()
	{
		// Stops the detector before the base disconnect clears Client.
		if (conParams.IsCamMDEnabled && Detector != null)
		{
			Detector.Stop();
		}
		base.Disconnect();
	}

	protected override void OnDataPacket(byte[] _)
	{
		if (_ == null || _.Length == 0) return;
		if (conParams.IsCamMDEnabled)
		{
			Detector.ProcessMetaData(_);
		}
	}

	protected override void OnSoundFrame(RawSoundFrame rawSoundFrame)
	{
		// Outgoing sound frames go through the RtspClient3 instance that Connect created.
		Client.SendSoundFrame(rawSoundFrame);
	}
}
