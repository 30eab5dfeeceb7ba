using System;
using Gardalor;

/// <summary>Writes a line to the log of the part it is about (LoggableBase), formatted by that part.</summary>
public static class LogService
{
    public static void Info(LoggableBase source, string info)
    {
        source.Logger.LogInfo(source.GetFormattedLogStr(info));
    }

    public static void Error(LoggableBase source, Exception exception, string info)
    {
        source.Logger.LogException(exception, source.GetFormattedLogStr(info));
    }

    /// <summary>The log of the plug-in the caller belongs to (the host's log manager; null before the plug-in starts).</summary>
    public static IMcLogMgr GetLoggerForAssembly()
    {
        return PluginServices.LogManager;
    }

    public static void Debug(LoggableBase source, Exception exception, string info)
    {
        source.Logger.LogDebugException(exception, source.GetFormattedLogStr(info));
    }
}
