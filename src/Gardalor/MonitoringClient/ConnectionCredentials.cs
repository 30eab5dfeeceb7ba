/*
 * An immutable host-and-port pair for the monitoring server. GetDefaultCredentials builds a new
 * instance on every read, using the loopback address and port 8086, which is also the fallback
 * port when parsing a typed address.
 */
namespace Gardalor.MonitoringClient
{
    public class ConnectionCredentials
    {
        public string ServerIp { get; private set; }
        public int Port { get; private set; }

        private const string DefaultServerIp = "127.0.0.1";
        public const int DefaultServerPort = 8086;

        public static ConnectionCredentials GetDefaultCredentials => new ConnectionCredentials(DefaultServerIp, DefaultServerPort);

        public ConnectionCredentials(string serverIp, int port)
        {
            ServerIp = serverIp;
            Port = port;
        }
    }
}
