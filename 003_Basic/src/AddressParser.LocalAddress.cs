// 006's callers name this class AddressResolver too (SipStream, the Mobotix streams): one class under two names.
global using AddressResolver = AddressParser;
using System.Net;
using System.Net.Sockets;

public static partial class AddressParser
{
    /// <summary>
    /// The local IPv4 address the system routes to the given host from (SipStream puts it in its SIP Via/Contact headers
    /// and the SDP): a UDP socket connected to it (nothing is sent) names its local end.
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
