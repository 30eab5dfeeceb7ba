using System.Net;
using System.Net.Sockets;

/// <summary>
/// The local address a camera is reached from (SipStream puts it in its SIP Via/Contact headers and the SDP).
/// </summary>
public static class AddressResolver
{
    /// <summary>
    /// The local IPv4 address the system routes to the given host from: a UDP socket connected to it (nothing is sent)
    /// names its local end.
    /// </summary>
    public static string GetLocalIPv4Address(string remoteAddress)
    {
        using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            socket.Connect(IPAddress.Parse(remoteAddress), 9);
            return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
        }
    }
}
