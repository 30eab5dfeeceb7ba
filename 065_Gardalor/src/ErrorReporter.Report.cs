using System;

/// <summary>
/// The client's error reports: written to the common error log.
/// </summary>
public static partial class ErrorReporter
{
	public static void ReportException(Exception exception, string info)
	{
		LogError(exception, info);
	}
}
