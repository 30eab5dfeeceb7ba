using System;
using System.Collections.Generic;
using System.Diagnostics;
using Gardalor;

/// <summary>
/// The named logs the server parts write to (one a name, made on first use) and the common error log.
/// </summary>
public static partial class ErrorReporter
{
	private static readonly Dictionary<string, IMcLogger> Loggers = new Dictionary<string, IMcLogger>();

	/// <summary>The log of a part of the server, by its name (its file among the server's logs).</summary>
	public static IMcLogger CreateModuleLogger(string name)
	{
		return LoggerFactory.GetLogger(name);
	}

	public static IMcLogger GetLogger(string name)
	{
		lock (Loggers)
		{
			if (!Loggers.TryGetValue(name, out var logger))
			{
				logger = new TraceLogger(name);
				Loggers.Add(name, logger);
			}
			return logger;
		}
	}

	public static void LogError(Exception exception, string info)
	{
		GetLogger("Errors").LogException(exception, info);
	}

	/// <summary>WriteError under the name RunUserScenarioRequestProcessor calls.</summary>
	public static void LogError(string info)
	{
		WriteError(info);
	}

	public static void WriteError(string info)
	{
		GetLogger("Errors").LogError(info);
	}

	/// <summary>
	/// Writes each line, with the log's name and level, to the trace listeners.
	/// </summary>
	private sealed class TraceLogger : IMcLogger
	{
		public TraceLogger(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public void LogInfo(string info) => Write("INFO", info);

		public void LogError(string info) => Write("ERROR", info);

		public void LogException(Exception e, string info) => Write("ERROR", $"{info}\r\n{e}");

		public void LogDebug(string info) => Write("DEBUG", info);

		public void LogDebugException(Exception ex, string info) => Write("DEBUG", $"{info}\r\n{ex}");

		public void LogInfoException(Exception ex, string info) => Write("INFO", $"{info}\r\n{ex}");

		private void Write(string level, string text)
		{
			Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Name}] {level} {text}");
		}
	}
}
