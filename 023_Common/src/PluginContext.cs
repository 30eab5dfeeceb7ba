/*
 * Holds the plugin host, app info and log manager in static fields. Initialize must run before
 * code that reads them, such as the default settings constructor.
 */
using Gardalor;

public static class PluginContext
{
    private static IMcLogMgr _logManager;
    public static IPluginAppInfo AppInfo;
    private static IPluginHost _host;

    public static IMcLogMgr LogManager
    {
        get { return _logManager; }
        set { _logManager = value; }
    }

    public static IPluginHost Host
    {
        get { return _host; }
        set { _host = value; }
    }

    public static void Initialize(IPluginHost pluginHost)
    {
        Host = pluginHost;
        AppInfo = pluginHost.GetAppInfo();
        LogManager = pluginHost.GetLogManager();
    }
}
