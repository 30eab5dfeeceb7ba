/*
 * Turns assembled MJPEG frames into provider output. The assembler is built from the base's
 * ReferencedBytesFactory, and each FrameReceived frame is published and then pushed. OpenStream
 * issues new stream ids and zeroes the timestamps.
 */
using System;
using System.Threading;
using Basic.Utils.Media;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class MjpegFrameProviderBase : FrameProviderBase3 {
	
	protected MjpegFrameAssembler mjpegFrameSink;
	
	public MjpegFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
		this.mjpegFrameSink = new MjpegFrameAssembler(this.ReferencedBytesFactory);
		this.mjpegFrameSink.FrameReceived += this.OnMjpegFrame;
	}
	
	/// <summary>
	/// Unlike the H264 base, the assembler is not reset here.
	/// </summary>
	protected override bool OpenStream(CancellationToken d) {
		this.StreamId = Guid.NewGuid();
		this.FrameTimestamp = 0;
		this.MetadataStreamId = Guid.NewGuid();
		this.MetadataTimestamp = 0;
		return true;
	}

	protected void OnMjpegFrame(RawMJPEGFrame b) {
		FrameProviderBase3.PublishRawFrame(b);
		base.PushFrame(b);
	}
}
