/*
 * Opens an RTSP connection whose requested stream type comes from the connection parameters, then
 * handles the video, audio and check callbacks it raises. Video packets are reassembled by
 * Splitter, cut at MPEG-4 start codes and fed to the inherited Dispatcher, which raises assembled
 * MPEG-4 frames. Audio packets become sound frames chosen by the format name stored in the audio
 * track's FormatData. RegisterCallbacks dereferences RtspClient, so OpenStream must have created
 * the client first; CloseStream disconnects it and clears the reference.
 */
using System;
using System.Collections.Generic;
using System.Text;

public abstract class AudioVideoStream : VideoStreamBase
{
	protected bool KeepAliveEnabled;
	protected RtspConnection RtspClient;
	/// <summary>
	/// These flags are read only when OpenStream builds the RtspConnection, so changing them takes
	/// effect at the next open.
	/// </summary>
	protected bool IsTcpAllowed = true;
	protected bool IsSecureAllowed = true;
	protected bool IsRetryEnabled = true;
	protected bool IsReconnectEnabled = true;
	protected FrameSplitter2 Splitter = new FrameSplitter2();
	protected G711Decoder AudioTranscoder = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

	public AudioVideoStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) { }

	protected override bool OpenStream()
	{
		// Sound off and motion detection off gives VideoOnly; sound on gives VideoAndAudio; motion
		// detection then adds metadata, giving VideoAndMetadata or VideoaAndAudioAndMetadata.
		MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType rtspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.None;
		if (conParams.IsSoundOn)
			rtspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
		else
			rtspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoOnly;
		if (conParams.IsCamMDEnabled)
		{
			if (rtspType == MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
				rtspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
			else
				rtspType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
		}
		// The base resets the dispatcher and issues a new StreamId with FrameIndex 0 before the
		// splitter is cleared. Its result is not checked, and the shown base always returns true.
		base.OpenStream();
		Splitter.Reset();
		RtspClient = new RtspConnection(conParams.Login, conParams.Password, rtspType, Host, Port, Path, conParams.IsNarrow, IsSecureAllowed, KeepAliveEnabled, IsTcpAllowed, IsRetryEnabled, IsReconnectEnabled, conParams.IsIpv6Enabled);
		// The open succeeds or fails with Connect alone.
		return RtspClient.Connect();
	}

	protected override void CloseStream()
	{
		try
		{
			if (RtspClient != null)
			{
				RtspClient.Disconnect();
				RtspClient = null;
			}
		}
		catch (Exception)
		{
			// Clearing the reference even when Disconnect throws means a later CloseStream does
			// not call Disconnect on the same client again; the exception still propagates.
			RtspClient = null;
			throw;
		}

	}

	protected virtual void ProcessVideoPacket(byte[] data, bool isKeyFrame)
	{
		if(data==null||data.Length==0)
		{
			// A null or empty packet discards any partly assembled frame in the splitter.
			Splitter.Reset();
			return;
		}

		byte[] payload = Splitter.Depacketize(data, isKeyFrame);
		// A null result means this packet passes nothing on.
		if (payload != null)
		{
			// Each non-empty piece is dispatched with FrameIndex passed by reference, so the
			// dispatcher can advance the shared index.
			List<byte[]> frames = FrameSplitter2.SplitFrames(payload, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.MPEG4));
			foreach (byte[] frame in frames)
			{
				if (frame != null && frame.Length != 0)
					Dispatcher.ProcessData(frame, 0, frame.Length, StreamId, ref FrameIndex);
			}
		}
		return;
	}

	protected virtual void ProcessAudioPacket(byte[] data, bool isKeyFrame)
	{
		if (data == null|| data.Length==0)
			return;

		// FormatData holds a 4-byte Int32 length ln (BitConverter byte order), then ln bytes of
		// UTF-8 format name, then ASCII configuration text. Example: 20 bytes with ln 3 gives the
		// name in bytes 4 to 6 and 13 bytes of configuration from byte 7.
		if (RtspClient.AudioTrack.FormatData == null || RtspClient.AudioTrack.FormatData.Length < 4)
			return;

		int ln = BitConverter.ToInt32(RtspClient.AudioTrack.FormatData, 0);
		// Rejects a length that would read past the array.
		if (ln < 0 || ln > RtspClient.AudioTrack.FormatData.Length - 4)
			return;
		String fmt = Encoding.UTF8.GetString(RtspClient.AudioTrack.FormatData, 4, ln).Trim();

		Gardalor.Frames.Sound.RawSoundFrame frame = null;
		// Names are compared case-insensitively with the enum member names.
		if (String.Compare(fmt,Basic.Deprecated.EncodingFormats.AMR.ToString(),true) == 0)
		{
			var cnf=Encoding.ASCII.GetString(RtspClient.AudioTrack.FormatData, 4 + ln, RtspClient.AudioTrack.FormatData.Length - 4- ln);
			// Configuration is key=value pairs split by ';'. "config" is parsed as hex and the
			// lengths as decimal; Int32.Parse throws on non-numeric text, ending this callback.
			// Bitrate uses TryParse and stays 0 on failure.
			int objCLe = Int32.Parse(ConfigParser.ExtractValue(cnf, "config", new char[] { '=' }, new char[] { ';' })
				, System.Globalization.NumberStyles.AllowHexSpecifier);
			int sz = Int32.Parse(ConfigParser.ExtractValue(cnf, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int idx = Int32.Parse(ConfigParser.ExtractValue(cnf, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int idxd = Int32.Parse(ConfigParser.ExtractValue(cnf, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
			int rt = 0; Int32.TryParse(ConfigParser.ExtractValue(cnf, "bitrate", new char[] { '=' }, new char[] { ';' }),out rt);
			frame = new Gardalor.Frames.Sound.RawRTPAACFrame(
				ReferencedBytes.CreateReferencedBytesFrom(data),
				objCLe,idxd,idx,sz,rt
				);
		}
		else if(String.Compare(fmt, Basic.Deprecated.EncodingFormats.PCMU8000KHZ.ToString(),true) == 0)
		{
			byte[] decoded= AudioTranscoder.Decode(data);
			// A null decode result drops the packet.
			if (decoded == null)
				return;

			frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(decoded));
		}
		else if(String.Compare(fmt, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
		{
			var cnf = Encoding.ASCII.GetString(RtspClient.AudioTrack.FormatData, 4 + ln, RtspClient.AudioTrack.FormatData.Length - 4-ln);
			// The configuration text is a whole number scaled by 1000, e.g. "32" gives 32000.
			frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data)
				,Int32.Parse(cnf)*1000,Gardalor.Frames.Sound.GBitOrder.LowBitFirst);
		}
		else if (String.Compare(fmt, Basic.Deprecated.EncodingFormats.GSMAMR.ToString(), true) == 0)
		{
			frame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
		}

		// An unmatched format leaves frame null, and null is still passed to both calls. Audio
		// frames also pass through OnVideoFrameRaw.
		OnVideoFrameRaw(frame);
		base.DeliverSoundFrame(frame);
	}

	/// <summary>
	/// Both check handlers only return here; subclasses override them to act on packets.
	/// </summary>
	protected virtual void CheckVideoPacket(byte[] data, bool isKeyFrame) {
		if (data == null || data.Length == 0)
			return;
	}

	protected virtual void CheckMetadataPacket(byte[] data) {
		if (data == null || data.Length == 0)
			return;
	}

	protected override void RegisterCallbacks()
	{
		// Order is video, audio, video check, metadata check.
		RtspClient.SetCallbacks(ProcessVideoPacket, ProcessAudioPacket, CheckVideoPacket, CheckMetadataPacket);
	}
}
