/*
 * Runs an asynchronous close operation once, at a UTC tick time that Reschedule can move while the
 * timer waits. A one-shot timer fires after the computed delay, and the callback re-reads the
 * target time. It then either closes and disposes itself or re-arms the timer for the time that
 * remains.
 */
using System;
using System.Threading;

class ExpiryTimer : IDisposable
{
	private readonly IAsyncClosable _operation;
	private readonly Timer _timer;
	private volatile bool _disposed;

	private long _timeUtcTicks;

	/// <summary>
	/// A time already past gives a zero delay here.
	/// </summary>
	public ExpiryTimer(IAsyncClosable operation, long timeUtcTicks)
	{
		_timeUtcTicks = timeUtcTicks;
		_operation = operation;

		var operationDelay = GetTimeBeforeInvoke(timeUtcTicks);
		_timer = new Timer(TimerCallback, null, operationDelay, Timeout.Infinite);
	}

	public long TerminationTicks => Interlocked.Read(ref _timeUtcTicks);

	public void Dispose()
	{
		if (_disposed)
			return;

		_disposed = true;
		_timer.Dispose();
	}

	public void Reschedule(long newExecutionTimeUtcTicks)
	{
		Interlocked.Exchange(ref _timeUtcTicks, newExecutionTimeUtcTicks);

		var operationDelay = GetTimeBeforeInvoke(newExecutionTimeUtcTicks);
		_timer.Change(operationDelay, Timeout.Infinite);
	}

	private static long GetTimeBeforeInvoke(long newExecutionTimeUtcTicks)
	{
		long nowUtcTicks = DateTime.UtcNow.Ticks;
		TimeSpan operationDelayTimeSpan = TimeSpan.FromTicks(newExecutionTimeUtcTicks - nowUtcTicks);
		// Truncates to whole milliseconds, so a target 15,000 ticks (1.5 ms) ahead gives a 1 ms
		// delay.
		long operationDelay = (long)operationDelayTimeSpan.TotalMilliseconds;
		return Math.Max(0, operationDelay);
	}

	private async void TimerCallback(object state)
	{
		if (_disposed)
			return;

		try
		{
			long nowUtcTicks = DateTime.UtcNow.Ticks;

			// NOTE. Может дополняться во время работы
			long targetTime = Interlocked.Read(ref _timeUtcTicks);

			// Because the delay is truncated, the callback can fire just before the target. It
			// then re-arms, possibly with zero delay, until the target has strictly passed.
			if (nowUtcTicks > targetTime)
			{
				await _operation.CloseAsync();
				Dispose();
				return;
			}

			long operationDelay = GetTimeBeforeInvoke(targetTime);
			_timer.Change(operationDelay, Timeout.Infinite);
		}
		catch(Exception ex)
		{
			ServerErrorLog.LogInfoWithException(ex, "Delayed operation could not be executed");
		}
	}
}
