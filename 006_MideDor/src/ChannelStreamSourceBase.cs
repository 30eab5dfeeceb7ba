/*
 * Base for channel-bound camera streams: both constructors connect an H.264 frame assembler to
 * OnH264Frame and derive a channel index. OpenStream resets the assembler, and each assembled
 * frame is stamped with the current UTC time before it is pushed to the base stream.
 */
using System;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class ChannelStreamSourceBase : CameraStreamBase
{
	protected int channelIndex;
	protected H264FrameAssembler3 frameDispatcher = new H264FrameAssembler3();

	public ChannelStreamSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		frameDispatcher.FrameReceived = new H264FrameAssembler3.FrameReceivedHandler(OnH264Frame);

		channelIndex = conParams.ChannelNum;
		// On a multi-channel server ChannelNum is shifted down by one and clamped at 0, so 3
		// becomes 2 while 1 and 0 both become 0.
		if (conParams.IsMultiChannelServer)
		{
			channelIndex--;
			if (channelIndex < 0)
			{
				channelIndex = 0;
			}
		}
	}

	public ChannelStreamSourceBase(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
		: base(conParams, subParams)
	{
		frameDispatcher.FrameReceived = new H264FrameAssembler3.FrameReceivedHandler(OnH264Frame);

		channelIndex = conParams.ChannelNum;
		if (conParams.IsMultiChannelServer)
		{
			channelIndex--;
			if (channelIndex < 0)
			{
				channelIndex = 0;
			}
		}
	}

	protected override bool OpenStream(CancellationToken token)
	{
		frameDispatcher.Reset();
		return true;
	}

	public static void SetTimeStampUtc(Gardalor.Frames.RawFrame frame)
	{
		frame.TimeStamp = DateTime.UtcNow;
	}

	protected virtual void OnH264Frame(RawH264Frame frame)
	{
		SetTimeStampUtc(frame);
		PushFrame(frame);
	}
}
