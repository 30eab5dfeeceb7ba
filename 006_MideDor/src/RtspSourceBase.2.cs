/*
 * Base for RTSP sources. Frames finished by Assembler are prepared and raised as video, and
 * TryConnect resets the assembler, issues new stream and channel IDs and zeroes their counters.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;


public abstract class RtspSourceBase : FrameProviderBase2
{
    protected FrameAssembler2 Assembler = new FrameAssembler2();


    public RtspSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Assembler.FrameReady = new FrameAssembler2.FrameCallback(this.OnH264Frame);
    }

    protected void OnH264Frame(RawH264Frame b)
    {
        FrameProviderBase2.PrepareFrame(b);

        base.RaiseVideoFrame(b);
    }

    protected override bool TryConnect()
    {
        Assembler.Reset();

        StreamId = Guid.NewGuid();
        FrameIndex = 0;

        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;
        return true;
    }

}
