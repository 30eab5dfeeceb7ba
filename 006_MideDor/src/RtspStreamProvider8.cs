/*
 * Receives H.264 video and optional audio over RTSP and turns the packets into frames for the base
 * H.264 provider. OpenStream runs the base opening, then builds an RTSP client from the connection
 * parameters and starts its session, asking for audio only when sound is on. PlaybackLoop then
 * blocks in StartReceiving, which calls back OnVideoPacket and OnAudioPacket. ClearSources stops
 * the session and drops it.
 */
using System;

using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Ganz.Basic.RTP.Core;

using System.Threading;

using Gardalor.Frames;



using Gardalor.Frames.Sound;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using ParamParser = ResponseParser;





public abstract class RtspStreamProvider8 : H264StreamProvider2
{
	private RtspSessionBase6 rtspSession;

	public RtspStreamProvider8(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool OpenStream(CancellationToken b)
	{
		base.OpenStream(b);
		try
		{
			if (conParams.IsSoundOn)
			{
				rtspSession = new RtspVideoAndAudioClient(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
			}
			else
			{
				rtspSession = new RtspVideoAndAudioClient(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, conParams.IsIpv6Enabled);
			}
			return rtspSession.StartSession();
		}
		catch (Exception ex)
		{
			// Any failure while building or starting the session is logged and reported as false
			// instead of thrown.
			Logger.Log($"Неудачное установление соединения с камерой.\n{ex.ToString()}");
			return false;
		}
	}

	protected override void ClearSources()
	{
		try
		{
			if (rtspSession != null)
			{
				rtspSession.StopSession();
				rtspSession = null;
			}
		}
		catch (Exception)
		{
			throw;
		}
	}

	private void OnVideoPacket(byte[] b, bool c)
	{
		if (b != null)
		{
			// A packet may carry several NAL units. Each non-empty unit is parsed on its own, with
			// the packet flag c and the shared startTicks passed by reference.
			System.Collections.Generic.List<byte[]> list = H264FrameAssembler3.SplitNalUnits(b);
			foreach (byte[] item in list)
			{
				if (item != null && item.Length != 0)
				{
					Frames.ParseNalUnit(item, 0, item.Length, c, StreamId, ref startTicks);
				}
			}
		}
	}

	private void OnAudioPacket(byte[] b, bool c)
	{
		if (b != null)
		{
			// AudioConfig starts with a 4-byte length N read with BitConverter, then N bytes of
			// codec name, then the SDP format text. With N = 4, the name is bytes 4 to 7 and the
			// format text starts at byte 8.
			int size = BitConverter.ToInt32(rtspSession.StreamState.AudioConfig, 0);
			string text = System.Text.Encoding.UTF8.GetString(rtspSession.StreamState.AudioConfig, 4, size).Trim();
			RawSoundFrame rawSoundFrame = null;
			if (string.Compare(text, Basic.Deprecated.EncodingFormats.MPEG4GenericAudio.ToString(), ignoreCase: true) == 0)
			{
				string sdpFmtLine = System.Text.Encoding.ASCII.GetString(rtspSession.StreamState.AudioConfig, 4 + size, rtspSession.StreamState.AudioConfig.Length - 4 - size);
				// The config value is parsed as hex. This value and the size and index lengths are
				// parsed with Int32.Parse, which throws on non-numeric text. Bitrate uses
				// TryParse, so it stays 0 when absent or not numeric.
				int aCBufLength = Int32.Parse(ParamParser.GetFieldValue(sdpFmtLine, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
				int aCBitsLength = Int32.Parse(ParamParser.GetFieldValue(sdpFmtLine, "SizeLength", new char[] { '=' }, new char[] { ';' }));
				int aCAuHeadersLength = Int32.Parse(ParamParser.GetFieldValue(sdpFmtLine, "IndexLength", new char[] { '=' }, new char[] { ';' }));
				int aCAuHeaderDeltaLength = Int32.Parse(ParamParser.GetFieldValue(sdpFmtLine, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
				int aCBitRate = 0;
				Int32.TryParse(ParamParser.GetFieldValue(sdpFmtLine, "bitrate", new char[] { '=' }, new char[] { ';' }), out aCBitRate);
				rawSoundFrame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(b), aCBufLength, aCAuHeaderDeltaLength, aCAuHeadersLength, aCBitsLength, aCBitRate);
			}
			else if (string.Compare(text, Basic.Deprecated.EncodingFormats.G711U.ToString(), ignoreCase: true) == 0)
			{
				rawSoundFrame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(b));
			}
			else if (string.Compare(text, Basic.Deprecated.EncodingFormats.G726.ToString(), ignoreCase: true) == 0)
			{
				string sdpFmtLine2 = System.Text.Encoding.ASCII.GetString(rtspSession.StreamState.AudioConfig, 4 + size, rtspSession.StreamState.AudioConfig.Length - 4 - size);
				// For G726 the whole format text is read as an integer and multiplied by 1000, so
				// 32 becomes 32000.
				rawSoundFrame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(b), Int32.Parse(sdpFmtLine2) * 1000, GBitOrder.BigEndian);
			}
			else if (string.Compare(text, Basic.Deprecated.EncodingFormats.GSMAMR.ToString(), ignoreCase: true) == 0)
			{
				rawSoundFrame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(b));
			}
			// Codecs other than the four handled here produce no frame, and the packet is dropped.
			if (rawSoundFrame == null) return;
			FrameProviderBase3.PublishRawFrame(rawSoundFrame);
			PushSoundFrame(rawSoundFrame);
		}
	}

	protected override void PlaybackLoop(CancellationToken b)
	{
		// rtspSession must already have been set by a successful OpenStream.
		rtspSession.StartReceiving(OnVideoPacket, OnAudioPacket, b);
	}
}
