/*
 * Base for MPEG-4 video providers: subclasses feed data into RtspMpeg4Reader, whose FrameReceived
 * callback publishes each frame and pushes it out. OpenStream resets the reader and starts new
 * stream and metadata ids with zero timestamps, and opens no connection itself.
 */
using Gardalor.Frames.Video;
using System;
using System.Threading;

public abstract class Mpeg4StreamProvider : FrameProviderBase3 {
    protected Mpeg4FrameAssembler RtspMpeg4Reader = new Mpeg4FrameAssembler();
    public Mpeg4StreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
        RtspMpeg4Reader.FrameReceived = new Mpeg4FrameAssembler.FrameReceivedHandler(OnMpeg4FrameReceived);
    }
    protected override bool OpenStream(CancellationToken token) {
        RtspMpeg4Reader.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;
        return true;
    }
    protected void OnMpeg4FrameReceived(RawMPEG4Frame frame) {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushFrame(frame);
    }
}
