/*
 * Writer side of a generic queue: Enqueue for one item and a read-only IsDisposed flag.
 */
namespace CommonTools.DataQueue
{
	public interface IQueueWriter<T>
	{
		bool IsDisposed { get; }

		void Enqueue(T data);
	}
}
