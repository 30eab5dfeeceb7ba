/*
 * Base for RTP video sources: owns an MJPEG assembler whose finished frames are stamped and pushed
 * into the frame-provider pipeline.
 */
using System;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public abstract class RtpVideoStreamBase : FrameProviderBase2
{
	protected MjpegFrameAssembler videoBuffer;
	public RtpVideoStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		videoBuffer = new MjpegFrameAssembler(memoryManager);
		// Wiring the handler here routes every frame the assembler completes through
		// OnMjpegFrameReceived.
		videoBuffer.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrameReceived);
	}
	protected override bool OpenStream(System.Threading.CancellationToken token)
	{
		// Each open gets fresh stream ids and zeroed tick bounds, and always reports success.
		StreamId = Guid.NewGuid();
		startTicks = 0;
		streamId = Guid.NewGuid();
		endTicks = 0;
		return true;
	}
	protected void OnMjpegFrameReceived(RawMJPEGFrame rf)
	{
		// Stamping comes first, so the pushed frame already carries its stamp.
		FrameProviderBase2.StampFrame(rf);
		base.PushFrame(rf);
	}
}
