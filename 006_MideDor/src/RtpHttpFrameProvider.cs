/*
 * Turns a camera's RTSP stream into video and sound frames. Connect derives a stream type from the
 * sound and motion-detection settings, resets the packet assembler and starts a session. If that
 * session fails to start, it builds a second session class. ReceiveFrames then hands the session
 * four callbacks. Video payloads are joined into frames, split at MPEG-4 start codes and fed to
 * the inherited parser. Audio payloads become sound frames of the codec named in the session's
 * audio format info.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;

using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtpHttpFrameProvider : RtpVideoFrameProvider
{
	protected bool UseVideo;
	protected RtspSession rtspSession;

	protected bool UseAudio = true;
	protected bool UseMetadata = true;
	protected bool HasParameterSets = true;
	protected bool UsePacking = true;

	/// <summary>
	/// Holds partial video between callbacks; Connect resets it and OnVideoData fills it.
	/// </summary>
	protected FrameBuffer7 FrameAssembler5 = new FrameBuffer7();
	protected G711Decoder G711Encoder = new G711Decoder(RawG711UFrame.Granularity());

	public RtpHttpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool Connect(CancellationToken token)
	{
		RtspStreamType streamType = RtspStreamType.None;

		// Sound on with motion detection on gives VideoaAndAudioAndMetadata, and sound off with it
		// on gives VideoAndMetadata. With it off, the type stays VideoAndAudio or VideoOnly.
		if (conParams.IsSoundOn)
		{
			streamType = RtspStreamType.VideoAndAudio;
		}
		else
		{
			streamType = RtspStreamType.VideoOnly;
		}

		if (conParams.IsCamMDEnabled)
		{
			if (streamType == RtspStreamType.VideoAndAudio)
			{
				streamType = RtspStreamType.VideoaAndAudioAndMetadata;
			}
			else
			{
				streamType = RtspStreamType.VideoAndMetadata;
			}
		}

		// The base Connect runs first and its return value is not used; the result comes only from
		// the session.
		base.Connect(token);

		// Drops any partial frame left from an earlier connection.
		FrameAssembler5.Reset();

		bool connected = false;
		rtspSession = new RtspMetadataSession(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, UseMetadata, UseVideo, UseAudio, UsePacking, HasParameterSets, conParams.IsIpv6Enabled);
		// StartStream's boolean decides whether the second session class below is tried.
		connected = rtspSession.StartStream();

		if (!connected)
		{
			Logger.Log("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
			rtspSession = new RtspSessionWithMetadata(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, UseMetadata, UseVideo, UseAudio, UsePacking, HasParameterSets, conParams.IsIpv6Enabled);
			connected = rtspSession.StartStream();
		}

		return connected;
	}

	protected override void Disconnect()
	{
		try
		{
			if (rtspSession != null)
			{
				rtspSession.Stop();
				rtspSession = null;
			}
		}
		catch (Exception)
		{
			// The field is cleared even when Stop throws, so a later Disconnect does not stop the
			// same session again; the exception still propagates.
			rtspSession = null;
			throw;
		}
	}

	protected override void ReceiveFrames(CancellationToken token)
	{
		// Needs Connect to have set rtspSession, otherwise this throws NullReferenceException.
		rtspSession.StartReceiving(new Action<byte[], bool>(OnVideoData), new Action<byte[], bool>(OnAudioData), new Action<byte[], bool>(OnMetadata), new Action<byte[]>(OnControlData));
	}

	protected virtual void OnVideoData(byte[] data, bool marker)
	{
		// A null or empty payload discards whatever the assembler has gathered so far.
		if (data == null || data.Length == 0)
		{
			FrameAssembler5.Reset();
			return;
		}

		byte[] frame = FrameAssembler5.AddPacket(data, marker);

		if (frame != null)
		{
			List<byte[]> frames = FrameBuffer7.SplitFrames(frame, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));

			foreach (byte[] part in frames)
			{
				if (part != null && part.Length != 0)
				{
					// FrameTimestamp is passed by reference, so the parser can change it between
					// parts.
					Mpeg4Parser.ProcessData(part, 0, part.Length, StreamId, ref FrameTimestamp);
				}
			}
		}
	}

	protected virtual void OnAudioData(byte[] data, bool marker)
	{
		if (data == null || data.Length == 0)
		{
			return;
		}

		// AudioFormatInfo holds a four-byte length in BitConverter's byte order, then the codec
		// name, then the format parameters. A length of 3 with the name AAC puts the parameters at
		// byte 7.
		int codecNameLength = BitConverter.ToInt32(rtspSession.Session.AudioFormatInfo, 0);

		string codecName = Encoding.UTF8.GetString(rtspSession.Session.AudioFormatInfo, 4, codecNameLength).Trim();

		RawSoundFrame frame = null;

		// Names are compared ignoring case. A codec that matches no branch leaves frame null, and
		// the packet is dropped.
		if (String.Compare(codecName, Basic.Deprecated.EncodingFormats.AAC.ToString(), true) == 0)
		{
			string formatParams = Encoding.ASCII.GetString(rtspSession.Session.AudioFormatInfo, 4 + codecNameLength, rtspSession.Session.AudioFormatInfo.Length - 4 - codecNameLength);

			// config is read as hex, so config=1408 gives 0x1408, which is 5128. Any of these four
			// values that int.Parse cannot read throws out of the handler, while bitrate falls
			// back to 0 through TryParse.
			int config = int.Parse(ParameterParser.GetFieldValue(formatParams, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
			int sizeLength = int.Parse(ParameterParser.GetFieldValue(formatParams, "SizeLength", new char[] { '=' }, new char[] { ';' }));
			int indexLength = int.Parse(ParameterParser.GetFieldValue(formatParams, "IndexLength", new char[] { '=' }, new char[] { ';' }));
			int indexDeltaLength = int.Parse(ParameterParser.GetFieldValue(formatParams, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));

			int bitrate = 0;
			int.TryParse(ParameterParser.GetFieldValue(formatParams, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

			frame = new RawRTPAACFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
		}
		else if (String.Compare(codecName, Basic.Deprecated.EncodingFormats.G711U.ToString(), true) == 0)
		{
			byte[] decoded = G711Encoder.Decode(data);

			if (decoded == null)
			{
				return;
			}

			frame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
		}
		else if (String.Compare(codecName, Basic.Deprecated.EncodingFormats.G711A.ToString(), true) == 0)
		{
			byte[] decoded = G711Encoder.Decode(data);

			if (decoded == null)
			{
				return;
			}

			frame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(decoded));
		}
		else if (String.Compare(codecName, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
		{
			string bitrateText = Encoding.ASCII.GetString(rtspSession.Session.AudioFormatInfo, 4 + codecNameLength, rtspSession.Session.AudioFormatInfo.Length - 4 - codecNameLength);

			// The parameter text is read as kilobits, so 32 becomes 32000.
			frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), int.Parse(bitrateText) * 1000, GBitOrder.FirstInFirstOut);
		}
		else if (String.Compare(codecName, Basic.Deprecated.EncodingFormats.GSMAMR.ToString(), true) == 0)
		{
			frame = new RawGSMAMRFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
		}

		if (frame == null)
			return;

		// The frame is published as raw before it goes to the base PushSoundFrame.
		FrameProviderBase3.PublishRawFrame(frame);
		base.PushSoundFrame(frame);
	}

	protected virtual void OnMetadata(byte[] data, bool marker)
	{
	}

	protected virtual void OnControlData(byte[] data)
	{
	}
}
