namespace Gardalor.Config
{
    /// <summary>A server of the configuration by its address and port (051's WindowPresenterService finds the Observer's server so).</summary>
    internal static class ServerAddressExtensions
    {
        /// <summary>null when no server of the configuration has that address and port.</summary>
        public static SecServer GetServer(this CommonConfig config, string address, int port)
        {
            foreach (SecServer server in config.Servers)
            {
                if (server.ServerNetworkInfo != null && string.Equals(server.Ip, address, System.StringComparison.OrdinalIgnoreCase) && server.Port == port)
                    return server;
            }
            return null;
        }
    }
}
