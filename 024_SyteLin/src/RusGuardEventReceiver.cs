/*
 * Polls a RusGuard client for new log messages on its own background thread and raises
 * EventReceived for each one. The thread first retries Connect every two seconds until it gets a
 * session id. It then reads the newest message id as a starting point and keeps fetching later
 * messages sorted by date. Dispose clears the running flag and disconnects the session, under the
 * same lock the worker holds when it stores the id.
 */
using System;
using System.Linq;
using System.Threading;
using SyteLin.RusGuard.DAL.Entities.Entity;
using SyteLin.RusGuard.DAL.Entities.Entity.Log;
using Gardalor;
using MiteNo;

internal class RusGuardEventReceiver: IDisposable
{
	private readonly RusGuardClient client;

	private readonly IMcLogger logger;

	private Guid sessionId;

	/// <summary>
	/// Volatile so that the worker thread sees Dispose clearing it; every loop checks it.
	/// </summary>
	private volatile bool isRunning = true;

	private readonly object syncRoot = new object();

	public event EventHandler<EventReceivedEventArgs> EventReceived;

	public RusGuardEventReceiver(RusGuardClient client, IMcLogger logger)
	{
		this.client = client;
		this.logger = logger;
		new Thread(new ParameterizedThreadStart(this.ReceiveWorker))
		{
			IsBackground = true,
			Name = "RusGuard Events Receive Work Thread " + Guid.NewGuid()
		}.Start();
	}

	private void ReceiveWorker(object state)
	{
		long num = 0L;
		bool flag = false;
		while (this.isRunning)
		{
			try
			{
				Guid id = this.client.Connect();
				// Storing the id and checking isRunning under the lock means a session opened
				// while Dispose runs is still disconnected, either here (Dispose saw an empty id)
				// or in Dispose (the id was already stored).
				lock (this.syncRoot)
				{
					this.sessionId = id;
					if (!this.isRunning)
					{
						this.client.Disconnect(id);
					}
				}
				break;
			}
			catch (Exception ex)
			{
				this.logger.LogException(ex, "Error connecting to RusGuard server");
				Thread.Sleep(2000);
				continue;
			}
		}
		while (this.isRunning)
		{
			// If reading the start id fails, the worker waits two seconds and retries on the next
			// pass, before it fetches any events.
			if (!flag)
			{
				try
				{
					num = this.GetCurrentEventCounter();
					flag = true;
				}
				catch (Exception ex2)
				{
					this.logger.LogException(ex2, "Error in getting current event counter");
					Thread.Sleep(2000);
				}
			}
			if (flag)
			{
				try
				{
					LogData logData = this.GetEvents(num);
					if (logData != null && logData.Count > 0L)
					{
						// The counter moves to the highest id in the batch; for example, ids 41,
						// 42 and 43 make the next request start from 43.
						num = logData.Messages.Max((LogMessage x) => x.Id);
						LogMessage[] messages = logData.Messages;
						for (int i = 0; i < messages.Length; i++)
						{
							LogMessage message = messages[i];
							this.OnEventReceived(message);
						}
					}
				}
				catch (Exception ex3)
				{
					this.logger.LogException(ex3, "Error in receiving RusGuard Events");
				}
				// The pause sets a polling rate of about ten times a second and follows both
				// successful and failed fetches.
				Thread.Sleep(TimeSpan.FromSeconds(0.1));
			}
		}
	}

	/// <summary>
	/// Returns the id of the newest log message, retrying until one is returned or Dispose stops the loop.
	/// </summary>
	private long GetCurrentEventCounter()
	{
		long result = -1L;
		while (result == -1L && this.isRunning)
		{
			LogData logData = this.GetLastEvent();
			if (logData != null && logData.Count > 0L)
			{
				result = logData.Messages.Max((LogMessage x) => x.Id);
			}
		}
		return result;
	}

	private LogData GetLastEvent()
	{
		return this.client.GetLastEvent(null, null, null, LogSubjectType.None);
	}

	private LogData GetEvents(long fromId)
	{
		// Requests messages from fromId onward across the whole DateTime range, sorted by date in
		// ascending order.
		return this.client.GetEvents(new long?(fromId), DateTime.MinValue, DateTime.MaxValue, null, null, null, LogSubjectType.None, 0, 1000, LogMessageSortedColumn.DateTime, SortOrder.Ascending);
	}

	protected virtual void OnEventReceived(LogMessage message)
	{
		// The delegate is copied first so that a handler removed on another thread cannot make it
		// null between the check and the call; handlers run on the worker thread.
		EventHandler<EventReceivedEventArgs> handler = this.EventReceived;
		if (handler == null)
		{
			return;
		}
		EventReceivedEventArgs e = new EventReceivedEventArgs(message);
		handler(this, e);
	}

	public void Dispose()
	{
		lock (this.syncRoot)
		{
			this.isRunning = false;
			if (this.sessionId != Guid.Empty)
			{
				this.client.Disconnect(this.sessionId);
			}
		}
	}
}
