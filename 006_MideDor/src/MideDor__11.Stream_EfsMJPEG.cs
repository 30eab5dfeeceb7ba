/*
 * Receives video and optional audio from the device over an EpnStreamSession and turns the chunks
 * into frames. PrepareStream creates and starts the session. SubscribeFrameHandlers then builds
 * the frame assembler and the sound helper and starts streaming into them. StopStream stops the
 * session and drops it. Video chunks go to FrameAssembler3 with a RawVideoCodec context, and audio
 * chunks go to SoundFrameHelper as 8000-rate big-endian payload.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using Gardalor;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;
using Basic.Data;

public abstract class MideDor_EfsMJPEG : FrameProviderBase9
{
	private FrameAssembler3 videoHelper;
	private SoundFrameHelper soundHelper;

	protected EpnStreamSession StreamSession;

	protected int videoStreamID;

	private bool _lastPacketWasSound = false;

	private readonly IFrameContext bufferDoubler = new RawVideoCodec();

	private readonly IAudioFormat _bitFlowStreamInfo = new BigEndianAudioPayload(/* sampleRate = */ 8000, GBitOrder.Clockwise);

	private byte[] bigPack = new byte[] { 0x00, 0x00, 0x01, 0xb0, 0x01, 0x00, 0x00, 0x01, 0xb5, 0x89, 0x13, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x20, 0x00, 0xc4, 0x8d, 0x88, 0x00, 0x7d, 0x28, 0x04, 0x80, 0x14, 0x63 };

	public MideDor_EfsMJPEG(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool PrepareStream()
	{
		// Resetting the flag here sends the fixed bigPack block again for each new session, not
		// only the first.
		_lastPacketWasSound = false;

		int expectedTimeoutMilliseconds = 15 * 1000;
		// The timeout is 15 000 ms normally and 45 000 ms when IsSecondReconnectionAttempt is
		// true.
		if (IsSecondReconnectionAttempt())
		{
			expectedTimeoutMilliseconds *= 3;
		}

		if (conParams.IsSoundOn)
		{
			StreamSession = new EpnStreamSession(CameraCredentials, Host, Port, videoStreamID, conParams.IsNarrow, expectedTimeoutMilliseconds, EpnStreamType.VideoAndAudio, 224, 0);
		}
		else
		{
			StreamSession = new EpnStreamSession(CameraCredentials, Host, Port, videoStreamID, conParams.IsNarrow, expectedTimeoutMilliseconds, EpnStreamType.VideoOnly, 224, 0);
		}

		return StreamSession.Start();
	}

	protected override void StopStream()
	{
		try
		{
			if (StreamSession != null)
			{
				StreamSession.Stop();
				StreamSession = null;
			}
		}
		catch (Exception)
		{
			// A failed Stop still clears the session, so a later StopStream does not call Stop on
			// it again; the exception is then rethrown.
			StreamSession = null;
			throw;
		}
	}

	protected override void SubscribeFrameHandlers()
	{
		videoHelper = new FrameAssembler3(ReferencedBytes);
		videoHelper.FrameReceived += new Action<RawVideoFrame>(video_NewFrame);

		soundHelper = new SoundFrameHelper(ReferencedBytes);
		soundHelper.FrameReceived += new Action<RawSoundFrame>(sound_NewFrame);

		StreamSession.StartVideoAndAudioStreaming(new Action<ByteDataChunk>(Streamer_VideoDataReady), new Action<ByteDataChunk>(Streamer_AudioDataReady), null);
	}

	private void Streamer_VideoDataReady(ByteDataChunk dataChunk)
	{
		// This handler sets the flag once bigPack is submitted. So bigPack goes out once per
		// session with the generateSyncPoint flag false, and every real chunk goes out with it
		// true.
		if (!_lastPacketWasSound)
		{
			videoHelper.Submit(bigPack, /*generateSyncPoint*/ false, bufferDoubler);
			_lastPacketWasSound = true;
		}
		videoHelper.Submit(dataChunk, /*generateSyncPoint*/ true, bufferDoubler);
	}

	private void Streamer_AudioDataReady(ByteDataChunk dataChunk)
	{
		soundHelper.PushPayload(dataChunk, _bitFlowStreamInfo);
	}
}
