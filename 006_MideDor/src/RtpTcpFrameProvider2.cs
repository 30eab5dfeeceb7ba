/// <summary>
/// Receives a camera's RTP streams over TCP and turns them into frames. Connect derives the stream
/// type from the sound and metadata settings, resets base state, then creates and opens a TCP
/// session, reporting any exception as a failed connect. RegisterFrameHandlers attaches the
/// session's callbacks. Video payloads are cut into H.264 units for the inherited frame assembler,
/// and audio payloads are wrapped in a sound frame chosen from the session's audio format
/// description. Disconnect closes and clears the session.
/// </summary>
public abstract class RtpTcpFrameProvider2 : FrameProviderBase4
{
	protected bool useProxy;
	protected RtpSession session;
	/// <summary>
	/// These switches and useProxy go unchanged into the session Connect builds, so changing them
	/// affects only the next Connect.
	/// </summary>
	protected bool enableRtcp = true;
	protected bool enableAudioTrack = true;
	protected bool enableKeepAlive = true;
	protected bool enableReconnect = true;
	/// <summary>
	/// Shared by the u-law and A-law branches of OnSoundDataReceived; its size argument comes from
	/// the u-law frame granularity.
	/// </summary>
	protected G711Decoder audioChunker = new G711Decoder(global::Gardalor.Frames.Sound.RawG711UFrame.Granularity());

	public RtpTcpFrameProvider2(global::Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, global::Gardalor.RealTimeFrameProviding.SubStreamParameters subParams
	                                      )
	        : base(conParams, subParams)
	{}

	protected override bool Connect()
	{
		global::MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType rtspStreamtype = global::MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.None;
		if (this.conParams.IsSoundOn) {
			rtspStreamtype = global::MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
		} else {
			rtspStreamtype = global::MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
		}
		
		// Если камера сообщает метаданные, добавляем соответствующий тип потока
		if (this.conParams.IsCamMDEnabled) {
			// Metadata extends the earlier choice: VideoAndAudio becomes VideoaAndAudioAndMetadata
			// and VideoOnly becomes VideoAndMetadata.
			if (rtspStreamtype == global::MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio) {
				rtspStreamtype = global::MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
			} else {
				rtspStreamtype = global::MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
			}
		}

		// Resets the assembler, ids and counters before the session opens, so data from the new
		// session is numbered from zero under fresh ids.
		base.Connect();

		// No second transport is tried. An exception from building or opening the session is
		// logged with its full text and turned into false, and a false from Open is returned as
		// is.
		try {
			this.session = new RtpOverTcpSession4(this.conParams.Login, this.conParams.Password, rtspStreamtype, this.Host, this.Port, this.Path, this.conParams.IsNarrow, this.enableAudioTrack, this.useProxy, this.enableRtcp, this.enableReconnect, this.enableKeepAlive, this.conParams.IsIpv6Enabled);
			return this.session.Open();
		}
		catch (global::System.Exception ex) {
			this.Logger.Error(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
			return false;
		}
	}

	protected override void Disconnect()
	{
		// session is cleared only after Close returns; if Close throws, the exception is rethrown
		// and session keeps its reference.
		try {
			if (this.session != null) {
				this.session.Close();
				this.session = null;
			}
		}
		catch (global::System.Exception) {
			throw;
		}
	}

	protected override void RegisterFrameHandlers()
	{
		// Dereferences session, so this is valid only after a Connect that created one; the
		// delegates route video, sound, metadata and events to the methods below.
		this.session.SetHandlers(new global::System.Action<byte[], bool>(this.OnVideoDataReceived), new global::System.Action<byte[], bool>(this.OnSoundDataReceived), new global::System.Action<byte[], bool>(this.OnMetadataReceived), new global::System.Action<byte[]>(this.OnEventReceived));
	}

	protected virtual void OnVideoDataReceived(byte[] b, bool c)
	{
		if (b == null || b.Length == 0) {
			return;
		}

		// The payload is split at H.264 start codes, and only the last piece carries the caller's
		// flag c: with three units AddData sees false, false, c. FrameIndex is passed by ref so
		// the assembler can update the provider's counter.
		global::System.Collections.Generic.List<byte[]> list = NalUnitSplitter7.Split(b, FrameStartCodes.GetFrameStartBytes(global::Gardalor.Config.VideoStreamFormats.H264));
		if (list.Count > 0) {
			for (int i = 0; i < list.Count - 1; i++) {
				this.frameAssembler.AddData(list[i], 0, list[i].Length, false, this.StreamId, ref this.FrameIndex);
			}
			this.frameAssembler.AddData(list[list.Count - 1], 0, list[list.Count - 1].Length, c, this.StreamId, ref this.FrameIndex);
		}
	}			

	protected virtual void OnSoundDataReceived(byte[] b, bool c)
	{
		// формируем объект звука
		if (b == null || b.Length == 0) {
			return;
		}

		// AudioFormat.Data holds a 4-byte length i, then i bytes of codec name, then a parameter
		// string in the remaining bytes; with a 3-byte name the parameters start at offset 7.
		int i = global::System.BitConverter.ToInt32(session.AudioFormat.Data, 0);
		string s = global::System.Text.Encoding.UTF8.GetString(session.AudioFormat.Data, 4, i).Trim();

		global::Gardalor.Frames.Sound.RawSoundFrame f = null;
		// Codec names are compared case-insensitively with the enum names.
		if (string.Compare(s, global::Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0) {
			string s2 = global::System.Text.Encoding.ASCII.GetString(session.AudioFormat.Data, 4 + i, session.AudioFormat.Data.Length - 4 - i);
			// config is read as hexadecimal, so "1210" gives 0x1210 = 4624. The three length
			// fields use Parse and throw on text that is not an integer, while a missing or bad
			// bitrate leaves 0.
			int config = global::System.Int32.Parse(ConfigParser.ExtractValue(s2, "config", new char[] { '=' }, new char[] { ';' }), global::System.Globalization.NumberStyles.AllowHexSpecifier);
			int sizeLength = global::System.Int32.Parse(ConfigParser.ExtractValue(s2, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int indexLength = global::System.Int32.Parse(ConfigParser.ExtractValue(s2, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int indexDeltaLength = global::System.Int32.Parse(ConfigParser.ExtractValue(s2, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int bitrate = 0;
			global::System.Int32.TryParse(ConfigParser.ExtractValue(s2, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
			f = new global::Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), config, indexDeltaLength, indexLength, sizeLength, bitrate);
		} else if (string.Compare(s, global::Basic.Deprecated.EncodingFormats.G711u.ToString(), true) == 0) {
			// A null result means the chunker yields no output for this packet, so the method
			// returns without raising a frame.
			byte[] bufG711u = this.audioChunker.Process(b);
			if (bufG711u == null) {
				return;
			}
			f = new global::Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(bufG711u));
		} else if (string.Compare(s, global::Basic.Deprecated.EncodingFormats.G711a.ToString(), true) == 0) {
			byte[] bufG711a = this.audioChunker.Process(b);
			if (bufG711a == null) {
				return;
			}
			f = new global::Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(bufG711a));
		} else if (string.Compare(s, global::Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0) {
			string s2 = global::System.Text.Encoding.ASCII.GetString(session.AudioFormat.Data, 4 + i, session.AudioFormat.Data.Length - 4 - i);
			// The parameter text is parsed as a whole integer and multiplied by 1000, so "32"
			// becomes 32000.
			f = new global::Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), global::System.Int32.Parse(s2) * 1000, global::Gardalor.Frames.Sound.GBitOrder.LowFirst);
		} else if (string.Compare(s, global::Basic.Deprecated.EncodingFormats.AmrNB.ToString(), true) == 0) {
			f = new global::Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
		}

		// The chosen frame is prepared and handed to the base sound path.
		FrameProviderBase2.PrepareFrame(f);
		base.OnSoundFrameReceived(f);
	}

	protected virtual void OnMetadataReceived(byte[] b, bool c)
	{
		if (b == null || b.Length == 0) {
			return;
		}
	}

	protected virtual void OnEventReceived(byte[] b)
	{
		if (b == null || b.Length == 0) {
			return;
		}
	}
}
