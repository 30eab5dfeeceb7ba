/*
 * Holds static references to the host's log manager and plugin host factory, set only through
 * ConfigureHost; both stay null until that call.
 */
using Gardalor;

public static class PluginServices
{
    private static IMcLogMgr _logManager;

    public static IMcLogMgr LogManager
    {
        get { return _logManager; }
        private set
        {
            _logManager = value;
        }
    }

    private static IPluginHostFactory _hostFactory;

    public static IPluginHostFactory HostFactory
    {
        get { return _hostFactory; }
        private set { _hostFactory = value; }
    }

    /// <summary>
    /// A second call replaces both references with those from the new host.
    /// </summary>
    internal static void ConfigureHost(IPluginHost host)
    {
        LogManager = host.GetLogManager();
        HostFactory = host.CreatePluginHostFabric();
    }
}
