/*
 * Feeds assembled MJPEG frames to the provider: the constructor wires the assembler's
 * FrameReceived to OnFrameReceived, which stamps each finished frame and pushes it, and OpenStream
 * gives each session new ids and zeroed start and end ticks, always returning true.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;

public abstract class MjpegRtspSourceBase : LegacyFrameProvider
{
    protected MjpegFrameAssembler FrameReceiver;

    public MjpegRtspSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        FrameReceiver = new MjpegFrameAssembler(memoryManager);
        FrameReceiver.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnFrameReceived);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        sessionId = Guid.NewGuid();
        startTicks = 0L;
        streamId = Guid.NewGuid();
        endTicks = 0L;
        return true;
    }

    protected void OnFrameReceived(RawMJPEGFrame frame)
    {
        LegacyFrameProvider.StampFrame(frame);
        base.PushFrame(frame);
    }
}
