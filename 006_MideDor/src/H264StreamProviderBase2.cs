using System;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Feeds H.264 NAL units to a dispatcher that raises FrameReady with assembled frames.
/// </summary>
public abstract class H264StreamProviderBase2
    : FrameProviderBase2
{
    protected FrameDispatcher5 dispatcher = new FrameDispatcher5();

    public H264StreamProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        dispatcher.FrameReady = new FrameDispatcher5.FrameReadyHandler(OnH264Frame);
    }

    protected void OnH264Frame(RawH264Frame frame)
    {
        FrameProviderBase2.PrepareFrame(frame);
        base.VideoFrameReceived(frame);
    }

    protected override bool Connect()
    {
        // Each connection starts with an empty dispatcher and new ids with zeroed counters, so
        // frames from an earlier session are not numbered into the new one.
        dispatcher.Reset();

        StreamId = Guid.NewGuid(); FrameIndex = 0;
        ChannelId = Guid.NewGuid(); ChannelSequence = 0;

        return true;
    }
}
