internal class ClientsInfoCollector
{
private readonly IConfigServiceHost _serverProvidingService;

public ClientsInfoCollector(IConfigServiceHost serverProvidingService)
{
if (serverProvidingService == null)
{
throw new System.ArgumentNullException("serverProvidingService");
}
_serverProvidingService = serverProvidingService;
}

public System.Collections.Generic.IEnumerable<Gardalor.ClientServer.RemoteClientControl.RemoteConnectionInfo> GetRemoteConnections()
{
// ToList runs the lazy registry query once, so the loop works on a snapshot of the channels.
System.Collections.Generic.List<ClientChannel> channels = System.Linq.Enumerable.ToList(GetClientChannels());
System.Collections.Generic.List<Gardalor.ClientServer.RemoteClientControl.RemoteConnectionInfo> result = new System.Collections.Generic.List<Gardalor.ClientServer.RemoteClientControl.RemoteConnectionInfo>();
foreach (ClientChannel channel in channels)
{
ClientData clientData = channel != null ? channel.ClientData : null;
// Clients with no client data, or with an empty monitor id, are left out of the result.
if (clientData != null && !(clientData.MonitorId == System.Guid.Empty))
{
Gardalor.ClientServer.RemoteClientControl.RemoteConnectionInfo connectionInfo = new Gardalor.ClientServer.RemoteClientControl.RemoteConnectionInfo(ResolveIpAddress(clientData.IpAddress), clientData.ComputerName, channel.UserName, channel.AuthInfo, channel.ProcssorId, clientData.MonitorId);
result.Add(connectionInfo);
}
}
return result;
}

private static System.Collections.Generic.IEnumerable<ClientChannel> GetClientChannels()
{
return System.Linq.Enumerable.Cast<ClientChannel>(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(ChannelRegistry.GetChannels(), (System.Collections.Generic.KeyValuePair<System.Guid, ChannelHolder> entry) =>
{
return entry.Value.GetChannel() is ClientChannel;
} ), (System.Collections.Generic.KeyValuePair<System.Guid, ChannelHolder> entry) =>
{
return entry.Value.GetChannel();
} ));
}

private string ResolveIpAddress(string ipAddress)
{
if (!(ipAddress == "127.0.0.1"))
{
return ipAddress;
}
string serverIp;
int serverPort;
System.Guid serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
// If the current server is not found in the config, the loopback address is kept.
if (!TryGetServerAddress(serverId, out serverIp, out serverPort))
{
return ipAddress;
}
return serverIp;
}

private Gardalor.Config.CommonConfig GetConfigFromBackup()
{
return _serverProvidingService.ConfigStorageService.GetConfig();
}

private bool TryGetServerAddress(System.Guid serverId, out string ip, out int port)
{
ip = string.Empty;
port = 0;
Gardalor.Config.SecServer server = GetConfigFromBackup().GetServer(serverId);
if (server == null)
{
return false;
}
ip = server.ServerNetworkInfo.Ip;
port = server.ServerNetworkInfo.Port;
return true;
}
}
