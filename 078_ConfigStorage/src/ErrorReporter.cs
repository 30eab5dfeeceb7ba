using System;

/// <summary>
/// Reports errors about an object that can describe itself in a log line (a frame): to that object's own logger,
/// with its description before the message.
/// </summary>
public static partial class ErrorReporter
{
	public static void LogException(IFrameLog source, Exception exception, string info)
	{
		source.LoggerInstance.LogException(exception, source.GetFormattedLogStr(info));
	}
}
