/*
 * Keeps host-provided services in static properties. The properties stay null until
 * InitializeServices fills them from the given plugin host.
 */
using Gardalor;

public static class PluginServices
{
    public static IPluginAppInfo AppInfo { get; private set; }
    public static IMcLogMgr LogManager { get; private set; }
    public static IPluginHostFactory HostFactory { get; private set; }

    /// <summary>
    /// Must run before any code reads AppInfo, LogManager or HostFactory.
    /// </summary>
    public static void InitializeServices(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        LogManager = host.GetLogManager();
        HostFactory = host.CreatePluginHostFabric();
    }
}
