/*
 * Wraps a frame provider around an H.264 assembler. Frames the assembler completes are published
 * and then pushed. Each stream open resets the assembler and starts new stream and metadata
 * identifiers with zero timestamps.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using Gardalor.Frames.Video;
using Gardalor.Config;

public abstract class H264FrameProviderBase2 : FrameProviderBase3 {
    protected H264FrameAssembler frameAssembler = new H264FrameAssembler();

    public H264FrameProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { 
        // The handler is subscribed once, at construction, so every later OpenStream reuses the
        // same assembler and subscription.
        frameAssembler.FrameReceived += OnH264FrameReceived;
    }

    protected void OnH264FrameReceived(RawH264Frame frame) {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushFrame(frame);
    }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken) {
        frameAssembler.Reset();        
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true; 
    }    
}
