/*
 * Assembles MJPEG video frames through one frameDispatcher and starts each connection with fresh
 * stream and channel identifiers. Subclasses push raw bytes into frameDispatcher and receive
 * finished frames in OnMjpegFrame.
 */
using System;
using Gardalor.Frames.Video;

public abstract class FrameProviderBase3 : FrameProviderBase2
{
    protected ConnectionEventKind frameDispatcher;

    public FrameProviderBase3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.frameDispatcher = new ConnectionEventKind(this.ReferencedBytes);
        // Finished frames go first to the static NotifyFrame, then to OnVideoFrame.
        this.frameDispatcher.FrameReady = new ConnectionEventKind.FrameHandler(this.OnMjpegFrame);
    }

    protected override bool Connect()
    {
        this.StreamId = Guid.NewGuid();
        this.FrameIndex = 0L;
        this.ChannelId = Guid.NewGuid();
        this.ChannelSequence = 0L;

        return true;
    }

    protected void OnMjpegFrame(Gardalor.Frames.Video.RawMJPEGFrame b)
    {
        FrameProviderBase2.NotifyFrame(b);
        base.OnVideoFrame(b);
    }
}
