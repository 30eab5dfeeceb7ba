using System;
using System.Diagnostics;

/// <summary>
/// The log of the service host and its installer: a line a message, with the exception after it, written to the
/// trace listeners (the console of a console run, the debugger or a log file the configuration adds).
/// </summary>
public static class AppLog
{
	public static void Error(Exception exception, string message)
	{
		Trace.TraceError("{0} {1}", message, exception);
	}

	public static void LogException(Exception exception, string message)
	{
		Error(exception, message);
	}

	public static void Exception(Exception exception, string message)
	{
		Error(exception, message);
	}

	public static void Warn(string message)
	{
		Trace.TraceWarning(message);
	}

	public static void Warning(string message)
	{
		Warn(message);
	}
}
