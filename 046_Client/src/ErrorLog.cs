using System;

/// <summary>The motion blur client's errors (MaskRequester), written to the client's error logger.</summary>
internal static partial class ErrorLog
{
    public static void LogException(Exception ex, string message)
    {
        ErrorLogger.LogException(ex, message);
    }
}
