/*
 * Base for MJPEG sources whose Assembler, built on the inherited memoryManager, reports each
 * finished frame to OnMjpegFrame, which stamps and pushes it.
 */
using Gardalor.Config;
using Gardalor.Frames.Video;
using Basic.Device.CameraService;
using Basic.Frames;
using Basic.Utils.Network;
using System;
using System.Net.Sockets;
using System.Threading;

public abstract class MjpegParserStreamBase : LegacyFrameProvider
{
    protected MjpegFrameAssembler Assembler;

    public MjpegParserStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Assembler = new MjpegFrameAssembler(memoryManager);
        Assembler.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Each open gets new session and stream ids and zeroed tick counts, and returns true
        // without any I/O.
        sessionId = Guid.NewGuid();
        startTicks = 0L;
        streamId = Guid.NewGuid();
        endTicks = 0L;

        return true;
    }

    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        StampFrame(frame);
        this.PushFrame(frame);
    }
}
