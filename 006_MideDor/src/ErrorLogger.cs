using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using Gardalor;

/// <summary>
/// The program's log: named loggers (one per part, made once and shared) and the common log for errors not tied to
/// a part. Every line goes to the trace listeners (the console of a console run, a log file the configuration adds)
/// with the time, the logger's name and the level.
/// </summary>
public static class ErrorLogger
{
	private const string CommonLogName = "Errors";

	private static readonly ConcurrentDictionary<string, IMcLogger> Loggers = new ConcurrentDictionary<string, IMcLogger>();

	/// <summary>Set once the program ends on purpose, so what is logged after it is not taken for a crash.</summary>
	public static bool IsExiting { get; set; }

	/// <summary>What stops the server when its log tells it to: an out-of-memory error logged while the program does not
	/// exit on purpose (the server sets it when it runs; the standalone server's is its out-of-memory release). It runs
	/// once, apart from the logging thread.</summary>
	public static Action ShutdownHandler
	{
		get { return _shutdownHandler; }
		set { _shutdownHandler = value; _shutdownStarted = 0; }
	}

	private static Action _shutdownHandler;

	private static int _shutdownStarted;

	private static void StopOnOutOfMemory(Exception exception)
	{
		var handler = _shutdownHandler;
		if (exception is OutOfMemoryException && handler != null && !IsExiting
			&& System.Threading.Interlocked.Exchange(ref _shutdownStarted, 1) == 0)
			System.Threading.ThreadPool.QueueUserWorkItem(_ => handler());
	}

	public static IMcLogger GetLogger(string name)
	{
		return Loggers.GetOrAdd(name, n => new TraceLogger(n));
	}

	public static void LogException(Exception exception, string info)
	{
		GetLogger(CommonLogName).LogException(exception, info);
	}

	public static void LogExceptionWithMessage(Exception exception, string message)
	{
		LogException(exception, message);
	}

	public static void LogDebug(string info)
	{
		GetLogger(CommonLogName).LogDebug(info);
	}

	public static void LogMessage(string info)
	{
		GetLogger(CommonLogName).LogInfo(info);
	}

	/// <summary>A warning in the common log (the loggers have no level of their own for it: it is logged as information).</summary>
	public static void Warning(string info)
	{
		GetLogger(CommonLogName).LogInfo(info);
	}

	/// <summary>A warning with the id of the place that logs it (a GUID the callers give), as Warning writes it.</summary>
	public static void Warn(string info, string id)
	{
		Warning(info + " (" + id + ")");
	}

	public static void LogError(string info)
	{
		GetLogger(CommonLogName).LogError(info);
	}

	public static void LogError(Exception exception, string info)
	{
		GetLogger(CommonLogName).LogException(exception, info);
	}

	public static void LogUnexpectedException(Exception exception, string info)
	{
		GetLogger(CommonLogName).LogException(exception, info);
	}

	public static void Log(Exception exception, string info)
	{
		GetLogger(CommonLogName).LogException(exception, info);
	}

	public static void ReportException(Exception exception, string info)
	{
		GetLogger(CommonLogName).LogException(exception, info);
	}

	public static void ReportMessage(string info)
	{
		GetLogger(CommonLogName).LogError(info);
	}

	public static void Error(Exception exception, string info = null)
	{
		GetLogger(CommonLogName).LogException(exception, info);
	}

	public static void Process(Exception exception, string info)
	{
		GetLogger(CommonLogName).LogException(exception, info);
	}

	/// <summary>An info line in the named logger.</summary>
	public static void WriteInfo(string name, string info)
	{
		GetLogger(name).LogInfo(info);
	}

	/// <summary>An info line in the logger named after the writer's type (its ToString when it is a request processor).</summary>
	public static void Write(object writer, string info)
	{
		GetLogger(writer == null ? CommonLogName : writer.ToString()).LogInfo(info);
	}

	/// <summary>
	/// Whether the server logs its frame statistics (frames thinned out and dropped) every second: with the detailed
	/// log (trace) on.
	/// </summary>
	/// <summary>The log a component writes to: its own (IFrameLog) or the log named after it.</summary>
	private static IMcLogger LoggerOf(object writer, ref string info)
	{
		var component = writer as IFrameLog;
		if (component == null)
			return GetLogger(writer == null ? CommonLogName : writer.ToString());
		info = component.GetFormattedLogStr(info);
		return component.LoggerInstance;
	}

	public static void LogInfo(object writer, string info)
	{
		LoggerOf(writer, ref info).LogInfo(info);
	}

	/// <summary>A component's state told in its log.</summary>
	public static void UpdateStatus(object writer, string info)
	{
		LoggerOf(writer, ref info).LogInfo(info);
	}

	public static void LogException(object writer, Exception exception, string info)
	{
		LoggerOf(writer, ref info).LogException(exception, info);
	}

	public static void LogError(object writer, Exception exception, string info)
	{
		LoggerOf(writer, ref info).LogException(exception, info);
	}

	public static bool IsShrinkingStatisticsEnabled()
	{
		return LogSettings.IsTraceEnabled;
	}

	private sealed class TraceLogger : IMcLogger
	{
		public TraceLogger(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public void LogInfo(string info)
		{
			Write("INFO", info);
		}

		public void LogError(string info)
		{
			Write("ERROR", info);
		}

		public void LogException(Exception e, string info)
		{
			StopOnOutOfMemory(e);
			Write("ERROR", info + Environment.NewLine + e);
		}

		public void LogDebug(string info)
		{
			Write("DEBUG", info);
		}

		public void LogDebugException(Exception ex, string info)
		{
			StopOnOutOfMemory(ex);
			Write("DEBUG", info + Environment.NewLine + ex);
		}

		public void LogInfoException(Exception ex, string info)
		{
			StopOnOutOfMemory(ex);
			Write("INFO", info + Environment.NewLine + ex);
		}

		private void Write(string level, string text)
		{
			Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Name + "] " + level + " " + text);
		}
	}
}
