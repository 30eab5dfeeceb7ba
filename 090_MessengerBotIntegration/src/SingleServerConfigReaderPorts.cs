using Gardalor.ConfigProviding;

/// <summary>
/// The ports of this server (ChannelEventSubscriber opens its info channels on them), as 081's other version of the
/// server config cache (ServerConfigStorage.GetPortSettings) gives them: the server's port as the server reads it
/// (GetServerPort), the SSL port of this server's entry in the stored configuration (none: 0).
/// </summary>
internal static class SingleServerConfigReaderPorts
{
    public static Gardalor.ClientServer.PortSettings GetPortSettings(this ISingleServerConfigReader reader)
    {
        var server = reader.TryGetSingleServerConfig()?.Config?.GetServer(reader.TryGetServerId());
        return new Gardalor.ClientServer.PortSettings(reader.GetServerPort(), server != null ? server.SslPort : 0);
    }
}
