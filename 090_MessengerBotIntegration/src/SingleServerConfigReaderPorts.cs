using Gardalor.ConfigProviding;

/// <summary>
/// The ports of this server (ChannelEventSubscriber opens its info channels on them), as 081's other version of the
/// server config cache (ServerConfigStorage.GetPortSettings) reads them: this server's entry in the stored
/// configuration; with no entry, 8080 (no SSL port: 0, as ConfigStoragePlugin saves a server's state).
/// </summary>
internal static class SingleServerConfigReaderPorts
{
    public static Gardalor.ClientServer.PortSettings GetPortSettings(this ISingleServerConfigReader reader)
    {
        var server = reader.TryGetSingleServerConfig()?.Config?.GetServer(reader.TryGetServerId());
        return server == null ? new Gardalor.ClientServer.PortSettings(8080, 0) : new Gardalor.ClientServer.PortSettings(server.Port, server.SslPort);
    }
}
