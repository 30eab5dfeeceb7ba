/*
 * Public queue contract: frames go in through EnqueueFrame, queue length can be queried, and
 * per-subscriber reader and writer objects are handed out.
 */
using Gardalor.IpDevices;using Gardalor.DecodingSystem;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

public interface IDecodingQueue
{
    void Dispose();
    void EnqueueFrame(FrameRef frame);
    int GetQueueLength();
    FrameReader GetFrameReader(ChannelSubscriber subscriber);
    FrameWriter GetFrameWriter(ChannelSubscriber subscriber);
}
