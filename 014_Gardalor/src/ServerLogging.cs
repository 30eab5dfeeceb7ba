using System;
using Gardalor;

/// <summary>
/// The server's logging switches. IsTraceEnabled and IsAcceleratedMode are set at every start from
/// marker files beside the program; the debug switches follow the trace switch.
/// </summary>
public static class LogSettings
{
	public static bool IsTraceEnabled { get; set; }

	public static bool IsAcceleratedMode { get; set; }

	public static bool IsDebugEnabled => IsTraceEnabled;

	public static bool IsDebugLogging => IsTraceEnabled;

	public static bool IsNormalLoggingEnabled { get; set; } = true;

	/// <summary>The hourly licence re-check runs its one-second steps in 10 ms when the accelerated mode is on.</summary>
	public static bool ForcedLicenceCheck => IsAcceleratedMode;

	/// <summary>The low 32 bits of the time's ticks: a seed that differs from one start to the next.</summary>
	public static int GetTimeSeed(DateTime time)
	{
		return unchecked((int)time.Ticks);
	}

	public static int ToTimeStamp(DateTime time)
	{
		return GetTimeSeed(time);
	}
}

/// <summary>The server's main log, as the host's start, licence and status steps write to it.</summary>
public static class ErrorLogWriter
{
	public static void WriteInfo(object host, string message)
	{
		LoggerFactory.GetLogger().LogInfo(message);
	}

	public static void WriteEntry(IConfigHost host, string message)
	{
		LoggerFactory.GetLogger().LogInfo(message);
	}

	public static void Write(IStatusLogger logger, string message)
	{
		LoggerFactory.GetLogger().LogInfo(message);
	}

	public static void SendStatus(IConfigHost host, string message)
	{
		LoggerFactory.GetLogger().LogInfo(message);
	}

	public static void OnCriticalError(object host, string message)
	{
		LoggerFactory.GetLogger().LogError(message);
	}

	public static void LogError(object host, Exception exception, string message)
	{
		LoggerFactory.GetLogger().LogException(exception, message);
	}

	public static void LogException(IStatusLogger logger, Exception exception, string message)
	{
		LoggerFactory.GetLogger().LogException(exception, message);
	}
}

/// <summary>The log the server's channel and licence steps report to (the server's main log).</summary>
public static class ClientNotifier
{
	public static void Write(object sender, string message)
	{
		LoggerFactory.GetLogger().LogInfo(message);
	}

	public static void Trace(object sender, string message)
	{
		LoggerFactory.GetLogger().LogDebug(message);
	}

	public static void NotifyError(object sender, string message)
	{
		LoggerFactory.GetLogger().LogError(message);
	}

	public static void LogException(object sender, Exception exception, string message)
	{
		LoggerFactory.GetLogger().LogException(exception, message);
	}

	public static void ReportError(object component, Exception exception, string message)
	{
		LoggerFactory.GetLogger().LogException(exception, message);
	}
}

/// <summary>Lines the server writes to its main log without a sender.</summary>
public static class LogWriter
{
	public static void Write(string message)
	{
		LoggerFactory.GetLogger().LogInfo(message);
	}
}
