/*
 * Abstract decoder base that buffers incoming frames in a DependentFrameQueue, bounded by
 * maxRawFramesInQueue, instead of decoding them on arrival.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.Util;

public abstract class QueuedFrameDecoderBase : FrameDecoderBase4
{
    protected readonly DependentFrameQueue frameQueue;

    protected QueuedFrameDecoderBase(DecodersFactory decodersFactory,
        IChannelsConfigReader channelsConfigReader, ChannelStreamTypes streamType, int maxRawFramesInQueue)
        : base(streamType, decodersFactory, channelsConfigReader)
    {
        frameQueue = new DependentFrameQueue(maxRawFramesInQueue, 5000, false);
    }

    public override void EnqueueFrame(Gardalor.RealTimeFrameProviding.FrameRef frame)
    {
        // A frame whose SeqId equals Guid.Empty is rejected with an exception and never enters the
        // queue.
        if (frame.FrameWrapper.Id.SeqId == Guid.Empty)
            throw new ArgumentOutOfRangeException("frame.Frame.Id.SeqId == Guid.Empty");

        frameQueue.Enqueue(frame);
    }
}
