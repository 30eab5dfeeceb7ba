using System;
using Gardalor;

namespace SymeZo
{
    /// <summary>
    /// The gateway's logs: the application's log ("SymeZo") and the logs its parts name, kept by the program's
    /// logger factory. Deep logging (the HLS playlists written out in full) follows the debug switch.
    /// </summary>
    public static class Logging
    {
        public static bool IsDeepLogEnabled()
        {
            return LogSettings.IsDebugEnabled;
        }

        public static IMcLogger GetLogger(string name)
        {
            return LoggerFactory.GetLogger(name);
        }

        public static void LogException(Exception exception, string message)
        {
            Logger.GetAppLogger().LogException(exception, message);
        }

        public static void LogInfo(string message)
        {
            Logger.GetAppLogger().LogInfo(message);
        }
    }

    /// <summary>The gateway's application log and the named logs.</summary>
    public static class Logger
    {
        public static IMcLogger GetAppLogger()
        {
            return LoggerFactory.GetLogger("SymeZo");
        }

        public static IMcLogger GetLogger(string name)
        {
            return LoggerFactory.GetLogger(name);
        }

        public static void Warn(string message)
        {
            GetAppLogger().LogInfo(message);
        }

        public static void Error(Exception exception, string message)
        {
            GetAppLogger().LogException(exception, message);
        }
    }

    /// <summary>The application log as the gateway's configuration and channel parts write to it.</summary>
    public static class LogManager
    {
        public static IMcLogger GetCurrentClassLogger(string name)
        {
            return LoggerFactory.GetLogger(name);
        }

        public static void LogEr(Exception exception, string message)
        {
            Logger.GetAppLogger().LogException(exception, message);
        }

        public static void LogEr(string message)
        {
            Logger.GetAppLogger().LogError(message);
        }
    }

    /// <summary>The application log as the HLS segmenter's native callbacks report to it.</summary>
    public static class MainLoggerService
    {
        public static void AddException(Exception exception, string message)
        {
            Logger.GetAppLogger().LogException(exception, message);
        }
    }

    /// <summary>The levels the gateway's start writes at, over the logs' own.</summary>
    public static class McLoggerExtensions
    {
        public static void LogFatalString(this IMcLogger logger, string message)
        {
            logger.LogError(message);
        }

        public static void LogCriticalError(this IMcLogger logger, Exception exception, string message)
        {
            logger.LogException(exception, message);
        }
    }

    /// <summary>Errors a request ends in, written to the application log.</summary>
    public static class ErrorHandler
    {
        public static void RegisterError(Exception exception, string message)
        {
            Logger.GetAppLogger().LogException(exception, message);
        }
    }
}
