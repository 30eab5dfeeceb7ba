using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gardalor.Util
{
	/// <summary>
	/// Tasks started together (one a server, say) and awaited together.
	/// </summary>
	public class TaskAggregator
	{
		private readonly List<Task> _tasks = new List<Task>();

		/// <summary>Starts the action on a task of its own; name says what the task is for.</summary>
		public void StartNew(string name, Action action)
		{
			var task = Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);
			lock (_tasks)
				_tasks.Add(task);
		}

		/// <summary>Ends when every task started so far has ended.</summary>
		public Task WhenAll()
		{
			lock (_tasks)
				return Task.WhenAll(_tasks.ToArray());
		}

		/// <summary>Ends when every task started so far has ended or the time (ms; -1: none) is out.</summary>
		public Task WaitAllAsync(int timeoutMs)
		{
			return Task.WhenAny(WhenAll(), Task.Delay(timeoutMs));
		}

		/// <summary>Forgets the tasks started so far.</summary>
		public void Clear()
		{
			lock (_tasks)
				_tasks.Clear();
		}
	}
}
