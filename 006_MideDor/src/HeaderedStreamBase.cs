/*
 * Runs one camera stream over an EpnStreamSession like CgiStreamBase, but video payloads go
 * through a fixed raw video codec and each session's video starts with a fixed byte block.
 * OpenStream resets the first-frame flag and builds the session, PlaybackLoop wires decoders to
 * the session's callbacks, and ClearSources disconnects it. Subclasses set ipAddress, port and
 * streamId before OpenStream.
 */
using System;
using Gardalor.Frames.Video;
using System.Collections.Concurrent;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using ImaAdpcmCodec = ImaAdpcmFormat;

public abstract class HeaderedStreamBase : CameraStreamBase
{
    private VideoStreamDecoder _videoExtractor;
    private AudioFrameDispatcher _audioExtractor;
    protected EpnStreamSession session;
    protected int streamId;

    private readonly VideoCodec2 _sourceRawVideoFrames = new RawVideoCodec();
    private readonly CodecBase _epnAudioBuffer = new ImaAdpcmCodec(8000, GBitOrder.BigEndian);

    #region SUB-STREAM_VIDEO_CHANNEL_FIRST-FRAME_FIX

    /// <summary>
    /// Reset in OpenStream, so each new session sends the block again.
    /// </summary>
    private bool isFirstFrameSent = false;
    /// <summary>
    /// Submitted once per session ahead of the first video payload; its contents are passed on as
    /// they stand.
    /// </summary>
    byte[] h264_keyFrame = new byte[]{ 0x00, 0x00, 0x01, 0xb0, 0x01, 0x00, 0x00, 0x01,
                                        0xb5, 0x89, 0x13, 0x00, 0x00, 0x01, 0x00, 0x00,
                                        0x00, 0x01, 0x20, 0x00, 0xc4, 0x8d, 0x88, 0x00,
                                        0x7d, 0x28, 0x04, 0x80, 0x14, 0x63 };

    #endregion SUB-STREAM_VIDEO_CHANNEL_FIRST-FRAME_FIX

    public HeaderedStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        isFirstFrameSent = false;
        int inactivityTreshold = 15000;
        if (IsNarrow)
        {
            // 15000 becomes 45000 for a narrow connection.
            inactivityTreshold = inactivityTreshold * 3;
        }

        if (conParams.IsSoundOn)
        {
            session = new EpnStreamSession(
                credentials, ipAddress, port, streamId, conParams.IsNarrow, inactivityTreshold,
                MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video.EpnStreamType.VideoAndAudio,
                224, 0);
        }
        else
        {
            session = new EpnStreamSession(
                credentials, ipAddress, port, streamId, conParams.IsNarrow, inactivityTreshold,
                MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video.EpnStreamType.VideoOnly,
                224, 0);
        }

        return session.Initialize();
    }

    protected override void ClearSources()
    {
        try
        {
            if (session != null)
            {
                session.Disconnect();
                session = null;
            }
        }
        catch (Exception)
        {
            // Cleared even when Disconnect throws, so a failed disconnect is not retried on the
            // same session; the exception is rethrown.
            session = null;
            throw;
        }
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken b)
    {
        _videoExtractor = new VideoStreamDecoder(memoryManager);
        _videoExtractor.FrameReceived += frame => PushFrame(frame);

        _audioExtractor = new AudioFrameDispatcher(memoryManager);
        _audioExtractor.FrameReceived += frame => this.PushSoundFrame(frame);

        session.StartReceiving(
            b1 =>
            {
                #region SUB-STREAM_VIDEO_CHANNEL_FIRST-FRAME_FIX

                // The block is submitted with false as the second argument, unlike real payloads.
                // The flag is set only after that Submit returns, so an exception there leaves the
                // block to be sent again with the next payload.
                if (isFirstFrameSent == false)
                {
                    _videoExtractor.Submit(h264_keyFrame, false, _sourceRawVideoFrames);
                    isFirstFrameSent = true;
                }

                #endregion SUB-STREAM_VIDEO_CHANNEL_FIRST-FRAME_FIX

                _videoExtractor.Submit(b1, true, _sourceRawVideoFrames);
            },
            b1 =>
            {
                // Audio payloads go to the dispatcher with the shared codec field; decoded frames
                // come back through its FrameReceived event.
                _audioExtractor.PushPayload(b1, _epnAudioBuffer);
            },
            null, b);
    }
}
