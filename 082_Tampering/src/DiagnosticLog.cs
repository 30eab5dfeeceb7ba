using System;

/// <summary>The analysts' diagnostic log: the server's error log.</summary>
internal static class DiagnosticLog
{
    public static void LogError(Exception exception, string message)
    {
        ErrorLogger.LogException(exception, message);
    }

    public static void Warn(string message)
    {
        ErrorLogger.Warning(message);
    }

    /// <summary>A diagnostic line (082's debug tools, 056's tracker library): the log's debug level.</summary>
    public static void Write(string message)
    {
        ErrorLogger.LogDebug(message);
    }
}
