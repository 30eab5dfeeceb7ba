using System.Collections.Generic;

/// <summary>
/// The machine's network adapters: their settings now, and new settings for one of them (by service name, MAC
/// address or both).
/// </summary>
public interface INetworkAdapterService
{
    List<Gardalor.NetworkAdapterInfo> GetNetworkAdapters();

    void SetAdapterParameters(string serviceName, string macAddress, bool isDhcpEnabled, string[] ipAddresses, string[] ipSubnets, string[] defaultGateways, string[] dnsServers);
}
