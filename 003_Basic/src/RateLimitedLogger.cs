using System;
using System.Collections.Generic;

/// <summary>
/// Suppresses repeated messages per key (the stackTrace string): each key is written at most once
/// per interval, and the written line carries how many calls were skipped since the last write.
/// </summary>
public class RateLimitedLogger
{
	private readonly Dictionary<string, ThrottleState> _stackTraceDictionary = new Dictionary<string, ThrottleState>();
	private readonly object _lockObject = new object();
	private string _Name = string.Empty;
	/// <summary>
	/// Shared seed-fixed generator used to add jitter to the interval, so loggers built with the
	/// same delay do not all fire together.
	/// </summary>
	private static readonly Random _randomizeRng = new Random(187);
	private volatile int _minDelayMillisec;
	private readonly bool _needLoggerWithDebugPartial;

	public RateLimitedLogger(int minDelayMillisec, bool needLoggerWithDebugPartial = false)
	{
		lock (_lockObject)
		{
			// Adds up to 10% jitter: for 1000 ms the interval lands in 1000..1099 ms. For values
			// below 10 the upper bound is 0, so no jitter is added; a negative value makes Next
			// throw.
			_minDelayMillisec = minDelayMillisec + _randomizeRng.Next(0, minDelayMillisec/10);
			_needLoggerWithDebugPartial = needLoggerWithDebugPartial;
		}
	}

	private class ThrottleState
	{
		public int LastLogTick;
		public int SuppressedCount;
		public bool IsFirstCall;

		public ThrottleState(int lastLogTick, int suppressedCount, bool isFirstCall)
		{
			this.LastLogTick = lastLogTick;
			this.SuppressedCount = suppressedCount;
			this.IsFirstCall = isFirstCall;
		}
	}

	public int ReportIntervalMs
	{
		get
		{
			lock (_lockObject)
			{
				return _minDelayMillisec;
			}
		}
		set
		{
			lock (_lockObject)
			{
				// Setting the interval directly applies no jitter.
				_minDelayMillisec = value;
			}
		}
	}

	public string Name
	{
		get { return _Name; }
		set { _Name = value; }
	}

	/// <summary>
	/// Every throttled writer swallows all exceptions, so logging never breaks the caller. The
	/// count in parentheses is the number of suppressed calls before this one.
	/// </summary>
	public void ThrottledInfo(string stackTrace, string text, bool alwaysWrite = false)
	{
		try
		{
			lock (_lockObject)
			{
				int cnt;
				if (NeedToWrite(stackTrace, alwaysWrite, out cnt))
				{
					string msg = string.Format("{0}\t{1} ({2})", stackTrace, text, cnt);

					//если имя логгера не заполнено пишем через общий логгер, иначе - через именной
					if (string.IsNullOrEmpty(Name))
					{
						LogFacade.LogInformation(msg);
					}
					else
					{
						LogFacade.GetLoggerFor(Name).LogInfo(msg);
					}
				}
			}
		}
		catch
		{
			// даже если все очень плохо - нам не до исключений
		}
	}

	public void ThrottledError(string stackTrace, string text, bool alwaysWrite = false)
	{
		try
		{
			lock (_lockObject)
			{
				int cnt;
				if (NeedToWrite(stackTrace, alwaysWrite, out cnt))
				{
					string msg = string.Format("{0}\t{1} ({2})", stackTrace, text, cnt);

					//если имя логгера не заполнено пишем через общий логгер, иначе - через именной
					if (string.IsNullOrEmpty(Name))
					{
						LogFacade.LogErrorMessage(msg);
					}
					else
					{
						LogFacade.GetLoggerFor(Name).LogError(msg);
					}
				}
			}
		}
		catch
		{
			// даже если все очень плохо - нам не до исключений
		}
	}

	private void _exceptionCore(string stackTrace, Exception exception, string text, bool alwaysWrite, bool isDebugException)
	{
		try
		{
			lock (_lockObject)
			{
				int cnt;
				if (NeedToWrite(stackTrace, alwaysWrite, out cnt))
				{
					string msg = string.Format("{0}\t{1} ({2})", stackTrace, text, cnt);

					//если имя логгера не заполнено пишем через общий логгер, иначе - через именной
					if (string.IsNullOrEmpty(Name))
					{
						if (isDebugException)
						{
							LogFacade.LogDebugException(exception, msg);
						}
						else
						{
							LogFacade.LogExceptionMessage(exception, msg);
						}
					}
					else
					{
						if (isDebugException)
						{
							LogFacade.GetLoggerFor(Name).LogDebugException(exception, msg);
						}
						else
						{
							LogFacade.GetLoggerFor(Name).LogException(exception, msg);
						}
					}
				}
			}
		}
		catch
		{
			// даже если все очень плохо - нам не до исключений
		}
	}

	public void ThrottledException(string stackTrace, Exception exception, string text, bool alwaysWrite = false)
	{
		_exceptionCore(stackTrace, exception, text, alwaysWrite, false);
	}

	/// <summary>
	/// Пишет сообщение об ошибке, когда произошла временная проблема времени выполнения,
	/// которая только мешает нормально работать, однако не является критической и не мешает
	/// нормально завершить работу программы
	/// </summary>
	public void ThrottledDebugException(string stackTrace, Exception exception, string text, bool alwaysWrite = false)
	{
		_exceptionCore(stackTrace, exception, text, alwaysWrite, true);
	}

	public void ThrottledDebug(string stackTrace, string text, bool alwaysWrite = false)
	{
		try
		{
			lock (_lockObject)
			{
				int cnt;
				if (NeedToWrite(stackTrace, alwaysWrite, out cnt))
				{
					string msg = string.Format("{0}\t{1} ({2})", stackTrace, text, cnt);

					//если имя логгера не заполнено пишем через общий логгер, иначе - через именной
					if (string.IsNullOrEmpty(Name))
					{
						LogFacade.LogDebugMessage(msg);
					}
					else
					{
						LogFacade.GetLoggerFor(Name).LogDebug(msg);
					}
				}
			}
		}
		catch
		{
			// даже если все очень плохо - нам не до исключений
		}
	}

	/// <summary>
	/// Forgets all keys, so the next call for any key behaves like the first one again.
	/// </summary>
	public void ResetThrottles()
	{
		lock (_lockObject)
		{
			_stackTraceDictionary.Clear();
		}
	}

	/// <summary>
	/// Возвращает признак необходимости записи лога.
	/// Логгер пишет сообщения с заданной частотой, чтобы не забивать лог
	/// </summary>
	/// <param name="stackTrace">Части стека вызовов</param>
	/// <param name="alwaysWrite">Признак обязательной записи</param>
	/// <param name="cnt">Кол-во пропущенных записей до данного момента</param>
	/// <returns>True - если необходимо записать лог, false - пропускаем его</returns>
	private bool NeedToWrite(string stackTrace, bool alwaysWrite, out int cnt)
	{
		ThrottleState state;
		if (!_stackTraceDictionary.TryGetValue(stackTrace, out state))
		{
			// A new key gets tick 0. Unless the partial flag is set, the first call is written at
			// once, assuming IsTimedOut treats tick 0 as long past.
			state = new ThrottleState(0, 0, _needLoggerWithDebugPartial);
			_stackTraceDictionary.Add(stackTrace, state);
		}

		cnt = state.SuppressedCount;

		// With the partial flag, the first sighting starts the timer at "now", so the very first
		// message of a key is suppressed unless alwaysWrite is set.
		if (state.IsFirstCall)
		{
			state.LastLogTick = Environment.TickCount;
			state.IsFirstCall = false;
		}

		bool isTimeElapced = TickTimeout.IsTimedOut(state.LastLogTick, _minDelayMillisec);
		if (alwaysWrite || isTimeElapced)
		{
			// alwaysWrite also restarts the interval and resets the suppressed count, so it delays
			// the next throttled write.
			state.LastLogTick = Environment.TickCount;
			state.SuppressedCount = 0;
			return true;
		}
		else
		{
			state.SuppressedCount++;
			return false;
		}
	}
}
