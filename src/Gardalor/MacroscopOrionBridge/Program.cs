using System;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>The bridge program's log: its steps go to the log as messages, its faults with their exceptions.</summary>
    internal static class Program
    {
        public static void Log(string message)
        {
            ErrorLogger.LogMessage(message);
        }

        public static void HandleException(Exception ex)
        {
            HandleException(ex, string.Empty);
        }

        public static void HandleException(Exception ex, string message)
        {
            ErrorLogger.LogException(ex, message);
        }
    }
}
