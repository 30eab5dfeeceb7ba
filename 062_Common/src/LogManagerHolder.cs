/*
 * Stores the plugin host's log manager in a static property.
 */
using Gardalor;

using System.Windows;

public static class LogManagerHolder
{

    /// <summary>
    /// Null until InitializeLogManager is called.
    /// </summary>
    public static IMcLogMgr LogManager { get; private set; }

    public static void InitializeLogManager(IPluginHost a)
        => LogManager = a.GetLogManager();
}
