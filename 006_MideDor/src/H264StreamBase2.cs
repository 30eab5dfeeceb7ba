/*
 * Feeds the assembler's completed H.264 frames to the provider: the constructor hooks
 * FrameReceived to OnH264Frame, which publishes each frame and then pushes it.
 */
using System;
using System.Threading;
using Gardalor.Frames.Video;

public abstract class H264StreamBase2: FrameProviderBase3
{
    protected H264FrameAssembler5 Depacketizer = new H264FrameAssembler5();

    public H264StreamBase2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Depacketizer.FrameReceived = new H264FrameAssembler5.FrameHandler(OnH264Frame);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Each open clears leftover assembler state and starts fresh stream ids with zero
        // timestamps.
        Depacketizer.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;
        return true;
    }

    protected void OnH264Frame(RawH264Frame frame)
    {
        PublishRawFrame(frame);
        PushFrame(frame);
    }
}
