/*
 * Static logging facade that forwards messages to the log manager given to SetLogManager; until
 * then, or after null is set, every log call quietly does nothing.
 */
using System;
using Gardalor;

public static class ShelfPluginLogger
{
    private static IMcLogMgr _logManager;

    public static void LogInfo2(string message)
    {
        _logManager?.LogInfo(message);
    }

    public static void LogError2(string message)
    {
        _logManager?.LogError(message);
    }

    public static void LogException2(Exception exception, string message)
    {
        _logManager?.LogException(exception, message);
    }

    public static void SetLogManager(IMcLogMgr logManager)
    {
        _logManager = logManager;
    }
}
