/*
 * Pulls MJPEG video and audio from a camera over RTP and hands them to the frame-provider
 * pipeline. Connect derives the stream type from the sound and motion-detection flags, opens an
 * RTSP session, and stores it in the shared connection field. RegisterFrameHandlers, the audio
 * handler and Disconnect all read that field, so Connect must succeed before they run. The first
 * class tries RTP over HTTP and falls back to RTP over TCP on the default RTSP port; the second
 * goes straight to RTP over TCP. Video chunks go to the base class's MJPEG assembler, while audio
 * packets are decoded by format into sound frames and raised as events.
 */
using System;
using System.Text;

using Basic.Deprecated;
using Basic.Utils.Network;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;

using MideDor.DevCon.KD.Basic.RTP.Core;

public abstract class RtpHttpTcpStream : RtpVideoStreamBase
{
	/// <summary>
	/// Defaults to false; these flags are passed unchanged to whichever session Connect builds.
	/// </summary>
	protected bool UseTcpTransport;
	protected RtpSession connection;
	protected bool UseBasicAuth = true;
	protected bool UseKeepAlive = true;
	protected bool UseSessionCookie = true;
	protected bool UseReconnect = true;
	/// <summary>
	/// One decoder is shared by every packet; it converts G.711 µ-law payloads using
	/// RawG711UFrame's granularity.
	/// </summary>
	protected G711Decoder g711Transcoder = new G711Decoder(RawG711UFrame.Granularity());

	public RtpHttpTcpStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{ }

	protected override bool Connect()
	{
		// Sound and motion detection both on gives video, audio and metadata; motion detection
		// alone gives video and metadata; neither gives video only.
		RtspStreamType stream_type = RtspStreamType.None;
		if (conParams.IsSoundOn) stream_type = RtspStreamType.VideoAndAudio;
		else stream_type = RtspStreamType.VideoOnly;
		if (conParams.IsCamMDEnabled)
		{
			if (stream_type == RtspStreamType.VideoAndAudio) stream_type = RtspStreamType.VideoaAndAudioAndMetadata;
			else stream_type = RtspStreamType.VideoAndMetadata;
		}

		// Runs before the session is built, which reads Host, Port and Path; its return value is
		// not checked.
		base.Connect();

		bool b = false;

		connection = new RtpOverHttpSession(
			conParams.Login,
			conParams.Password,
			stream_type,
			Host,
			Port,
			Path,
			conParams.IsNarrow,
			UseKeepAlive,
			UseTcpTransport,
			UseBasicAuth,
			UseReconnect,
			UseSessionCookie,
			conParams.IsIpv6Enabled
			);
		// RTSP() reports whether the session came up; false triggers the TCP attempt below.
		b = connection.RTSP();

		if (!b)
		{
			Logger.Info(@"Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");

			// Port is re-read from the configured address with 554, the standard RTSP port, as the
			// fallback, and ContentBase is rebuilt so it names the new port; int.Parse throws if
			// the port text is not a number.
			Port = Int32.Parse(NetworkAddressHelper.GetValue(conParams.Address, AddressPart.Port, "554"));
			ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);

			connection = new RtpOverTcpSession(
				conParams.Login,
				conParams.Password,
				stream_type,
				Host,
				Port,
				Path,
				conParams.IsNarrow,
				UseKeepAlive,
				UseTcpTransport,
				UseBasicAuth,
				UseReconnect,
				UseSessionCookie,
				conParams.IsIpv6Enabled
				);
			b = connection.RTSP();
		}

		return b;
	}
	protected override void Disconnect()
	{
		try
		{
			// The field is cleared even when TEARDOWN throws, so a later Connect never reuses a
			// half-closed session; the exception still reaches the caller.
			if (connection != null)
			{
				connection.TEARDOWN();
				connection = null;
			}
		}
		catch (Exception)
		{
			connection = null;
			throw;
		}
	}
	protected override void RegisterFrameHandlers()
	{
		// Needs the session created by Connect, or this dereferences null; the four delegates
		// receive video, audio, metadata and control payloads.
		connection.RTO_RTP_Receive(
			new Action<byte[], bool>(OnReceiveMJPEGVideoFrame),
			new Action<byte[], bool>(OnAudioPacketReceived),
			new Action<byte[], bool>(OnMetadataReceived),
			new Action<byte[]>(OnControlDataReceived));
	}

	protected virtual void OnReceiveMJPEGVideoFrame(byte[] data, bool isKeyFrame)
	{
		// Empty chunks are ignored; the assembler reports finished frames through the
		// FrameReceived handler set in the base class.
		if ((data == null) || (data.Length <= 0)) return;
		videoBuffer.AddMJPEG(data, 0, data.Length);
	}
	protected virtual void OnAudioPacketReceived(byte[] data, bool isKeyFrame)
	{
		if ((data == null) || (data.Length <= 0)) return;
		// The receiver's descriptor buffer holds a 4-byte length, that many UTF-8 bytes of format
		// name, then the format's parameters as ASCII text; for example, length 3 with "AAC" puts
		// the parameters from byte 7 on.
		Int32 size = BitConverter.ToInt32(connection._rtp_receiver_sound.m_BytesTData, 0);
		string s_format = System.Text.Encoding.UTF8.GetString(connection._rtp_receiver_sound.m_BytesTData, 4, size).Trim();
		RawSoundFrame rsf = null;
		// Format names match case-insensitively; an unknown name leaves rsf null and the packet is
		// dropped.
		if (string.Compare(s_format, EncodingFormats.AAC.ToString(), true) == 0)
		{
			string _s = System.Text.Encoding.ASCII.GetString(connection._rtp_receiver_sound.m_BytesTData, 4 + size, connection._rtp_receiver_sound.m_BytesTData.Length - 4 - size);
			// The config value is parsed as hexadecimal; a missing or malformed config,
			// SizeLength, IndexLength or IndexDeltaLength makes int.Parse throw, while a bad
			// bitrate only leaves the buffer size at 0.
			int n_SampleRate = int.Parse(ConfigParser.ExtractValue(_s, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
			int n_SizeLength = int.Parse(ConfigParser.ExtractValue(_s, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int n_indexLength = int.Parse(ConfigParser.ExtractValue(_s, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int n_IndexDeltaLength = int.Parse(ConfigParser.ExtractValue(_s, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int n_BufferSize = 0;
			int.TryParse(ConfigParser.ExtractValue(_s, "bitrate", new char[] { '=' }, new char[] { ';' }), out n_BufferSize);
			rsf = new RawRTPAACFrame(
				ReferencedBytes.CreateReferencedBytesFrom(data),
				n_SampleRate, n_IndexDeltaLength, n_indexLength, n_SizeLength, n_BufferSize);
		}
		else if (string.Compare(s_format, EncodingFormats.G711ulaw.ToString(), true) == 0)
		{
			byte[] bt = g711Transcoder.Convert(data);
			// A null result from the decoder drops the packet without raising anything.
			if (bt == null) return;
			rsf = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(bt));
		}
		else if (string.Compare(s_format, EncodingFormats.G726.ToString(), true) == 0)
		{
			string _s = System.Text.Encoding.ASCII.GetString(connection._rtp_receiver_sound.m_BytesTData, 4 + size, connection._rtp_receiver_sound.m_BytesTData.Length - 4 - size);
			// The trailing text is an integer scaled by 1000, so "32" becomes 32000, passed as the
			// frame's rate with MSB bit order.
			rsf = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), int.Parse(_s) * 1000, Gardalor.Frames.Sound.GBitOrder.MSB);
		}
		else if (string.Compare(s_format, EncodingFormats.GSMAMR.ToString(), true) == 0)
		{
			rsf = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
		}
		if (rsf == null)
		{
			return;
		}

		// The frame is registered with the provider before the sound event is raised with it.
		FrameProviderBase2.RegisterFrame(rsf);

		base.CreateNewRawSoundFrameEvent(rsf);
	}
	protected virtual void OnMetadataReceived(byte[] data, bool isKeyFrame)
	{
		if ((data != null) && (data.Length > 0)) { }
	}
	protected virtual void OnControlDataReceived(byte[] obj)
	{
		if ((obj != null) && (obj.Length > 0)) { }
	}
}

/// <summary>
/// Same as RtpHttpTcpStream except that Connect opens RTP over TCP on the configured port with no
/// HTTP attempt.
/// </summary>
public abstract class RtpHttpStream : RtpVideoStreamBase
{
	protected bool UseTcpTransport;
	protected RtpSession connection;
	protected bool UseBasicAuth = true;
	protected bool UseKeepAlive = true;
	protected bool UseSessionCookie = true;
	protected bool UseReconnect = true;
	protected G711Decoder g711Transcoder = new G711Decoder(RawG711UFrame.Granularity());

	public RtpHttpStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{ }

	protected override bool Connect()
	{
		RtspStreamType stream_type = RtspStreamType.None;
		if (conParams.IsSoundOn) stream_type = RtspStreamType.VideoAndAudio;
		else stream_type = RtspStreamType.VideoOnly;
		if (conParams.IsCamMDEnabled)
		{
			if (stream_type == RtspStreamType.VideoAndAudio) stream_type = RtspStreamType.VideoaAndAudioAndMetadata;
			else stream_type = RtspStreamType.VideoAndMetadata;
		}

		base.Connect();

		connection = new RtpOverTcpSession(
			conParams.Login,
			conParams.Password,
			stream_type,
			Host,
			Port,
			Path,
			conParams.IsNarrow,
			UseKeepAlive,
			UseTcpTransport,
			UseBasicAuth,
			UseReconnect,
			UseSessionCookie,
			conParams.IsIpv6Enabled
			);
		// The handshake result is returned directly; a failure is not retried here.
		return connection.RTSP();
	}
	protected override void Disconnect()
	{
		try
		{
			if (connection != null)
			{
				connection.TEARDOWN();
				connection = null;
			}
		}
		catch (Exception)
		{
			connection = null;
			throw;
		}
	}
	protected override void RegisterFrameHandlers()
	{
		connection.RTO_RTP_Receive(
			new Action<byte[], bool>(OnReceiveMJPEGVideoFrame),
			new Action<byte[], bool>(OnAudioPacketReceived),
			new Action<byte[], bool>(OnMetadataReceived),
			new Action<byte[]>(OnControlDataReceived));
	}

	protected virtual void OnReceiveMJPEGVideoFrame(byte[] data, bool isKeyFrame)
	{
		if ((data == null) || (data.Length <= 0)) return;
		videoBuffer.AddMJPEG(data, 0, data.Length);
	}
	protected virtual void OnAudioPacketReceived(byte[] data, bool isKeyFrame)
	{
		if ((data == null) || (data.Length <= 0)) return;
		// Same descriptor layout as above: a length prefix, the format name, then the parameters.
		byte[] descr = connection._rtp_receiver_sound.m_BytesTData;
		Int32 size = BitConverter.ToInt32(descr, 0);
		string s_format = System.Text.Encoding.UTF8.GetString(descr, 4, size).Trim();
		RawSoundFrame rsf = null;
		if (string.Compare(s_format, EncodingFormats.AAC.ToString(), true) == 0)
		{
			string _s = System.Text.Encoding.ASCII.GetString(descr, 4 + size, descr.Length - 4 - size);
			int n_SampleRate = int.Parse(ConfigParser.ExtractValue(_s, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
			int n_SizeLength = int.Parse(ConfigParser.ExtractValue(_s, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int n_indexLength = int.Parse(ConfigParser.ExtractValue(_s, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int n_IndexDeltaLength = int.Parse(ConfigParser.ExtractValue(_s, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int n_BufferSize = 0;
			int.TryParse(ConfigParser.ExtractValue(_s, "bitrate", new char[] { '=' }, new char[] { ';' }), out n_BufferSize);
			rsf = new RawRTPAACFrame(
				ReferencedBytes.CreateReferencedBytesFrom(data),
				n_SampleRate, n_IndexDeltaLength, n_indexLength, n_SizeLength, n_BufferSize);
		}
		else if (string.Compare(s_format, EncodingFormats.G711ulaw.ToString(), true) == 0)
		{
			byte[] pcm = g711Transcoder.Convert(data);
			if (pcm == null) return;
			rsf = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm));
		}
		else if (string.Compare(s_format, EncodingFormats.G726.ToString(), true) == 0)
		{
			string rate = System.Text.Encoding.ASCII.GetString(descr, 4 + size, descr.Length - 4 - size);
			rsf = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), int.Parse(rate) * 1000, Gardalor.Frames.Sound.GBitOrder.MSB);
		}
		else if (string.Compare(s_format, EncodingFormats.GSMAMR.ToString(), true) == 0)
		{
			rsf = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
		}
		if (rsf == null)
		{
			return;
		}

		FrameProviderBase2.RegisterFrame(rsf);

		base.CreateNewRawSoundFrameEvent(rsf);
	}
	protected virtual void OnMetadataReceived(byte[] data, bool isKeyFrame)
	{
		if ((data != null) && (data.Length > 0)) { }
	}
	protected virtual void OnControlDataReceived(byte[] obj)
	{
		if ((obj != null) && (obj.Length > 0)) { }
	}
}
