using System;

namespace LogPackUtil.Logalizer.Common.Logging
{
    /// <summary>The log viewer's log (the program's error log, ErrorLogger).</summary>
    internal static class Logger
    {
        public static void Exception(Exception exception, string message)
        {
            ErrorLogger.GetLogger("LogViewer").LogException(exception, message);
        }
    }
}
