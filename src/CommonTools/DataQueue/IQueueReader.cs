/*
 * Reader side of a generic queue: HasData, a group name and client-server flag, Dequeue and
 * DequeueAll in plain, timeout and out-WaitHandle overloads, a SynchronizationContext callback
 * hook and Dispose.
 */
using System.Collections.Generic;
using System.Threading;

namespace CommonTools.DataQueue
{
	public interface IQueueReader<T>
	{
		bool HasData { get; }

		string GroupName { get; set; }

		bool IsClientServerQueue { get; set; }

		T Dequeue();

		T Dequeue(int millisecondTimeout);

		T Dequeue(out WaitHandle waitHandle);

		List<T> DequeueAll();

		List<T> DequeueAll(int millisecondTimeout);

		List<T> DequeueAll(out WaitHandle waitHandle);

		void SetNotifyData(SynchronizationContext context, SendOrPostCallback handler, bool onlyWhenEmpty);

		WaitHandle GetWaitHandle();

		void Dispose();
	}
}
