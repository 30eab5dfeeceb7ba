/*
 * Opens a single RTSP session and turns received payloads into video and sound frames. Connect
 * builds one client, video only or video with audio depending on IsSoundOn, and returns its
 * Connect result. ReceiveFrames uses rtspClient, so Connect must have run first. Video payloads
 * pass straight to the video source, and audio payloads are routed by the format name the session
 * reports.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using System.Threading;
using System.Text;
using Basic.Deprecated;
public abstract class RtspSourceBase : ChannelStreamSourceBase
{
	protected RtspClientBase12 rtspClient;
	readonly CameraSettings nalUnitValidator;
	VideoFrameSource videoFrameSource;
	SoundFrameSource soundFrameSource;
	protected bool UseMetadata = true;
	protected G711Decoder G711Buffer = new G711Decoder(RawG711UFrame.Granularity());

	public RtspSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(  conParams,  subParams)
	{
		// Reads the usenalunitvalidation parameter, which defaults to false, for the validator
		// handed to the video source with each payload.
		bool syncCustUsage = GetParameter("usenalunitvalidation", false);
		nalUnitValidator = new NalUnitValidator(syncCustUsage);
	}

	protected override bool Connect(CancellationToken token)
	{
		base.Connect(token);

		// Any exception from building or connecting the client is logged with its details and
		// reported as false, so the caller sees a single failure path.
		try
		{
			if (conParams.IsSoundOn)
			{
				rtspClient = new RtspAudioVideoStream(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
			}
			else
			{
				rtspClient = new RtspAudioVideoStream(conParams.Login, conParams.Password, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, UseMetadata, conParams.IsIpv6Enabled);
			}

			return rtspClient.Connect();
		}
		catch (Exception e)
		{
			Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", e.ToString()));
			return false;
		}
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
			// A failing CloseConnections leaves rtspClient set when the exception is rethrown;
			// only a successful close clears it.
			throw;
		}
	}

	protected override void ReceiveFrames(CancellationToken token)
	{
		// The frame sources must exist and be subscribed before StartReceiving, because the
		// callbacks use them once data flows.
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
		// A 4-byte length comes first, then the UTF-8 format name of that length, then
		// format-specific text. A name that matches none of the cases drops the payload.
		int len = BitConverter.ToInt32(rtspClient.Session.AudioFormatInfo, 0);
		string type = Encoding.UTF8.GetString(rtspClient.Session.AudioFormatInfo, 4, len);
		if (String.Compare(type, EncodingFormats.Config.ToString(), true) == 0)
		{
			string confStr = Encoding.UTF8.GetString(rtspClient.Session.AudioFormatInfo, 4 + len, rtspClient.Session.AudioFormatInfo.Length - 4 - len);
			string ids = StringHelper.GetFieldValue(confStr, "config", new char[] { '=' }, new char[] { ';' });
			// Int32.Parse throws on a non-numeric field, while bitrate falls back to 0 through
			// TryParse.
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
			// The trailing text is a number scaled by 1000, so "8" becomes 8000.
			string bitDepthStr = Encoding.UTF8.GetString(rtspClient.Session.AudioFormatInfo, 4 + len, rtspClient.Session.AudioFormatInfo.Length - 4 - len);
			soundFrameSource.ProcessData(data, new G726Codec((Int32.Parse(bitDepthStr) * 1000), GBitOrder.LittleEndian, 8000));
		}
		else if (String.Compare(type, EncodingFormats.G711U.ToString(), true) == 0)
		{
			soundFrameSource.ProcessData(data, new AlternateAudioConfig());
		}
	}

	/// <summary>
	/// Metadata is discarded unless a subclass overrides this.
	/// </summary>
	protected virtual void OnMetadata(byte[] data)
	{
	}
}
