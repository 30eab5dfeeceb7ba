/*
 * Static logging facade over two named loggers from the host log manager. One logger takes general
 * info, exceptions and errors; the other takes message traffic at debug level. Initialize must run
 * first, because the loggers start unset.
 */
using System;
using Newtonsoft.Json;
using Gardalor;
using ParsecPlugin.Parsec;

namespace ParsecPlugin
{
    static class ParsecLogger
    {
        private static IMcLogger _logger;
        private static IMcLogger _messagesLogger;

        public static void Initialize(IMcLogMgr logManager)
        {
            _logger = logManager.GetLogger("Parsec");
            _messagesLogger = logManager.GetLogger("ParsecMessages");
        }

        public static void LogInfo(string message)
        {
            _logger.LogInfo(message);
        }

        public static void LogException(Exception exception, string message)
        {
            // Exceptions are written through LogInfoException on the general logger.
            _logger.LogInfoException(exception, message);
        }

        public static void LogEventMessage(EventMessage eventMessage)
        {
            try
            {
                var json = JsonConvert.SerializeObject(eventMessage);
                _messagesLogger.LogDebug($"Event message: {json}");
            }
            catch (Exception ex)
            {
                // A serialization failure is reported on the general logger instead of being
                // thrown to the caller.
                LogException(ex, "Error while logging event");
            }
        }

        public static void LogMessage(string message)
        {
            _messagesLogger.LogDebug(message);
        }

        public static void LogError(string message)
        {
            _logger.LogError(message);
        }
    }
}
