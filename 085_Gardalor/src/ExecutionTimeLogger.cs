/*
 * Times the span between RegisterPath and UnregisterPath with a single stopwatch. When logging is
 * enabled, it logs the start message and then the message with the elapsed seconds.
 */
using System;
using System.Diagnostics;
using Gardalor;

class ExecutionTimeLogger : IPathRegistry
{
    private readonly bool logEnabled;
    private readonly IMcLogger logger;
    private readonly Stopwatch stopwatch = new Stopwatch();

    public ExecutionTimeLogger(IMcLogger logger, bool hashLogEnabled)
    {
        logEnabled = hashLogEnabled;
        this.logger = logger;
    }

    public void RegisterPath(string logInfoMessage)
    {
        // The stopwatch restarts at each call, so each pair of calls is timed on its own. Two pairs
        // of 1 s each log 1.0. Overlapping pairs share the one stopwatch.
        stopwatch.Restart();
        LogStart(logInfoMessage);
    }

    public void UnregisterPath(string logInfoMessage)
    {
        // Without a prior RegisterPath this stops a stopwatch that never ran or already stopped,
        // so the logged time is zero or the previous span.
        stopwatch.Stop();
        LogElapsed(logInfoMessage);
    }

    private void LogStart(string message)
    {
        if (logEnabled)
        {
            LogInfo(message);
        }
    }

    private void LogInfo(string message)
    {
        if (logEnabled)
        {
            logger.LogInfo(message);
        }
    }

    private void LogElapsed(string message)
    {
        if (logEnabled)
        {
            try
            {
                // Elapsed is whole milliseconds, so 1234 ms gives 1.234 and prints as 1.2340; the
                // fourth decimal is always zero.
                var value = stopwatch.ElapsedMilliseconds / 1000.0;
                var resultMessage = string.Format("{0} время выполнения = {1:0.0000} секунд.", message, value);
                LogInfo(resultMessage);
            }
            catch (Exception ex)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при формировании строки в логе.");
            }
        }
    }
}
