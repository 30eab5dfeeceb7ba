using System;

using Gardalor;
using CommonTools.DataQueue;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Accepts raw frames for decoding and hands decoded frames to subscribers.
/// </summary>
internal interface IFrameDecodingSystem : IQueueWriter<FrameRef>, IDisposable
{
	void EnqueueFrame(FrameRef frame);

	DecodedAsyncDistributor Subscribe(IFrameSubscriber subscriber);

	FrameDecoder GetStatistics(IFrameSubscriber subscriber);

	int GetQueueSize();

	/// <summary>
	/// Id under which the raw frames provider holds this system's frame queue.
	/// </summary>
	Guid FrameQueueId { get; }

	/// <summary>
	/// Raised when a subscriber leaves, with its stream type and id.
	/// </summary>
	event StreamTypeChangedHandler SubscriberUnsubscribed;
}
