/*
 * Public decoding surface: frames are enqueued, the queue size is read, and subscribers are
 * attached, each getting a distributor and statistics.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public interface IFrameDecodingService
{
	void Dispose();

	void EnqueueFrame(FrameRef frame);

	int GetQueueSize();

	DecodedAsyncDistributor Subscribe(IFrameSubscriber subscriber);

	FrameDecoder GetStatistics(IFrameSubscriber subscriber);
}
