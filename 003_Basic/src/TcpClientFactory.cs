/*
 * Creates unconnected IPv4 or IPv6 TcpClient instances with Nagle's algorithm off, buffers of at
 * least 64 KiB and equal send and receive timeouts.
 */
using System.Net.Sockets;

public static class TcpClientFactory
{
    /// <summary>
    /// Возвращает TCP-подключение со стандартными параметрами
    /// </summary>
    public static TcpClient CreateTcpClient(bool extendedTimeout = false, bool ipv6 = false)
    {
        var client = new TcpClient(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)
            {
                NoDelay = true,
            };
        if (client.ReceiveBufferSize < 65536)
            client.ReceiveBufferSize = 65536;
        if (client.SendBufferSize < 65536)
            client.SendBufferSize = 65536;

        // The default is 15000 ms, and extendedTimeout triples it to 45000 ms.
        var timeout = 15000;

        if (extendedTimeout)
            timeout *= 3;
        client.ReceiveTimeout = timeout;
        client.SendTimeout = timeout;

        return client;
    }
}
