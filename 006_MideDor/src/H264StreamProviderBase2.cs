/*
 * Base for H.264 providers: the shared assembler calls OnH264Frame for each completed frame, which
 * stamps it and pushes it to the base provider. OpenStream resets the assembler, assigns new Guid
 * stream ids and zeroes both tick counters, then returns true.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public abstract class H264StreamProviderBase2
    : FrameProviderBase2
{
    protected H264FrameAssembler13 dispatcher = new H264FrameAssembler13();

    public H264StreamProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        dispatcher.FrameReady = new H264FrameAssembler13.FrameReadyHandler(OnH264Frame);
    }

    protected void OnH264Frame(RawH264Frame frame)
    {
        FrameProviderBase2.StampFrame(frame);
        base.PushFrame(frame);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        dispatcher.Reset();

        StreamId = Guid.NewGuid(); startTicks = 0;
        streamId = Guid.NewGuid(); endTicks = 0;

        return true;
    }
}
