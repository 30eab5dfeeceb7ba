/*
 * Base class for providers that take an EpnStreamSession from the device and assemble its chunks
 * into video and sound frames. Calls run in this order: PrepareStream creates and starts the
 * session, SubscribeFrameHandlers builds the assemblers and begins streaming, and StopStream ends
 * it. Each video chunk is submitted with a sync point requested and with VideoContext, which
 * derived classes may replace. Audio is handed over as 8000-rate big-endian payload.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video;
using Basic.Data;

public abstract class EpnStreamProviderBase : FrameProviderBase9
{
	protected FrameAssembler3 VideoAssembler;
	private SoundFrameHelper soundHelper;

	protected EpnStreamSession StreamSession;

	/// <summary>
	/// This class reads videoStreamID but never assigns it; SecondaryStreamEpnProvider sets it,
	/// along with Host and Port, before calling PrepareStream.
	/// </summary>
	protected int videoStreamID;

	protected IFrameContext VideoContext = new PlainVideoCodec();

	private readonly IAudioFormat _audioFormat = new BigEndianAudioPayload(/* sampleRate = */ 8000, GBitOrder.Clockwise);

	public EpnStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool PrepareStream()
	{
		int expectedTimeoutMilliseconds = 15 * 1000;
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
			StreamSession = null;
			throw;
		}
	}

	protected override void SubscribeFrameHandlers()
	{
		// Both helpers are built before streaming starts, because the chunk handlers use them from
		// the first chunk on.
		VideoAssembler = new FrameAssembler3(ReferencedBytes);
		VideoAssembler.FrameReceived += new Action<RawVideoFrame>(video_NewFrame);

		soundHelper = new SoundFrameHelper(ReferencedBytes);
		soundHelper.FrameReceived += new Action<RawSoundFrame>(sound_NewFrame);

		StreamSession.StartVideoAndAudioStreaming(new Action<ByteDataChunk>(Streamer_VideoDataReady), new Action<ByteDataChunk>(Streamer_AudioDataReady), null);
	}

	private void Streamer_VideoDataReady(ByteDataChunk dataChunk)
	{
		VideoAssembler.Submit(dataChunk, /*generateSyncPoint*/ true, VideoContext);
	}

	private void Streamer_AudioDataReady(ByteDataChunk dataChunk)
	{
		soundHelper.PushPayload(dataChunk, _audioFormat);
	}
}
