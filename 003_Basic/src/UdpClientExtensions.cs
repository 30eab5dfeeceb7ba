using System.Net;
using System.Net.Sockets;
using Basic.Exceptions;

public static class UdpClientExtensions
{
    public static void Send(this UdpClient client, byte[] data, int dataLength, string hostname, int port)
    {
        // The host name is resolved on every call, and only the first returned address is used,
        // which may be IPv4 or IPv6.
        Send(client, data, 0, dataLength, new IPEndPoint(Dns.GetHostEntry(hostname).AddressList[0], port));
    }

    public static void Send(this UdpClient client, byte[] data, int dataLength, IPEndPoint ipEndPoint)
    {
        Send(client, data, 0, dataLength, ipEndPoint);
    }

    public static void Send(this UdpClient client, byte[] data, int dataLength)
    {
        Send(client, data, 0, dataLength);
    }

    public static void Send(this UdpClient client, byte[] data, int dataOffset, int dataLength)
    {
        // The destination comes from RemoteEndPoint, so the client must already be connected.
        Send(client, data, dataOffset, dataLength, (IPEndPoint)client.Client.RemoteEndPoint);
    }

    public static void Send(this UdpClient client, byte[] data, int dataOffset, int dataLength, IPEndPoint ipEndPoint)
    {
        if (Equals(ipEndPoint.Address, IPAddress.Broadcast) && (int)client.Client.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) == 0)
        {
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
        }

        var bytesSent = 0;
        // A zero length sends nothing. After a partial send, the remaining bytes go out in a
        // further datagram, and a return value below 1 raises UdpSendException.
        while (bytesSent < dataLength)
        {
            int result = client.Client.SendTo(data, dataOffset + bytesSent, dataLength - bytesSent, SocketFlags.None, ipEndPoint);

            if (result < 1)
                throw new UdpSendException(@"Невозможно отправить UDP-датаграмму");

            bytesSent += result;
        }
    }
}
