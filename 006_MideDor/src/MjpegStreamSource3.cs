/*
 * Base for MJPEG sources: an assembler built on the inherited memoryManager passes each finished
 * JPEG frame to HandleMjpegFrame, which stamps it and then pushes it, while OpenStream only issues
 * new session and stream ids and zeroes both tick counters.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;

public abstract class MjpegStreamSource3 : LegacyFrameProvider
{
    protected MjpegFrameAssembler jpegFrameWriter;

    public MjpegStreamSource3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        jpegFrameWriter = new MjpegFrameAssembler(memoryManager);
        jpegFrameWriter.FrameReceived = HandleMjpegFrame;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        sessionId = Guid.NewGuid();
        startTicks = 0; streamId = Guid.NewGuid();
        endTicks = 0;
        return true;
    }

    protected void HandleMjpegFrame(RawMJPEGFrame mJPegFrame)
    {
        LegacyFrameProvider.StampFrame(mJPegFrame);
        base.PushFrame(mJPegFrame);
    }
}
