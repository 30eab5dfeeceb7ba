using System;

namespace Gardalor.Util
{
    /// <summary>An error the program handles and goes on after: written to the program's error log (ErrorLogger).</summary>
    public static class LoggingExtensions
    {
        public static void LogHandled(this Exception exception, string message)
        {
            ErrorLogger.LogError(exception, message);
        }

        public static void LogHandled(this string message)
        {
            ErrorLogger.LogError(message);
        }

        public static void LogException(this Exception exception, string message)
        {
            ErrorLogger.LogError(exception, message);
        }
    }

    /// <summary>The program's use: each event it tells of goes to the "Monitoring" log.</summary>
    public static class Monitoring
    {
        public static void LogEvent(string eventName)
        {
            ErrorLogger.GetLogger("Monitoring").LogInfo(eventName);
        }
    }
}
