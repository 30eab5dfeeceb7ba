/*
 * Supplies FTP defaults: port 21, a URL built from an address and port, and a TCP port descriptor
 * using port 21.
 */
using Gardalor.IpDevices.NetworkPorts;
using System.Net.Sockets;

public static class FtpHelper
{
    public const int DefaultFtpPort = 21;

    public static string BuildBaseUrl(string address, int port = DefaultFtpPort)
    {
        return $"ftp://{address}:{port}";
    }

    public static readonly ExternalNetworkPortDescriptor FtpPortDescriptor = new ExternalNetworkPortDescriptor(DefaultFtpPort, DefaultFtpPort, "FtpPortName", "FtpPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
}
