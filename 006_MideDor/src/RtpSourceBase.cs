/*
 * Base for the RTP sources: it owns the MJPEG assembler, stamps and pushes the frames it
 * completes, and resets stream identity when a stream opens.
 */
using System;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Ganz.Basic.RTP.Core;

public abstract class RtpSourceBase : FrameProviderBase2
{
    protected MjpegFrameAssembler FrameRelay;

	public RtpSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
    {
        // The assembler shares the provider's memory manager.
        this.FrameRelay = new MjpegFrameAssembler(this.memoryManager);
        this.FrameRelay.FrameReceived = new MjpegFrameAssembler.FrameHandler(this.HandleMjpegFrame);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        this.StreamId = Guid.NewGuid();
        // Opening always succeeds; it only issues new ids and zeroes the tick range.
        this.startTicks = 0;
        this.streamId = Guid.NewGuid();
        this.endTicks = 0;

        return true;
    }

    protected void HandleMjpegFrame(RawMJPEGFrame rawFrame)
    {
        // Stamping comes first so the pushed frame carries its timestamp.
        StampFrame(rawFrame);
        base.PushFrame(rawFrame);
    }
}
