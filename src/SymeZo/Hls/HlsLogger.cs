/*
 * Wraps one shared logger channel. LogInfo writes LogPrefix, a line break and the formatted
 * message as one entry. DebugLogInfo does the same only when deep logging is on, and LogException
 * passes straight through.
 */
using System;
using Gardalor;

namespace SymeZo.Hls
{
    internal class HlsLogger
    {
        /// <summary>
        /// Read once when the type initializes, so later changes to the deep-log setting are not
        /// seen.
        /// </summary>
        public static readonly bool NeedDeepLog = Logging.IsDeepLogEnabled();
        private static readonly IMcLogger HlsRequestLogger = Logging.GetLogger("HlsWork");

        public string LogPrefix { get; set; }
        
        public void LogInfo(string format, params object[] args)
        {
            // A null LogPrefix concatenates as empty. String.Format throws FormatException if a
            // placeholder has no matching argument.
            HlsRequestLogger.LogInfo(LogPrefix + Environment.NewLine + String.Format(format, args));
        }

        public void DebugLogInfo(string format, params object[] args)
        {
            if (NeedDeepLog == false)
                return;

            LogInfo(format, args);
        }

        internal static void LogException(Exception ex, string info)
        {
            HlsRequestLogger.LogException(ex, info);
        }
    }
}
