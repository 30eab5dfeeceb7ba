using System;
using Gardalor;

/// <summary>
/// The tracker's error log ("ErrorTrackerServer"), set by the server plug-in when it is loaded; until then nothing is
/// written.
/// </summary>
public static class LoggerStore
{
    public static IMcLogger Logger { get; set; }

    public static void Log(string message)
    {
        var logger = Logger;
        if (logger != null)
            logger.LogError(message);
    }

    public static void Write(Exception ex, string message)
    {
        var logger = Logger;
        if (logger != null)
            logger.LogException(ex, message);
    }
}
