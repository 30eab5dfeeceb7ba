/*
 * Static holder for the log manager and plugin host factory shared across the plugin; both read
 * null until Configure, called from PeopleCountingPlugin.Initialize, fetches them from the host,
 * and a later call replaces them.
 */
using System.Runtime.CompilerServices;
using Gardalor;

public static class PluginContext
{
    private static IMcLogMgr _logManager;

    private static IPluginHostFactory _hostFactory;

    public static IMcLogMgr LogManager
    {
        get => _logManager;
        private set => _logManager = value;
    }

    public static IPluginHostFactory HostFactory
    {
        get => _hostFactory;
        private set => _hostFactory = value;
    }

    internal static void Configure(IPluginHost host)
    {
        LogManager = host.GetLogManager();
        HostFactory = host.CreatePluginHostFabric();
    }
}
