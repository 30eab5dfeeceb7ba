using System;

/// <summary>
/// The log calls of the RTSP request worker and session handler, written through RtspLogger (DebugRtsp / ErrorRtsp).
/// </summary>
internal static class RtspLog
{
    public static void Debug(string message)
    {
        RtspLogger.LogDebug(message);
    }

    public static void Info(string message)
    {
        RtspLogger.LogInfo(message);
    }

    public static void Warning(Exception exception, string message)
    {
        RtspLogger.LogDebugException(exception, message);
    }

    public static void Error(Exception exception, string message)
    {
        RtspLogger.LogException(exception, message);
    }
}
