/*
 * Static pass-through to a shared logger that swallows every exception from the call, so logging
 * cannot fail its callers.
 */
using System;
using Gardalor;

namespace OrionPlugin
{
    public static class AlrLogMgr
    {
        /// <summary>
        /// Set in OrionPluginDefinition.Initialize; while it is null, each call throws inside the
        /// try and the message is dropped.
        /// </summary>
        public static IMcLogger LogMgr;

        public static void LogError(string info)
        {
            try
            {
                LogMgr.LogError(info);
            }
            catch (Exception)
            {
            }
        }
        public static void LogDebug(string info)
        {
            try
            {
                LogMgr.LogDebug(info);
            }
            catch (Exception)
            {
            }
        }
        public static void LogInfo(string info)
        {
            try
            {
                LogMgr.LogInfo(info);
            }
            catch (Exception)
            {
            }
        }
    }
}
