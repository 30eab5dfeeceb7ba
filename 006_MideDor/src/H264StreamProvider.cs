/*
 * Turns assembled H.264 frames into provider output. The constructor wires the assembler's
 * callback, and InitializeSession resets the assembler and starts fresh stream and metadata ids
 * with zero timestamps. Each completed frame is published and then pushed as video.
 */
using Gardalor.Frames.Video;
using System;
using System.Threading;

public abstract class H264StreamProvider : FrameProviderBase3 {
    protected H264FrameAssembler6 frameAssembler = new H264FrameAssembler6();
    public H264StreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
        frameAssembler.FrameReceived = new H264FrameAssembler6.RawFrameCallback(OnH264FrameReceived);
    }
    protected override bool InitializeSession(CancellationToken token) {
        frameAssembler.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;
        return true;
    }
    protected void OnH264FrameReceived(RawH264Frame frame) {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushVideoFrame(frame);
    }
}
