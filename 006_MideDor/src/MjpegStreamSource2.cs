/*
 * Receives assembled MJPEG frames from an assembler wired up in the constructor, stamps each frame
 * with the current UTC time and pushes it to the base stream. OpenStream does nothing and reports
 * success.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public abstract class MjpegStreamSource2 : CameraStreamBase
{
    protected MjpegFrameAssembler MjpegSource;

    public MjpegStreamSource2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        MjpegSource = new MjpegFrameAssembler(memoryManager);
        MjpegSource.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        return true;
    }

    public static void SetTimeStamp(RawFrame frame)
    {
        frame.TimeStamp = DateTime.UtcNow;
    }

    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        // The stamp records the moment of arrival in this handler.
        SetTimeStamp(frame);
        base.PushFrame(frame);
    }
}
