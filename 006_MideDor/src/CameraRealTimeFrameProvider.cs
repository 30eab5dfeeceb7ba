/*
 * Turns a camera's MJPEG byte stream into frames for the base provider. A frame assembler built
 * over the shared memory manager calls OnMjpegFrame for each frame, which stamps it and pushes it
 * on, while OpenStream resets identifiers and tick counters.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

public abstract class CameraRealTimeFrameProvider : FrameProviderBase2
{
    protected MjpegFrameAssembler frameDispatcher;

    public CameraRealTimeFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        frameDispatcher = new MjpegFrameAssembler(memoryManager);
        frameDispatcher.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // Never fails; each open simply starts with fresh values.
        StreamId = Guid.NewGuid();
        startTicks = 0L;
        streamId = Guid.NewGuid();
        endTicks = 0L;
        return true;
    }

    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        FrameProviderBase2.StampFrame(frame);
        base.PushFrame(frame);
    }
}
