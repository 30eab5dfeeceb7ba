/*
 * Holds the host's log manager and app info; both stay null until Initialize runs with the plugin
 * host.
 */
using Gardalor;

//Хелперы и плагин
public static class PluginContext
{
    public static IMcLogMgr LogManager { get; private set; }
    public static IPluginAppInfo AppInfo { get; private set; }

    public static void Initialize(IPluginHost host)
    {
        LogManager = host.GetLogManager();
        AppInfo = host.GetAppInfo();
    }
}
