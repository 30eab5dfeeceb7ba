/*
 * Connects to an RTSP source and routes its callbacks: video bytes go to the inherited MJPEG
 * assembler, audio bytes become a sound frame chosen by the session's audio format description,
 * and metadata is dropped. Connect creates Client, so it must run before StartReceiving;
 * Disconnect stops Client and clears it. The transport, RTCP, retransmission and keep-alive flags
 * are passed unchanged to the RTSP source.
 */
using System;
using System.Threading;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

#region DevCon implementation
public abstract class RtspFrameProvider5 : MjpegFrameProviderBase2
{
	protected bool TcpTransport;
	protected RtspSourceBase Client;
	protected bool EnableRtcp = true;
	protected bool EnableRetransmission = true;
	protected bool EnableKeepAlive = true;
	/// <summary>
	/// A single decoder instance serves both G.711 branches and is reset at the start of each
	/// Connect.
	/// </summary>
	protected G711Decoder Decoder = new G711Decoder(RawG711UFrame.Granularity());

	#region constructors
	public RtspFrameProvider5(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}
	#endregion

	#region virtual methods overriding
	protected override bool Connect(CancellationToken token)
	{
		Decoder.Reset();
		RtspStreamType strType = RtspStreamType.None;
		// The sound flag alone decides whether audio is requested together with video.
		if (conParams.IsSoundOn)
		{
			strType = RtspStreamType.VideoAndAudio;
		}
		else
		{
			//устанавливаем только видео
			strType = RtspStreamType.VideoOnly;
		}

		base.Connect(token);


		Client = new PlainRtspSource(conParams.Login, conParams.Password, 
		                                                   strType, 
		                                                   host, 
		                                                   port, 
		                                                   Path2, 
		                                                   conParams.IsNarrow,
		                                                   EnableRetransmission,
		                                                   TcpTransport,
		                                                   EnableRtcp,
		                                                   EnableKeepAlive,
		                                                   conParams.IsIpv6Enabled);

		// Connect returns whatever StartSession reports.
		return Client.StartSession();
	}

	protected override void Disconnect()
	{
		// Client is set to null even when Stop throws, so a repeated Disconnect will not call Stop
		// again; the exception still propagates.
		try
		{
			if (Client != null)
			{
				Client.Stop();
				Client = null;
			}
		}
		catch (Exception)
		{
			Client = null;
			throw;
		}
	}

	protected override void StartReceiving(CancellationToken token)
	{
		// Assumes Connect has already assigned Client; if Client is null this call throws
		// NullReferenceException.
		Client.StartStreaming(OnVideoData,
		                                                     OnAudioData,
		                                                     OnMetadata, 
		                                                     token);
	}
	#endregion

	#region handlers
	/// <summary>
	/// The marker flag is ignored; null or empty buffers are dropped, and the rest go to the
	/// assembler, which reports completed frames through OnMjpegFrame.
	/// </summary>
	protected virtual void OnVideoData(Byte[] data, Boolean marker)
	{
		if (data == null || data.Length == 0)
		{
			return;
		}
		Dispatcher.PushData(data, 0, data.Length);
	}

	protected virtual void OnAudioData(Byte[] data, Boolean marker)
	{
		if (data == null || data.Length == 0)
		{
			return;
		}
		// AudioFormatInfo starts with a 4-byte length in machine byte order, followed by that many
		// bytes of encoding name and then parameter text; for example, a length of 5 puts the name
		// at bytes 4 to 8 and the parameters from byte 9.
		Int32 ilen = BitConverter.ToInt32(Client.Session.AudioFormatInfo, 0);
		String head = Encoding.UTF8.GetString(Client.Session.AudioFormatInfo, 4, ilen).Trim();
		RawSoundFrame frm = null;
		if (String.Compare(head, EncodingFormats.RFC_3640_MPEG4_AAC_HBR.ToString(), true) == 0)
		{
			String desc = Encoding.UTF8.GetString(Client.Session.AudioFormatInfo, 4+ilen, Client.Session.AudioFormatInfo.Length - 4 - ilen);
			// config is parsed as hexadecimal and the three length fields as decimal; bitrate uses
			// TryParse, so a missing or bad value leaves it at 0.
			int codeconf = int.Parse(ParameterParser.GetFieldValue(desc, "config", new char[]{'='}, new char[]{';'}), System.Globalization.NumberStyles.AllowHexSpecifier);
			int sizeLen = int.Parse(ParameterParser.GetFieldValue(desc, "SizeLength", new char[]{'='}, new char[]{';'}));
			int indlen = int.Parse(ParameterParser.GetFieldValue(desc, "IndexLength", new char[]{'='}, new char[]{';'}));
			int indlend = int.Parse(ParameterParser.GetFieldValue(desc, "IndexDeltaLength", new char[]{'='}, new char[]{';'}));
			int bitrate = 0;
			int.TryParse(ParameterParser.GetFieldValue(desc, "bitrate", new char[]{'='}, new char[]{';'}), out bitrate);
			frm = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), codeconf, indlend, indlen, sizeLen, bitrate);
		}
		else if (String.Compare(head, EncodingFormats.ITU_T_G_711_8000Hz_U.ToString(), true) == 0)
		{
			var dataFrame = Decoder.Decode(data);
			if (dataFrame == null)
			{
				return;
			}
			frm = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(dataFrame));
		}
		else if (String.Compare(head, EncodingFormats.ITU_T_G_711_8000Hz_A.ToString(), true) == 0)
		{
			var dataFrame = Decoder.Decode(data);
			if (dataFrame == null)
			{
				return;
			}
			frm = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(dataFrame));
		}
		else if (String.Compare(head, EncodingFormats.ITU_T_G_726.ToString(), true) == 0)
		{
			String desc = Encoding.UTF8.GetString(Client.Session.AudioFormatInfo, 4+ilen, Client.Session.AudioFormatInfo.Length - 4 - ilen);
			// The parameter text is read as a whole number and multiplied by 1000, so "32" gives
			// 32000.
			frm = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(desc) * 1000, GBitOrder.Direct);
		}
		else if (String.Compare(head, EncodingFormats.ETSI_3GPP_AMR_GSM_8000Hz_LITTLE_ENDIAN.ToString(), true) == 0)
		{
			frm = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
		}
		// The frame is published first and then handed to the base class's sound notification.
		FrameProviderBase3.PublishRawFrame(frm);
		//sound frames may contain important info - triggering events.
		//Allowing the higher level to store them
		base.NotifySoundFrame(frm);
	}

	/// <summary>
	/// Returns early on null or empty data; otherwise it also does nothing.
	/// </summary>
	protected virtual void OnMetadata(Byte[] data)
	{
		if (data == null)
		{
			return;
		}

		if(data.Length == 0)
		{
			return;
		}
		//do nothing
	}
	#endregion
}

#endregion
