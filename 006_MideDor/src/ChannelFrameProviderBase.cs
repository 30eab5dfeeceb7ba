/*
 * Turns assembled H.264 frames into timestamped frames for the base provider, and fixes which
 * channel the provider reads. Both constructors connect FrameChain's output to OnH264Frame and
 * derive ChannelIndex. OpenStream resets FrameChain, so each opened stream starts frame assembly
 * from an empty state.
 */
using System;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;

public abstract class ChannelFrameProviderBase : FrameProviderBase9
{
    protected int ChannelIndex; //< Канал, с которого идет прием у видекодера.

    protected H264FrameAssembler FrameChain = new H264FrameAssembler();

    public ChannelFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameChain.FrameReceived = OnH264Frame;
        ChannelIndex = conParams.ChannelNum;
        // For a multi-channel server, the one-based ChannelNum becomes zero-based and is clamped
        // at zero: ChannelNum 3 gives 2, and ChannelNum 0 gives 0. Otherwise ChannelNum is kept as
        // given.
        if (conParams.IsMultiChannelServer)
        {
            ChannelIndex -= 1;
            if (ChannelIndex < 0)
                ChannelIndex = 0;
        }
    }

    public ChannelFrameProviderBase(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameChain.FrameReceived = OnH264Frame;
        ChannelIndex = conParams.ChannelNum;
        if (conParams.IsMultiChannelServer)
        {
            ChannelIndex -= 1;
            if (ChannelIndex < 0)
                ChannelIndex = 0;
        }
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        FrameChain.Reset();
        return true;
    }

    public static void StampCurrentTime(RawFrame b)
    {
        b.TimeStamp = DateTime.UtcNow;
    }

    protected virtual void OnH264Frame(RawH264Frame b)
    {
        StampCurrentTime(b);
        // base. calls the FrameProviderBase9 implementation directly, bypassing any override of
        // PushFrame.
        base.PushFrame(b);
    }
}
