/*
 * Supplies the FTP default port, formats a host and port into an ftp URL, and holds a TCP port
 * descriptor for port 21.
 */
using System.Net.Sockets;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;

public static class FtpUrlHelper
{
	public const int DefaultPort = 21;

	public static string BuildFtpUrl(string host, int port = 21)
	{
		return string.Format("ftp://{0}:{1}", host, port);
	}
	public static readonly ExternalNetworkPortDescriptor FtpPortDescriptor = new ExternalNetworkPortDescriptor(21, 21, "FtpPortName", "FtpPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
}
