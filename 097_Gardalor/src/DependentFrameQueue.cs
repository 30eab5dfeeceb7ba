using CommonTools.DataQueue;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The queue of frames waiting for a decoding system, each frame with the frames it depends on (FrameRef): past
/// maxItemsSize the oldest are dropped (their references released); CanEnqueue turns false once denyToEnqueueSize are
/// waiting. A dependent frame whose predecessor was dropped is refused by the decoding system itself.
/// </summary>
public class DependentFrameQueue : DataQueue<FrameRef>
{
	public DependentFrameQueue(int maxItemsSize, int denyToEnqueueSize, bool needFullDecode)
		: base(maxItemsSize, denyToEnqueueSize, null, needFullDecode)
	{
	}

	protected override bool _Shrink()
	{
		bool shrinked = false;
		while (Items.Count > MaxItemsSize)
		{
			Items.Dequeue()?.Dispose();
			shrinked = true;
		}
		return shrinked;
	}

	protected override void _Clear()
	{
		// A null item is the wake-up a decoding system enqueues when it stops (SharedMemoryFrameWriter.Dispose).
		foreach (var frame in Items)
			frame?.Dispose();
		Items.Clear();
	}
}
