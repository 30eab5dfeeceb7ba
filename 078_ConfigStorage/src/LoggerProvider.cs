/// <summary>
/// Exposes four named application loggers created once in static fields, for main, backup, server
/// and error output. LogException writes exceptions to the error logger.
/// </summary>
internal static class LoggerProvider
{
	public static Gardalor.IMcLogger Logger
	{
		get
		{
			return s_mainLogger;
		}
	}

	public static Gardalor.IMcLogger BackupLogger
	{
		get
		{
			return s_backupLogger;
		}
	}

	public static Gardalor.IMcLogger ServerLogger
	{
		get
		{
			return s_saverLogger;
		}
	}

	/// <summary>
	/// Private, so code outside this class reaches the error logger only through LogException.
	/// </summary>
	private static Gardalor.IMcLogger LoggerError
	{
		get
		{
			return s_loggerError;
		}
	}

	public static void LogException(System.Exception e, string message)
	{
		// The message comes first, then the exception's text after a CRLF. The result is logged at
		// info level, not error level.
		var msg = string.Format("{0}\r\n{1}", message, e);
		LoggerError.LogInfo(msg);
	}

	private static readonly Gardalor.IMcLogger s_mainLogger = ApplicationLog.GetLogger("ConfigStorage");
	private static readonly Gardalor.IMcLogger s_backupLogger = ApplicationLog.GetLogger("ConfigStorage_Backup");
	private static readonly Gardalor.IMcLogger s_saverLogger = ApplicationLog.GetLogger("ConfigStorage_Server");
	private static readonly Gardalor.IMcLogger s_loggerError = ApplicationLog.GetLogger("ConfigStorage_Error");
}
