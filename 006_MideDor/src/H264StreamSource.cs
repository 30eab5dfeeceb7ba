/*
 * Base for H.264 sources: the constructor routes every frame the assembler completes to
 * HandleH264Frame, which publishes the raw frame and then pushes it downstream, while OpenStream
 * resets the assembler and starts new stream and metadata ids with zeroed timestamps.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;

public abstract class H264StreamSource : FrameProviderBase3
{
    protected H264FrameAssembler9 frameWriter = new H264FrameAssembler9();
    public H264StreamSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        frameWriter.FrameReady = HandleH264Frame;
    }
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        frameWriter.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0; MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    protected void HandleH264Frame(RawH264Frame h264Frame)
    {
        FrameProviderBase3.PublishRawFrame(h264Frame);
        PushFrame(h264Frame);
    }
}
