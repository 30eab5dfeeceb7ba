/*
 * Feeds frames from an MJPEG frame assembler into the base provider. The constructor builds the
 * assembler on the inherited memory manager and wires its callback, and each frame it delivers is
 * stamped first and then pushed.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;

public abstract class H264Connection : LegacyFrameProvider {
    #region Fields
    protected MjpegFrameAssembler Dispatcher;
    #endregion


    public H264Connection(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
        Dispatcher = new MjpegFrameAssembler(memoryManager);
        Dispatcher.FrameReceived = MJPEG_FrameGenegated;
    }

    protected override bool OpenStream(CancellationToken token) {
        // Each open starts new session and stream ids and sets both tick counters back to zero.
        sessionId = Guid.NewGuid();
        startTicks = 0;
        streamId = Guid.NewGuid();
        endTicks = 0;

        return true;
    }

    protected void MJPEG_FrameGenegated(RawMJPEGFrame frame) {
        StampFrame(frame);
        PushFrame(frame);
    }
}
