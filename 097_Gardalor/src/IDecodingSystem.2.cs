/*
 * Internal counterpart of IDecodingQueue that also implements IQueueWriter of FrameRef and
 * IDisposable, with the same enqueue, length, reader and writer members.
 */
using System;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal interface IDecodingSystem : IQueueWriter<FrameRef>, IDisposable
{
    void EnqueueFrame(FrameRef frame);
    FrameReader GetFrameReader(ChannelSubscriber subscriber);
    FrameWriter GetFrameWriter(ChannelSubscriber subscriber);
    int GetQueueLength();
}
