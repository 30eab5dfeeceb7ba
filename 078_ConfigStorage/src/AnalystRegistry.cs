using Gardalor;

/// <summary>
/// The registrations of the plug-ins and the events they describe, as the configuration's REST resources read them:
/// the server's plug-in host (PluginFactory.GetDeviceRegistry()) and the server's event catalog.
/// </summary>
internal static class AnalystRegistry
{
    public static ServerPluginHost GetInstance()
    {
        return PluginFactory.GetDeviceRegistry();
    }

    /// <summary>The device types and analysts the plug-ins registered.</summary>
    public static ServerPluginHost GetRegisteredAnalysts()
    {
        return PluginFactory.GetDeviceRegistry();
    }

    /// <summary>The server's plug-in host, whose event descriptions the plate events' export reads (PlateEventStreamer).</summary>
    public static ServerPluginHost GetCurrent()
    {
        return PluginFactory.GetDeviceRegistry();
    }

    public static EventCatalog GetGlobalConfiguration()
    {
        return EventCatalog.GetServerConfig();
    }
}
