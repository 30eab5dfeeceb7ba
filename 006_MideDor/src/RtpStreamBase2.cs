/*
 * Base for H.264 streams. One depacketizer assembles NAL units into frames, and its callback
 * publishes each finished frame and pushes it to the provider. Opening a stream resets that
 * depacketizer and starts new stream identities.
 */
using System;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;

using Gardalor.Frames.Video;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using Basic;
using Basic.Utils.Network;

public abstract class RtpStreamBase2 : FrameProviderBase3
{
    protected H264Depacketizer4 frameAssembler = new H264Depacketizer4();

    public RtpStreamBase2(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        frameAssembler.FrameReceived = new H264Depacketizer4.FrameCallback(OnH264Frame);
    }

    protected void OnH264Frame(RawH264Frame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushFrame(frame);
    }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        // The depacketizer is reset before new IDs and zero timestamps are set, so each open
        // starts it from its initial state.
        frameAssembler.Reset();
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }
}
