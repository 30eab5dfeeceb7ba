/*
 * Disposable queue writer of FrameRef values that also creates a source and a result for each
 * subscriber and reports how many frames are queued.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal interface IDecodingQueueWriter : IQueueWriter<FrameRef>, IDisposable
{
    void EnqueueFrame(FrameRef frame);
    QuabeTec.DecodingServer.IFrameSource CreateSource(ISubscriber subscriber);
    IFrameResult CreateResult(ISubscriber subscriber);
    int GetQueuedFrameCount();
}
