/*
 * Receives RTSP video and audio on top of the MJPEG base. Connect tries one client on the address
 * port and, failing that, a second client on port 554. StartReceiving then hooks the client's
 * callbacks. Video bytes go straight to the MJPEG assembler. Audio bytes are turned into a sound
 * frame according to the encoding named in the session's AudioFormatInfo, then published and
 * handed to the base.
 */
using System;
using System.Text;
using System.Threading;
using System.Globalization;
using Basic.Deprecated;
using Basic.Utils.Media;
using Basic.Utils.Network;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspHttpAudioProviderBase : MjpegFrameProviderBase {
	protected RtspClientBase rtspClient;
	
	/// <summary>
	/// One decoder instance serves every PCMU packet across calls.
	/// </summary>
	protected G711Decoder g711Converter = new G711Decoder(RawG711UFrame.Granularity());

	public RtspHttpAudioProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
	}

	/// <summary>
	/// Starts new stream ids and timestamps, then tries the fallback client if the first handshake
	/// returns false or throws. It returns the last handshake result.
	/// </summary>
	protected override bool Connect(CancellationToken b) {
		this.StreamId = Guid.NewGuid();
		this.FrameTimestamp = 0;
		this.MetadataStreamId = Guid.NewGuid();
		this.MetadataTimestamp = 0;
		bool c = false;
		try {
			// An address with no port part gives 80. A non-numeric port makes int.Parse throw into
			// the catch below, which leads to the fallback.
			this.port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

			// Audio is requested together with video only when sound is on.
			if (conParams.IsSoundOn)
				this.rtspClient = new RtspRawClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, this.host, this.port, this.Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
			else
				this.rtspClient = new RtspRawClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, this.host, this.port, this.Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);

			c = this.rtspClient.RunHandshake();
		}
		catch (Exception e) {
			Logger.LogError2(e, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
		}
		// The failed client is stopped and dropped first. An error from Stop is only logged, so
		// the fallback attempt still runs.
		if (!c) {
			try {
				if (this.rtspClient != null) {
					this.rtspClient.Stop();
					this.rtspClient = null;
				}
			}
			catch (Exception f) {
				Logger.Log(f.Message);
			}
			this.port = 554;
			if (conParams.IsSoundOn)
				this.rtspClient = new RtspTcpPlainCamera(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, this.host, this.port, this.Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
			else
				this.rtspClient = new RtspTcpPlainCamera(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, this.host, this.port, this.Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);

			// An exception from this second handshake is not caught here and reaches the caller.
			c = this.rtspClient.RunHandshake();
		}
		return c;
	}

	/// <summary>
	/// rtspClient is cleared even when Stop throws, so a repeated Disconnect does not stop the same
	/// client twice. The exception is still rethrown.
	/// </summary>
	protected override void Disconnect() {
		try {
			if (this.rtspClient != null) {
				this.rtspClient.Stop();
				this.rtspClient = null;
			}
		}
		catch (Exception) {
			this.rtspClient = null;
			throw;
		}
	}
	
	protected override void StartReceiving(CancellationToken b) {
		// Depends on rtspClient from a successful Connect, because it is null before that and
		// after Disconnect.
		this.rtspClient.SetFrameCallbacks(this.OnVideoData, this.OnAudioData);
	}

	private void OnVideoData(byte[] b, bool c) {
		if (b == null)
			return;
		// The flag c is unused. Each non-null buffer, even an empty one, is pushed whole.
		this.mjpegFrameSink.PushData(b, 0, b.Length);
	}

	private void OnAudioData(byte[] b, bool c) {
		if (b == null || b.Length == 0)
			return;

		// AudioFormatInfo holds a 4-byte length d, then d bytes of encoding name, then ASCII
		// parameters to the end. For example, d = 4 gives the name from bytes 4–7 and the
		// parameters from byte 8.
		int d = BitConverter.ToInt32(this.rtspClient.SessionState.AudioFormatInfo, 0);
		string e = Encoding.UTF8.GetString(this.rtspClient.SessionState.AudioFormatInfo, 4, d).Trim();
		RawSoundFrame j = null;
		if (string.Compare(e, EncodingFormats.MP4A_LATM.ToString(), true) == 0) {
			string f = Encoding.ASCII.GetString(this.rtspClient.SessionState.AudioFormatInfo, 4 + d, this.rtspClient.SessionState.AudioFormatInfo.Length - 4 - d);
			// config is parsed as hex, so "1210" gives 0x1210 = 4624. A non-numeric required field
			// makes int.Parse throw, while bitrate stays 0 when TryParse fails.
			int g = int.Parse(KeyValueParser.GetFieldValue(f, "config", new char[]{'='}, new char[]{';'}), NumberStyles.AllowHexSpecifier);
			int h = int.Parse(KeyValueParser.GetFieldValue(f, "SizeLength", new char[]{'='}, new char[]{';'}));
			int i = int.Parse(KeyValueParser.GetFieldValue(f, "IndexLength", new char[]{'='}, new char[]{';'}));
			int k = int.Parse(KeyValueParser.GetFieldValue(f, "IndexDeltaLength", new char[]{'='}, new char[]{';'}));
			int l = 0;
			int.TryParse(KeyValueParser.GetFieldValue(f, "bitrate", new char[]{'='}, new char[]{';'}), out l);
			j = new RawRTPAACFrame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(b), g, k, i, h, l);
		}
		else if (string.Compare(e, EncodingFormats.PCMU.ToString(), true) == 0) {
			// A null result from the decoder drops the packet without publishing anything.
			byte[] m = this.g711Converter.Decode(b);
			if (m == null)
				return;

			j = new RawG711UFrame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(m));
		}
		else if (string.Compare(e, EncodingFormats.G726_16.ToString(), true) == 0) {
			string n = Encoding.ASCII.GetString(this.rtspClient.SessionState.AudioFormatInfo, 4 + d, this.rtspClient.SessionState.AudioFormatInfo.Length - 4 - d);
			// The whole parameter text is parsed as one integer and multiplied by 1000, so "16"
			// becomes 16000.
			j = new RawG726Frame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(b), int.Parse(n) * 1000, GBitOrder.BigToSmall);
		}
		else if (string.Compare(e, EncodingFormats.AMR.ToString(), true) == 0) {
			j = new RawGSMAMRFrame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(b));
		}
		FrameProviderBase3.PublishRawFrame(j);
		base.OnSoundFrameReceived(j);
	}

	protected override string GetSessionUri() {
		return null;
	}
	
	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {
	}
}
