using System;

namespace Gardalor.GUI
{
    /// <summary>The log calls 033's archive player makes.</summary>
    public static partial class Log
    {
        public static void Write(string message)
        {
            ErrorLogger.LogMessage(message);
        }

        public static void HandleException(Exception exception, string message = null)
        {
            ErrorLogger.LogException(exception, message ?? exception.Message);
        }
    }
}
