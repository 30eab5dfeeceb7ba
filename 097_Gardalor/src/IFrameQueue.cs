/*
 * Internal frame queue that is also a disposable FrameRef queue writer, with the same members as
 * IFrameChannel.
 */
#region

using System;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

#endregion

internal interface IFrameQueue : IQueueWriter<FrameRef>, IDisposable
{
    void EnqueueFrame(FrameRef frame);

    AsyncFrameDistributor GetFrameSource(ConsumerRequest request);

    DecodingSubscriberHandle GetFrameWriter(ConsumerRequest request);

    int GetQueueLength();
}
