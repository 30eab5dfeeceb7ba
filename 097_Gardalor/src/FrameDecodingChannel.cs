/*
 * Decoding channel with no queue: each enqueued frame goes straight to DecodeFrameAndDistribute.
 */
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public class FrameDecodingChannel : FrameDecoderBase4
{
	public FrameDecodingChannel(DecodersFactory decodersFactory, IChannelsConfigReader channelsConfigReader,
		ChannelStreamTypes streamType)
		: base(streamType, decodersFactory, channelsConfigReader)
	{
	}

	public override void EnqueueFrame(FrameRef frame)
	{
		DecodeFrameAndDistribute(frame);
	}

	public override void Dispose()
	{
		base.Dispose();
		// Subscribers and buffers are cleared after the base has been disposed.
		ClearSubscribersAndBuffers();
	}
}
