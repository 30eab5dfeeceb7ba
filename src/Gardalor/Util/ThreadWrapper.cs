using System.Threading;

namespace Gardalor.Util
{
	/// <summary>
	/// Body of a worker thread started by ThreadWrapper.
	/// </summary>
	public delegate void ThreadWorkFunc(ThreadArgs threadArgs);

	/// <summary>
	/// What a worker thread gets: the token that tells it to stop.
	/// </summary>
	public class ThreadArgs
	{
		public ThreadArgs(CancellationToken cancellationToken)
		{
			CancellationToken = cancellationToken;
		}

		public CancellationToken CancellationToken { get; }

		public bool IsNotCanceled => !CancellationToken.IsCancellationRequested;

		/// <summary>The value the thread was started with (ThreadWrapper.RunWithParameter).</summary>
		public object Parameter { get; set; }
	}

	/// <summary>
	/// A named background thread that is asked to stop through a cancellation token.
	/// </summary>
	public class ThreadWrapper
	{
		private readonly Thread _thread;
		private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

		private ThreadWrapper(ThreadWorkFunc workFunc, string name, int maxStackSize = 0)
		{
			var args = new ThreadArgs(_cancellation.Token);
			_thread = new Thread(() => workFunc(args), maxStackSize) { Name = name, IsBackground = true };
		}

		public static ThreadWrapper Run(ThreadWorkFunc workFunc, string name = null)
		{
			var wrapper = new ThreadWrapper(workFunc, name);
			wrapper._thread.Start();
			return wrapper;
		}

		/// <summary>
		/// Runs the work on a thread that gets the parameter in its arguments.
		/// </summary>
		public static ThreadWrapper RunWithParameter(object parameter, ThreadWorkFunc workFunc, string name = null)
		{
			return Run(args => { args.Parameter = parameter; workFunc(args); }, name);
		}

		/// <summary>
		/// Runs the work on a thread with the given stack size (ThreadUtils.ThreadMaxStackSize for deep work).
		/// </summary>
		public static ThreadWrapper Run(ThreadWorkFunc workFunc, string name, int maxStackSize)
		{
			var wrapper = new ThreadWrapper(workFunc, name, maxStackSize);
			wrapper._thread.Start();
			return wrapper;
		}

		/// <summary>
		/// Runs the work on a thread of the given priority and stack size.
		/// </summary>
		public static ThreadWrapper Run(ThreadWorkFunc workFunc, string name, ThreadPriority priority, int maxStackSize)
		{
			var wrapper = new ThreadWrapper(workFunc, name, maxStackSize);
			wrapper._thread.Priority = priority;
			wrapper._thread.Start();
			return wrapper;
		}

		/// <summary>
		/// Runs the work on a thread of the given priority that gets the parameter in its arguments.
		/// </summary>
		public static ThreadWrapper RunWithParameter(object parameter, ThreadWorkFunc workFunc, string name, ThreadPriority priority)
		{
			return Run(args => { args.Parameter = parameter; workFunc(args); }, name, priority, 0);
		}

		/// <summary>
		/// Asks the thread to stop; the work function sees it through its token.
		/// </summary>
		public void InterruptAndStop()
		{
			_cancellation.Cancel();
		}

		public bool TryJoin(int timeoutMs)
		{
			return _thread.Join(timeoutMs);
		}

		public bool IsAlive => _thread.IsAlive;
	}

	public static class ThreadUtils
	{
		/// <summary>
		/// The stack size of the threads that decode, receive or send streams (16 MiB).
		/// </summary>
		public const int ThreadMaxStackSize = 16 * 1024 * 1024;

		public static void SleepSmart(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		public static Thread CreateThread(ThreadStart start, string name)
		{
			return new Thread(start) { Name = name, IsBackground = true };
		}

		/// <summary>A thread made as CreateThread makes it, started.</summary>
		public static Thread StartThread(ThreadStart start, string name)
		{
			var thread = CreateThread(start, name);
			thread.Start();
			return thread;
		}

		/// <summary>Waits up to timeoutMs for the thread to end; false when it has not.</summary>
		public static bool TryJoin(Thread thread, int timeoutMs)
		{
			return thread.Join(timeoutMs);
		}
	}
}
