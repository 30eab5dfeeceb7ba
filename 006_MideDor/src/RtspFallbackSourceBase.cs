/*
 * Opens an RTSP session, with a second client type as fallback, and turns received payloads into
 * video and sound frames. Connect tries one client on the address port or 80; if that fails, it
 * tries another on the address port or 554. ReceiveFrames then builds the frame sources and
 * registers three callbacks: video goes straight to the video source, and audio is routed by the
 * format the session reports.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using System.Threading;
using System.Text;
using Basic.Deprecated;

public abstract class RtspFallbackSourceBase : ChannelStreamSourceBase
{
	protected RtspClientBase12 rtspClient;
	readonly CameraSettings nalUnitValidator;
	VideoFrameSource videoFrameSource;
	SoundFrameSource soundFrameSource;
	protected bool UseMetadata = true;

	public RtspFallbackSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// Reads the usenalunitvalidation parameter, which defaults to false, for the validator
		// that is passed along with every video payload.
		bool syncCustUsage = GetParameter("usenalunitvalidation", false);
		nalUnitValidator = new NalUnitValidator(syncCustUsage);
	}

	protected override bool Connect(CancellationToken token)
	{
		base.Connect(token);

		bool result = false;

		port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.port, "80"));
		if (conParams.IsSoundOn)
		{
			rtspClient = new RtspAudioVideoSource(
				conParams.Login,
				conParams.Password,
				MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio
				, host, port, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
		}
		else
		{
			rtspClient = new RtspAudioVideoSource(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
		}
		result = rtspClient.Connect();

		// The log message calls the first attempt RTP over HTTP and the second RTP over TCP. The
		// second client replaces the first in rtspClient, and its Connect result is what the
		// method returns.
		if (result == false)
		{
			Logger.Log(String.Format("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попытка подключения по RTP over TCP."));
			port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.port, "554"));
			if (conParams.IsSoundOn)
			{
				rtspClient = new RtspAudioVideoStream(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
			}
			else
			{
				rtspClient = new RtspAudioVideoStream(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
			}
			result = rtspClient.Connect();
		}


		return result;
	}

	protected override void Disconnect()
	{
		try
		{
			if (rtspClient != null)
			{
				rtspClient.CloseConnections();
				rtspClient = null;
			}
		}
		catch (Exception)
		{
			// The reference is dropped even when closing fails, so a later Disconnect will not
			// touch the same client again, and the exception still propagates.
			rtspClient = null;
			throw;
		}
	}

	protected override void ReceiveFrames(CancellationToken token)
	{
		// The sources are created and subscribed before StartReceiving because the data callbacks
		// use them as soon as payloads arrive; each call builds fresh sources.
		videoFrameSource = new VideoFrameSource(MemoryManager);
		videoFrameSource.FrameReady += new Action<RawVideoFrame>(OnVideoFrame);
		soundFrameSource = new SoundFrameSource(MemoryManager);
		soundFrameSource.FrameReady += new Action<RawSoundFrame>(OnSoundFrame);
		rtspClient.StartReceiving(new Action<byte[], bool>(OnVideoData), new Action<byte[], bool>(OnAudioData), new Action<byte[]>(OnMetadata), token);
	}
	protected virtual void OnVideoData(byte[] data, bool marker)
	{
		if ((data == null) || (data.Length == 0))
		{
			return;
		}
		videoFrameSource.ProcessData(data, marker, nalUnitValidator);
	}

	protected virtual void OnAudioData(byte[] data, bool marker)
	{
		if ((data == null) || (data.Length == 0))
			return;
		// AudioFormatInfo holds a 4-byte length, then that many UTF-8 bytes naming the format,
		// then format-specific text. With a length of 6 in a 20-byte buffer, the name is bytes 4
		// to 9 and the text is the last 10 bytes. Names are compared case-insensitively, and an
		// unmatched name drops the payload.
		int len = BitConverter.ToInt32(rtspClient.Session.AudioFormatInfo, 0);
		string type = Encoding.UTF8.GetString(rtspClient.Session.AudioFormatInfo, 4, len);
		if (String.Compare(type, EncodingFormats.Config.ToString(), true) == 0)
		{
			string confStr = Encoding.UTF8.GetString(rtspClient.Session.AudioFormatInfo, 4 + len, rtspClient.Session.AudioFormatInfo.Length - 4 - len);
			string ids = StringHelper.GetFieldValue(confStr, "config", new char[] { '=' }, new char[] { ';' });
			// Int32.Parse throws if one of these fields is not numeric, while bitrate uses
			// TryParse and stays 0 when it cannot be read.
			int sizeLength = Int32.Parse(StringHelper.GetFieldValue(confStr, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int indexLength = Int32.Parse(StringHelper.GetFieldValue(confStr, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int indexDeltaLength = Int32.Parse(StringHelper.GetFieldValue(confStr, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int bitrate;
			Int32.TryParse(StringHelper.GetFieldValue(confStr, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
			soundFrameSource.ProcessData(data, new AacConfig(ids, indexDeltaLength, indexLength, sizeLength, bitrate));
		}
		else if (String.Compare(type, EncodingFormats.PcmU.ToString(), true) == 0)
		{
			soundFrameSource.ProcessData(data, new G711UCodec());
		}
		else if (String.Compare(type, EncodingFormats.Pcm.ToString(), true) == 0)
		{
			// The text after the name is read as a number and multiplied by 1000, so "32" passes
			// 32000 to the codec.
			string bitDepthStr = Encoding.UTF8.GetString(rtspClient.Session.AudioFormatInfo, 4 + len, rtspClient.Session.AudioFormatInfo.Length - 4 - len);
			soundFrameSource.ProcessData(data, new G726Codec((Int32.Parse(bitDepthStr) * 1000), GBitOrder.LittleEndian, 8000));
		}
		else if (String.Compare(type, EncodingFormats.G711U.ToString(), true) == 0)
		{
			soundFrameSource.ProcessData(data, new AlternateAudioConfig());
		}
	}

	/// <summary>
	/// Metadata is accepted and ignored unless a subclass overrides this.
	/// </summary>
	protected virtual void OnMetadata(byte[] data)
	{
	}
}
