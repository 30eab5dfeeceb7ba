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
}
