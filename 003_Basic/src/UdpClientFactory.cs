/*
 * Creates a UDP client for IPv4 or IPv6, sets its send and receive timeouts and minimum buffer
 * sizes, optionally enables address reuse, and binds it. If any step fails, including parsing
 * localAddress, the client is closed before the exception is rethrown.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;




public static class UdpClientFactory {
    public static UdpClient Create(string localAddress = null, int? port = default(int?), bool longTimeout = false, bool option = true, bool useIpv6 = false, bool reuseAddress = false) {
        AddressFamily family = useIpv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
        IPAddress anyAddress = useIpv6 ? IPAddress.IPv6Any : IPAddress.Any;
        UdpClient client = new UdpClient(family);
        try {
        int timeout = 15000;
        if (longTimeout) {
            // 15000 ms, or 45000 ms with longTimeout, for both send and receive.
            timeout *= 3;
        }
        client.Client.SendTimeout = timeout;
        client.Client.ReceiveTimeout = timeout;
        // Buffers are only raised to 64 KiB and are left as they are when the system default is
        // already larger.
        if (client.Client.ReceiveBufferSize < 65536) {
            client.Client.ReceiveBufferSize = 65536;
        }
        if (client.Client.SendBufferSize < 65536) {
            client.Client.SendBufferSize = 65536;
        }
        IPAddress bindAddress = string.IsNullOrEmpty(localAddress) ? anyAddress : IPAddress.Parse(localAddress);
        // Reuse is set before Bind, since it must be in place when the address is claimed.
        if (reuseAddress) {
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.ExclusiveAddressUse = false;
        }
        // localAddress is used only together with a port. Without a port, the socket binds to the
        // any address on port 0 and the system picks a free port.
        if (port.HasValue) {
            client.Client.Bind(new IPEndPoint(bindAddress, port.Value));
        } else {
            client.Client.Bind(new IPEndPoint(anyAddress, 0));
        }
        } catch {
            client.Close();
            throw;
        }
        return client;
    }
}
