/*
 * Runs one camera stream over an EpnStreamSession. OpenStream builds and initializes the session,
 * PlaybackLoop feeds its video and audio payloads into decoders whose frames are pushed onward,
 * and ClearSources disconnects it. Subclasses set ipAddress, port and streamId before calling this
 * OpenStream, and PlaybackLoop needs the session that OpenStream created.
 */
using System;
using Gardalor.Frames.Video;
using System.Collections.Concurrent;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using ImaAdpcmCodec = ImaAdpcmFormat;

public abstract class CgiStreamBase : CameraStreamBase
{
    protected VideoStreamDecoder VideoSink;
    private AudioFrameDispatcher _audioExtractor;
    protected EpnStreamSession session;
    protected int streamId;

    /// <summary>
    /// Protected and not readonly, so a subclass can replace the codec that PlaybackLoop hands over
    /// with every video payload.
    /// </summary>
    protected VideoCodec2 PacketBuffer = new PlainVideoCodec();
    private readonly CodecBase _epnAudioBuffer = new ImaAdpcmCodec(8000, GBitOrder.BigEndian);

    public CgiStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        // Tripled to 45000 when IsNarrow is set; the value goes to the session as its inactivity
        // threshold.
        int inactivityTreshold = 15000;
        if (IsNarrow)
        {
            inactivityTreshold = inactivityTreshold * 3;
        }

        // Sound decides only the session's stream type; every other argument is the same in both
        // branches.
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
            // The session is dropped even when Disconnect throws, so a later call does not
            // disconnect it again, and the exception still reaches the caller.
            session = null;
            throw;
        }
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken b)
    {
        VideoSink = new VideoStreamDecoder(memoryManager);
        VideoSink.FrameReceived += frame => PushFrame(frame);

        _audioExtractor = new AudioFrameDispatcher(memoryManager);
        _audioExtractor.FrameReceived += frame => this.PushSoundFrame(frame);

        session.StartReceiving(
            b1 => VideoSink.Submit(b1, true, PacketBuffer),
            b1 => _audioExtractor.PushPayload(b1, _epnAudioBuffer),
            null, b);
    }
}
