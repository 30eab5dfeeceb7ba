using System.Net.Sockets;
using Gardalor.Frozen.ConfigStorage;

/// <summary>
/// The registry of the server's plug-ins (ServerPluginHost) as it is configured with what the
/// plug-ins read through the host.
/// </summary>
public interface IDeviceRegistry
{
    void SetPluginConfigDataService(IPluginConfigDataService dataService);

    void SetPluginSettings(IPluginSettings settings);

    /// <summary>The registered device types by device type id.</summary>
    System.Collections.Generic.Dictionary<System.Guid, Gardalor.IpDevices.Registration.DevType_RegInfo> DevTypes { get; }

    /// <summary>The registered media streams by device type id and stream format.</summary>
    System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.Dictionary<Gardalor.Config.VideoStreamFormats, Gardalor.IpDevices.Registration.MediaStream_RegInfo>> RtfrReferences { get; }
}

/// <summary>
/// The push subsystem: the streams cameras push to the server, handed to the channel that reads them
/// by the channel's id (081's PushSubsystem).
/// </summary>
public interface IPluginSettings
{
    /// <summary>The socket the channel's pushed stream arrives on.</summary>
    Socket GetFakeDataStream(string channelId, int streamIndex);

    void CleanupFakeDataStream(Socket socket);
}

/// <summary>
/// Gives the server's plug-ins the configuration data service and the push subsystem at the server's
/// construction.
/// </summary>
public class PluginConfigurator
{
    private readonly IDeviceRegistry _registry;

    public PluginConfigurator(IDeviceRegistry registry)
    {
        _registry = registry;
    }

    public void Configure(IPluginConfigDataService dataService, IPluginSettings settings)
    {
        _registry.SetPluginConfigDataService(dataService);
        _registry.SetPluginSettings(settings);
    }
}
