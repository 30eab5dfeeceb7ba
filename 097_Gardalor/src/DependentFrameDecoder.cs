/*
 * Base for decoders that buffer incoming frames in a DependentFrameQueue instead of decoding them
 * on arrival. The queue's capacity comes from maxRawFramesInQueue and it is exposed to derived
 * classes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Gardalor;
using Gardalor.Common;
using Gardalor.Concurrent;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Gardalor.Util.Logging;
using Gardalor.Util.Progs;

public abstract class DependentFrameDecoder :
	FrameDecodingBase
{
	protected readonly DependentFrameQueue dependentFrames;

	protected DependentFrameDecoder(IDecoderFactory decodersFactory,
		IChannelsConfigReader channelsConfigReader, ChannelStreamTypes streamType, int maxRawFramesInQueue)
		: base(streamType, decodersFactory, channelsConfigReader)
	{
		dependentFrames = new DependentFrameQueue(maxRawFramesInQueue, 5000, false);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override void EnqueueFrame(FrameRef frame)
	{
		// Frames with an empty SeqId are refused with an exception and never reach the queue.
		if (frame.FrameWrapper.Id.SeqId == Guid.Empty)
		{
			throw new ArgumentOutOfRangeException("frame.Frame.Id.SeqId == Guid.Empty");
		}

		dependentFrames.Enqueue(frame);
	}
}
