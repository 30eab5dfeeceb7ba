/*
 * Supplies the RTSP default port, 554, both as a plain constant and as a shared TCP external-port
 * descriptor.
 */
using Gardalor.IpDevices.NetworkPorts;
using System.Net.Sockets;
public static class RtspPortDefaults
{
	public const int RtspPort = 554;

	public static readonly ExternalNetworkPortDescriptor RtspPortDescriptor = new ExternalNetworkPortDescriptor(554, 554, "RtspPortName", "RtspPortComment", (NetworkPortType)1, ProtocolType.Tcp);
}
