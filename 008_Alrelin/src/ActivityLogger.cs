using System;
using Gardalor;

/// <summary>
/// The people counter's logs, kept by the plug-ins' log manager (PluginLog): its own log ("PeopleCounter", for its
/// errors, warnings and debug lines) and the named logs its parts write.
/// </summary>
internal static class ActivityLogger
{
    private const string LogName = "PeopleCounter";

    public static IMcLogger FileLogger(string logName)
    {
        return PluginLog.LogManager.GetLogger(logName);
    }

    public static void Error(Exception exception, string message)
    {
        PluginLog.LogManager?.GetLogger(LogName).LogException(exception, message);
    }

    public static void Warning(string message)
    {
        PluginLog.LogManager?.GetLogger(LogName).LogInfo(message);
    }

    public static void Debug(string message)
    {
        PluginLog.LogManager?.GetLogger(LogName).LogDebug(message);
    }
}
