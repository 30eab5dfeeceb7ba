/*
 * Provides MJPEG frames from an assembler that uses the base's memoryManager. OpenStream opens
 * nothing itself: it only starts new session and stream ids with zero tick counters and reports
 * success. Each assembled frame is stamped by the base and then pushed.
 */
using Gardalor.Frames.Video;
using System;
using System.Threading;

public abstract class MjpegStreamProvider8 : LegacyFrameProvider {
    protected MjpegFrameAssembler mjpegAssembler;
    public MjpegStreamProvider8(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
        mjpegAssembler = new MjpegFrameAssembler(memoryManager);
        mjpegAssembler.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrameReceived);
    }
    protected override bool OpenStream(CancellationToken token) {
        sessionId = Guid.NewGuid();
        startTicks = 0L;
        streamId = Guid.NewGuid();
        endTicks = 0L;
        return true;
    }
    protected void OnMjpegFrameReceived(RawMJPEGFrame frame) {
        LegacyFrameProvider.StampFrame(frame);
        base.PushFrame(frame);
    }
}
