using System;

namespace Gate.VideoBridge
{
	/// <summary>
	/// The bridge's log (its files call it <c>Log</c>, <c>LogWrapper</c> and <c>Logger</c>): errors go to the program's error log.
	/// </summary>
	internal static class Log
	{
		public static void Error(Exception exception, string message)
		{
			ErrorLogger.LogException(exception, message);
		}

		public static void Error(string message)
		{
			ErrorLogger.LogError(message);
		}

		// The names SyncThread calls the bridge's log by (its Logger): a message to the program's log, an error, an
		// exception with its message.
		public static void PrintMessage(string message)
		{
			ErrorLogger.LogMessage(message);
		}

		public static void PrintError(string message)
		{
			Error(message);
		}

		public static void PrintMessageAndException(Exception exception, string message)
		{
			Error(exception, message);
		}
	}
}
