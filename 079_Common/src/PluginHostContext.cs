/*
 * Holds static references to the host's app info, log manager and host factory, which
 * InitializeHost fills; they stay null until that call.
 */
using Gardalor;

// ReSharper disable CheckNamespace
public static class PluginHostContext
// ReSharper restore CheckNamespace
{
    public static IPluginAppInfo AppInfo { get; private set; }
    public static IMcLogMgr LogManager { get; private set; }
    public static IPluginHostFactory HostFactory { get; private set; }

    public static void InitializeHost(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        LogManager = host.GetLogManager();
        HostFactory = host.CreatePluginHostFabric();
    }
}
