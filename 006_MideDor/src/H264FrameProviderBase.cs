/*
 * Turns assembled H264 frames into provider output. FrameSink raises FrameReady, and OnH264Frame
 * publishes each frame and then pushes it to the base. OpenStream resets the assembler and starts
 * a new stream id with zeroed timestamps.
 */
using System;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class H264FrameProviderBase : FrameProviderBase3 {
	
	protected H264FrameAssembler10 FrameSink = new H264FrameAssembler10();

	public H264FrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
		this.FrameSink.FrameReady += this.OnH264Frame;
	}
	
	protected void OnH264Frame(RawH264Frame b) {
		FrameProviderBase3.PublishRawFrame(b);
		base.PushFrame(b);
	}
	
	protected override bool OpenStream(CancellationToken b) {
		this.FrameSink.Reset();
		this.StreamId = Guid.NewGuid();
		this.FrameTimestamp = 0;
		this.MetadataStreamId = Guid.NewGuid();
		this.MetadataTimestamp = 0;
		return true;
	}
}
