/*
 * Static logging helpers over two loggers. One takes plugin messages and exceptions, and the other
 * records received ProWatch events as JSON at debug level. Initialize must run before any other
 * call, because both logger fields start null.
 */
using System;
using Gardalor;
using TelreVan.ProWatchDataObjects;
using Newtonsoft.Json;

internal static class ProWatchLog
{
    private static IMcLogger _pluginLogger;
    private static IMcLogger _messageLogger;

    public static void Initialize(IMcLogMgr mgr)
    {
        _pluginLogger = mgr.GetLogger("ProWatch");
        _messageLogger = mgr.GetLogger("ProWatchMessages");
    }

    public static void LogInfo(string s)
    {
        _pluginLogger.LogInfo(s);
    }

    public static void LogException(Exception e, string s)
    {
        _pluginLogger.LogInfoException(e, s);
    }

    public static void LogProWatchEvent(PwEvent pwEvent, string messageHeader)
    {
        try
        {
            // A serialization failure goes to the plugin logger instead of escaping to the caller.
            var serializeObject = JsonConvert.SerializeObject(pwEvent);

            _messageLogger.LogDebug(messageHeader + Environment.NewLine + serializeObject);
        }
        catch (Exception exc)
        {
            LogException(exc, "Error while logging event");
        }
    }
}
