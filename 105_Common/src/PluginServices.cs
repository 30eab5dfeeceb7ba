/*
 * Caches the host's app info and log manager statically; both stay null until SetUpServices runs.
 */
using Gardalor;

public static class PluginServices
{
    public static IPluginAppInfo AppInfo
    {
        get;
        private set;
    }

    public static IMcLogMgr LogManager
    {
        get;
        private set;
    }

    public static void SetUpServices(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        LogManager = host.GetLogManager();
    }
}
