/*
 * Receives RTSP video and audio on top of the MPEG-4 base. StartStreaming tries one client on the
 * address port and then a second client on port 554. Video chunks are collected by frameSplitter
 * and cut at AVC1 start codes, and each piece goes to videoFrameSink with the shared StreamId and
 * FrameTimestamp. Audio packets are turned into a sound frame according to the encoding named in
 * AudioFormatInfo, then published and passed to the base.
 */
using System;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using Basic.Deprecated;
using Basic.Utils.Media;
using Basic.Utils.Network;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspUdpFallbackProviderBase : Mpeg4FrameProviderBase2 {
	protected RtspClientBase rtspClient;
	/// <summary>
	/// Collects video chunks across callbacks until it can hand back a whole buffer. It is reset at
	/// each StartStreaming and on every empty chunk.
	/// </summary>
	protected FrameAssembler2 frameSplitter = new FrameAssembler2();
	protected G711Decoder g711Converter = new G711Decoder(RawG711UFrame.Granularity());

	public RtspUdpFallbackProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
	}

	/// <summary>
	/// Runs the base setup first, then clears any partial video left from an earlier session before
	/// a new client is created.
	/// </summary>
	protected override bool StartStreaming(CancellationToken b) {
		base.StartStreaming(b);
		this.frameSplitter.Reset();
		bool c = false;
		try {
			// With no port in the address, the first attempt uses 80.
			this.port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
			if (conParams.IsSoundOn)
				this.rtspClient = new RtspHttpClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, this.host, this.port, this.Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
			else
				this.rtspClient = new RtspHttpClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, this.host, this.port, this.Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);

			c = this.rtspClient.RunHandshake();
		}
		catch (Exception e) {
			Logger.LogError2(e, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
		}
		// The first client is stopped before the fallback replaces it. An error from Stop is only
		// logged.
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
				this.rtspClient = new RtspStreamSession2(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, this.host, this.port, this.Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
			else
				this.rtspClient = new RtspStreamSession2(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, this.host, this.port, this.Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);

			// The second handshake is wrapped too, so a throw here makes the method return false
			// rather than propagate.
			try {
				c = this.rtspClient.RunHandshake();
			}
			catch (Exception e) {
				Logger.LogError2(e, "Ошибка при подключении к камере по RTP over TCP, сейчас будет выполнена попыка подключения по RTP over UDP.");
			}
		}
		return c;
	}

	/// <summary>
	/// The field is cleared before rethrowing, so a failed Stop never leaves a half-stopped client
	/// behind for the next call.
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
		// Requires rtspClient from a successful StartStreaming.
		this.rtspClient.SetFrameCallbacks(this.OnVideoData, this.OnAudioData);
	}

	private void OnVideoData(byte[] b, bool c) {
		// A null or empty chunk discards any partly collected data, so the next buffer starts from
		// a clean state.
		if (b == null || b.Length == 0) {
			this.frameSplitter.Reset();
			return;
		}
		// A null result means the splitter is still collecting. The flag c is passed through for
		// it to use.
		byte[] d = this.frameSplitter.AppendChunk(b, c);
		if (d != null) {
			// One collected buffer may contain several units. Splitting at the AVC1 start bytes
			// yields them one by one, and empty pieces between adjacent delimiters are skipped.
			List<byte[]> e = FrameAssembler2.SplitOnDelimiter(d, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.AVC1));
			foreach (byte[] f in e) {
				if (f == null || f.Length == 0)
					continue;
				// FrameTimestamp is passed by ref, so the sink may advance the shared value as it
				// consumes each piece.
				this.videoFrameSink.PushData(f, 0, f.Length, this.StreamId, ref this.FrameTimestamp);
			}
		}
	}

	private void OnAudioData(byte[] b, bool c) {
		if (b == null || b.Length == 0)
			return;

		// Reads the same layout as the audio provider above: a 4-byte name length, the encoding
		// name, then ASCII key=value parameters separated by ';'.
		int d = BitConverter.ToInt32(this.rtspClient.SessionState.AudioFormatInfo, 0);
		string e = Encoding.UTF8.GetString(this.rtspClient.SessionState.AudioFormatInfo, 4, d).Trim();
		RawSoundFrame j = null;
		if (string.Compare(e, EncodingFormats.MP4A_LATM.ToString(), true) == 0) {
			string f = Encoding.ASCII.GetString(this.rtspClient.SessionState.AudioFormatInfo, 4 + d, this.rtspClient.SessionState.AudioFormatInfo.Length - 4 - d);
			// config is hex, so "1210" gives 4624. The other required fields throw on non-numeric
			// text, and bitrate defaults to 0.
			int g = int.Parse(KeyValueParser.GetFieldValue(f, "config", new char[]{'='}, new char[]{';'}), NumberStyles.AllowHexSpecifier);
			int h = int.Parse(KeyValueParser.GetFieldValue(f, "SizeLength", new char[]{'='}, new char[]{';'}));
			int i = int.Parse(KeyValueParser.GetFieldValue(f, "IndexLength", new char[]{'='}, new char[]{';'}));
			int k = int.Parse(KeyValueParser.GetFieldValue(f, "IndexDeltaLength", new char[]{'='}, new char[]{';'}));
			int l = 0;
			int.TryParse(KeyValueParser.GetFieldValue(f, "bitrate", new char[]{'='}, new char[]{';'}), out l);
			j = new RawRTPAACFrame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(b), g, k, i, h, l);
		}
		else if (string.Compare(e, EncodingFormats.PCMU.ToString(), true) == 0) {
			// A null decode drops this packet silently.
			byte[] m = this.g711Converter.Decode(b);
			if (m == null)
				return;

			j = new RawG711UFrame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(m));
		}
		else if (string.Compare(e, EncodingFormats.PCMA.ToString(), true) == 0) {
			// PCMA goes through the same g711Converter instance as PCMU, but the result is wrapped
			// as a G711A frame.
			byte[] n = this.g711Converter.Decode(b);
			if (n == null)
				return;

			j = new RawG711AFrame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(n));
		}
		else if (string.Compare(e, EncodingFormats.G726_16.ToString(), true) == 0) {
			string o = Encoding.ASCII.GetString(this.rtspClient.SessionState.AudioFormatInfo, 4 + d, this.rtspClient.SessionState.AudioFormatInfo.Length - 4 - d);
			// The parameter text is read as an integer times 1000, so "16" gives 16000.
			j = new RawG726Frame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(b), int.Parse(o) * 1000, GBitOrder.BigToSmall);
		}
		else if (string.Compare(e, EncodingFormats.AMR.ToString(), true) == 0) {
			j = new RawGSMAMRFrame(this.ReferencedBytesFactory.CreateReferencedBytesFrom(b));
		}
		// The raw frame is published first and then handed to the base sound handler, in the same
		// order as the video path.
		FrameProviderBase3.PublishRawFrame(j);
		base.OnSoundFrameReceived(j);
	}

	protected override string GetSessionUri() {
		return null;
	}
	
	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {
	}
}
