/*
 * Public frame channel: enqueue frames, give consumers frame sources and writers, report queue
 * length.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public interface IFrameChannel
{
    void Dispose();

    void EnqueueFrame(FrameRef frame);

    AsyncFrameDistributor GetFrameSource(ConsumerRequest request);

    DecodingSubscriberHandle GetFrameWriter(ConsumerRequest request);

    int GetQueueLength();
}
