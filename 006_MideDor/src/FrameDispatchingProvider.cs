/*
 * Base provider that assembles H.264 video through a FrameDispatcher7 and feeds each finished
 * frame to AcceptGlobalFrame and then the base video handler. Every connection attempt clears the
 * dispatcher, creates new stream and channel identifiers, and zeroes their counters.
 */
using System;
using Gardalor.Config;
using Gardalor.KnownEntityTypes;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Basic.Deprecated;
using Gardalor.Frames.Video;
using Basic;

public abstract class FrameDispatchingProvider : FrameProviderBase2
{
    protected FrameDispatcher7 FrameDispatcherField = new FrameDispatcher7();

    public FrameDispatchingProvider(ConnectionParameters conParams, SubStreamParameters subParams) : 
        base(conParams, subParams)
    {
        // Wired once in the constructor, so every frame the dispatcher completes reaches
        // OnVideoFrame.
        FrameDispatcherField.OnNewmotionVideoFrame = OnVideoFrame;
    }

    protected override bool _CreateBaseRTPConnection()
    {
        FrameDispatcherField.ClearData();
        StreamId = Guid.NewGuid();
        FrameIndex = 0;

        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;
        // Always succeeds; derived providers call this first and then open their own session.
        return true;
    }

    protected void OnVideoFrame(RawH264Frame vFrame)
    {
        FrameProviderBase2.AcceptGlobalFrame(vFrame);
        base.OnVideoFrameFromSource(vFrame);
    }

}
