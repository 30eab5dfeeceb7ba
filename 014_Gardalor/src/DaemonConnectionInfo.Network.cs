/// <summary>
/// The platform services' network side: the machine's network adapters (095's NetworkAdapterService), as the server's
/// UPnP device reads and sets them.
/// </summary>
public partial class DaemonConnectionInfo
{
    private readonly INetworkAdapterService _networkService = new NetworkAdapterService();

    public INetworkAdapterService GetNetworkService()
    {
        return _networkService;
    }
}
