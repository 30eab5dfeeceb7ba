using System;
using System.Collections.Generic;
using System.Threading;

namespace Gardalor.Util
{
	/// <summary>
	/// Runs actions on up to maxThreads named background threads of its own; an action that finds every thread busy
	/// waits in a queue of at most maxQueueLength actions, and one that finds the queue full is dropped (logged).
	/// A thread ends when the queue is empty; Dispose drops what still waits and takes no more actions.
	/// </summary>
	public class AsyncExecutor : IDisposable
	{
		private readonly string _name;
		private readonly int _maxThreads;
		private readonly int _maxQueueLength;
		private readonly Queue<Action> _queue = new Queue<Action>();
		private readonly object _syncRoot = new object();
		private int _runningThreads;
		private bool _disposed;

		public AsyncExecutor(string name, int maxThreads, int maxQueueLength)
		{
			if (maxThreads < 1)
				throw new ArgumentOutOfRangeException(nameof(maxThreads));
			if (maxQueueLength < 0)
				throw new ArgumentOutOfRangeException(nameof(maxQueueLength));
			_name = name;
			_maxThreads = maxThreads;
			_maxQueueLength = maxQueueLength;
		}

		/// <summary>
		/// Hands the action to a free thread (a new one while fewer than maxThreads run) or queues it; drops it when
		/// the queue is full or the executor disposed.
		/// </summary>
		public void ExecuteAsync(Action action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));
			lock (_syncRoot)
			{
				if (_disposed)
					return;
				if (_runningThreads < _maxThreads)
				{
					_runningThreads++;
					var thread = new Thread(() => WorkFunc(action)) { Name = _name, IsBackground = true };
					thread.Start();
					return;
				}
				if (_queue.Count < _maxQueueLength)
				{
					_queue.Enqueue(action);
					return;
				}
			}
			ErrorLogger.LogError(string.Format("{0}: the queue of {1} actions is full, an action is dropped.", _name, _maxQueueLength));
		}

		private void WorkFunc(Action action)
		{
			while (action != null)
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					ErrorLogger.LogException(ex, _name);
				}
				lock (_syncRoot)
				{
					if (_disposed || _queue.Count == 0)
					{
						_runningThreads--;
						action = null;
					}
					else
					{
						action = _queue.Dequeue();
					}
				}
			}
		}

		public void Dispose()
		{
			lock (_syncRoot)
			{
				_disposed = true;
				_queue.Clear();
			}
		}
	}
}
