/*
 * Base for the RTP camera sources: it owns the H.264 frame assembler and passes each frame the
 * assembler completes through PrepareFrame to the provider's video output.
 */
using System;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Huviron.Basic.RTP.Core;

public abstract class RtpCameraSourceBase : FrameProviderBase2
{
    protected FrameAssembler4 Assembler = new FrameAssembler4();

    public RtpCameraSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Assembler.FrameAssembled = new FrameAssembler4.FrameAssembledHandler(HandleH264Frame);
    }

    /// <summary>
    /// Derived Connect calls this before creating a client, so each connection starts with an empty
    /// assembler, fresh stream and channel ids, and counters at zero.
    /// </summary>
    protected override bool Connect()
    {
        Assembler.Reset();

        StreamId = Guid.NewGuid();
        FrameIndex = 0;

        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;
        return true;
    }

    protected void HandleH264Frame(RawH264Frame f)
    {
        FrameProviderBase2.PrepareFrame(f);
        base.OnVideoFrame(f);
    }
}
