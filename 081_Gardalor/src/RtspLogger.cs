/*
 * Routes RTSP messages to two named loggers, each created on first use with thread-safe
 * initialization.
 */
using System;
using Gardalor;

/// <summary>
/// Utility class to log RTSP errors.
/// </summary>
internal static class RtspLogger
{   
   private static readonly Lazy<IMcLogger> DebugLogger = new Lazy<IMcLogger>(() => LoggerFactory.GetLogger("DebugRtsp"), true);
   private static readonly Lazy<IMcLogger> ErrorLogger = new Lazy<IMcLogger>(() => LoggerFactory.GetLogger("ErrorRtsp"), true);

   public static void LogDebug(string message)
   {
      DebugLogger.Value.LogDebug(message);
   }

   /// <summary>
   /// Info messages share the debug logger.
   /// </summary>
   public static void LogInfo(string message)
   {
      DebugLogger.Value.LogInfo(message);
    }

    /// <summary>
    /// Exceptions are logged at info level on the error logger, with the message and the exception
    /// text on separate lines.
    /// </summary>
    public static void LogException(Exception exception, string message)
    {
       ErrorLogger.Value.LogInfo($"Exception: {message}\r\n{exception}");
    }

    public static void LogDebugException(Exception exception, string message)
    {
       ErrorLogger.Value.LogDebug($"DebugException: {message}\r\n{exception}");
    }
}
