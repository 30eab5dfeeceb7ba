using Gardalor;
using Gardalor.ConfigProviding;

/// <summary>
/// The platform service that gives the address this server answers its web requests at (FrameSnapshotService asks
/// this server's own "mobile" request for a face event's frame).
/// </summary>
internal interface IDaemonService : IService
{
    DaemonAddressSettings GetSettings();
}

/// <summary>The port this server's web requests are answered on.</summary>
internal class DaemonAddressSettings
{
    private readonly int _port;

    public DaemonAddressSettings(int port)
    {
        _port = port;
    }

    /// <summary>The server's web address on the given host.</summary>
    public string GetDaemonAddress(string host)
    {
        return $"http://{host}:{_port}";
    }
}

/// <summary>
/// This server's port as its entry in the stored configuration gives it; with no entry, 8080 (as the server's own
/// port lookup falls back to).
/// </summary>
internal class DaemonService : IDaemonService
{
    private readonly ISingleServerConfigReader _singleServerConfigReader;

    public DaemonService(ISingleServerConfigReader singleServerConfigReader)
    {
        _singleServerConfigReader = singleServerConfigReader;
    }

    public DaemonAddressSettings GetSettings()
    {
        var server = _singleServerConfigReader.TryGetSingleServerConfig()?.Config?.GetServer(_singleServerConfigReader.TryGetServerId());
        return new DaemonAddressSettings(server != null ? server.ServerNetworkInfo.Port : 8080);
    }
}
