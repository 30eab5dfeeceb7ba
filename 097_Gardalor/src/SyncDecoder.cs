/*
 * Decodes and distributes each frame at once on the caller's thread, with no queue. Dispose runs
 * base disposal before ResetDecoding.
 */
using Gardalor.Concurrent;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

public class SyncDecoder : FrameDecodingBase
{
	public SyncDecoder(IDecoderFactory decodersFactory,
		Gardalor.Config.IChannelsConfigReader channelsConfigReader, ChannelStreamTypes streamType)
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
		ResetDecoding();
	}
}
