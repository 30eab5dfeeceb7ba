/*
 * The constructor routes FrameDispatcher output to OnH264Frame, which prepares each frame and
 * raises it as a video frame.
 */
using System;

public abstract class DispatchingStreamBase : FrameProviderBase2
{
    protected FrameDispatcher Dispatcher = new FrameDispatcher();

    public DispatchingStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) 
    {
        Dispatcher.H264FrameReceived = new FrameDispatcher.H264FrameHandler(this.OnH264Frame);
    }

    protected override bool Connect()
    {
        // Opens nothing and always returns true: it clears the dispatcher and starts a new session
        // with fresh ids and zeroed counters.
        Dispatcher.Reset();
        this.StreamId = Guid.NewGuid();
        FrameIndex = 0L;
        this.ChannelId = Guid.NewGuid();
        this.ChannelSequence = 0L;
        return true;
    }

    protected void OnH264Frame(Gardalor.Frames.Video.RawH264Frame frame)
    {
        FrameProviderBase2.PrepareFrame(frame);
        base.RaiseVideoFrame(frame);
    }
}
