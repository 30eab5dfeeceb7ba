/// <summary>
/// Keeps the host's log manager and plugin host factory in static properties for the whole
/// assembly; Configure fills both from the host, and before it runs both read null.
/// </summary>
public static class HostServices
{
private static Gardalor.IMcLogMgr _logManager;
public static Gardalor.IMcLogMgr LogManager { get { return _logManager; } private set { _logManager = value; } }

private static Gardalor.IPluginHostFactory _pluginHostFactory;
public static Gardalor.IPluginHostFactory PluginHostFactory { get { return _pluginHostFactory; } private set { _pluginHostFactory = value; } }

internal static void Configure(Gardalor.IPluginHost host)
{
LogManager = host.GetLogManager();
PluginHostFactory = host.CreatePluginHostFabric();
}
}
