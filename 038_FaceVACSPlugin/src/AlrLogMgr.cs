/*
 * Sends exception, error and debug messages to one shared IMcLogger. LogMgr must be assigned
 * first, as PluginDefinition.Initialize does, or every call throws NullReferenceException.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Cognitec.FRsdk;
using Localization;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Windows;

namespace FaceVACSPlugin
{
    namespace Log
    {
        public static class AlrLogMgr
        {
            public static Gardalor.IMcLogger LogMgr;

            public static void LogException(System.Exception e, string info = "")
            {
                LogMgr.LogException(e, info);
            }

            public static void LogError(string info)
            {
                LogMgr.LogError(info);
            }

            public static void LogDebug(string info)
            {
                LogMgr.LogDebug(info);
            }
        }
    }
}
