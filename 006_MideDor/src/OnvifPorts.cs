/*
 * Holds the single ONVIF port descriptor, a TCP entry built from 80 and 8999, which both camera
 * registrations add to their external port lists.
 */
using System.Net.Sockets;

using Gardalor.IpDevices.NetworkPorts;

/// <summary>
/// Сетевой порт ONVIF;
/// </summary>
internal static class OnvifPorts
{
    public const int OnvifPortNumber = 8999;

    public static readonly ExternalNetworkPortDescriptor OnvifPort = new ExternalNetworkPortDescriptor(80, OnvifPortNumber, "OnvifPort", "OnvifPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
}
