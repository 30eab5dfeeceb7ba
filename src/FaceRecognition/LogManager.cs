/*
 * Holds the plugin-wide loggers that PluginDefinition.Initialize assigns. The wrappers forward to
 * LogMgr and do nothing while it is still null. ReplicationLogger has no wrapper and is read
 * directly.
 */
using Gardalor;

namespace FaceRecognition
{
    public static class LogManager
    {
        public static IMcLogger LogMgr;
        public static IMcLogger ReplicationLogger { get; internal set; }

        public static void LogException(System.Exception e, string info)
        {
            LogMgr?.LogException(e, info);
        }

        public static void LogError(string info)
        {
            LogMgr?.LogError(info);
        }

        public static void LogDebug(string info)
        {
            LogMgr?.LogDebug(info);
        }

        public static void LogInfo(string info)
        {
            LogMgr?.LogInfo(info);
        }
    }
}
