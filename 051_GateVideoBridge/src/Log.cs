using System;

namespace Gate.VideoBridge
{
	/// <summary>
	/// The bridge's log (its files call it <c>Log</c> and <c>LogWrapper</c>): errors go to the program's error log.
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
	}
}
