/*
 * Holds the H.264 depacketizer for derived providers, whose FrameReady callback stamps each
 * finished frame and pushes it to the base. OpenStream resets that depacketizer and gives the
 * stream new ids and zeroed ticks.
 */
using System;

using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class VideoStreamProviderBase2 : FrameProviderBase2 {
    protected H264Depacketizer h264Depacketizer = new H264Depacketizer();

    public VideoStreamProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
        h264Depacketizer.FrameReady = new H264Depacketizer.FrameReceivedHandler(OnH264FrameReceived);
    }

    protected void OnH264FrameReceived(RawH264Frame frame) {
        FrameProviderBase2.StampFrame(frame);
        base.PushFrame(frame);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token) {
        // The reset drops partial data from an earlier stream, so a reopened stream does not
        // continue an old frame.
        h264Depacketizer.Reset();
        StreamId = Guid.NewGuid();
        startTicks = 0L;
        streamId = Guid.NewGuid();
        endTicks = 0L;
        return true;
    }
}
