/*
 * Each open resets the frame dispatcher and issues fresh stream and channel identifiers with
 * zeroed counters. MPEG-4 frames the dispatcher assembles go first to raw-frame observers, then to
 * video delivery.
 */
using System;

public abstract class VideoStreamBase : FrameProviderBase2
{
	protected FrameDispatcher2 Dispatcher = new FrameDispatcher2();

	public VideoStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
	{
		Dispatcher.Mpeg4FrameReceived = new FrameDispatcher2.Mpeg4FrameHandler(OnMpeg4Frame);
	}

	protected override bool OpenStream()
	{
		Dispatcher.Reset();
		StreamId = Guid.NewGuid();
		FrameIndex = 0;
		ChannelId = Guid.NewGuid();
		ChannelSequence = 0;
		return true;
	}

	protected void OnMpeg4Frame(Gardalor.Frames.Video.RawMPEG4Frame frame)
	{
		OnVideoFrameRaw(frame);
		base.DeliverVideoFrame(frame);
	}
}
