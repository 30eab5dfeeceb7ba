using System;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;

/// <summary>
/// MJPEG frames delivered by videoBuffer are registered and then raised as raw frame events.
/// </summary>
public abstract class RtpVideoStreamBase : FrameProviderBase2
{
	protected ConnectionEventKind videoBuffer;
	public RtpVideoStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		videoBuffer = new ConnectionEventKind(m_RtpReceiver);
		videoBuffer.FrameReceived = new ConnectionEventKind.FrameHandler(OnMjpegFrameReceived);
	}
	protected override bool Connect()
	{
		// Each connect starts a new stream and channel id with index and sequence back at zero.
		StreamId = Guid.NewGuid();
		FrameIndex = 0;
		ChannelId = Guid.NewGuid();
		ChannelSequence = 0;
		return true;
	}
	protected void OnMjpegFrameReceived(RawMJPEGFrame rf)
	{
		FrameProviderBase2.RegisterFrame(rf);
		base.CreateNewRawFrameEvent(rf);
	}
}
