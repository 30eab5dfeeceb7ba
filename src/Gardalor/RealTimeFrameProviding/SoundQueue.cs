namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// The queue of a live stream's sound frames for one subscriber: past maxItemsSize the oldest are dropped (their
	/// references released), as in DependentFrameQueue; a denyToEnqueueSize of 0 refuses no frame.
	/// </summary>
	public class SoundQueue : DependentFrameQueue
	{
		public SoundQueue(int maxItemsSize, int denyToEnqueueSize, bool needFullDecode)
			: base(maxItemsSize, denyToEnqueueSize > 0 ? denyToEnqueueSize : int.MaxValue, needFullDecode)
		{
		}
	}
}
