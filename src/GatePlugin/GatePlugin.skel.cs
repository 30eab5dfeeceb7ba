/*
 * Gets one logger named GatePlugin from a log manager and sends exceptions with a message to it at
 * info level.
 */
using System;
using Gardalor;

namespace GatePlugin {
internal static class LogHelper
{
    /// <summary>
    /// Static, so all callers share one logger; it stays null until InitializeLogger sets it.
    /// </summary>
    private static IMcLogger _logger;

    /// <summary>
    /// Must run before LogException, which uses _logger.
    /// </summary>
    public static void InitializeLogger(IMcLogMgr logManager)
    {
        _logger = logManager.GetLogger("GatePlugin");
    }

    public static void LogException(System.Exception exception, string message)
    {
        _logger.LogInfoException(exception, message);
    }
}
}
