using System.Net.Sockets;
using Gardalor.IpDevices.NetworkPorts;

// The LTV recorder's data port (the left-out NvrTypeRegistration.cs's class is partial for it): the TVT TD-2304SS-C
// type (MacroscopPlugin13) lists it. Its kind is the one the same port's other declaration (the out
// LegacyDeviceRegistration.cs's DataPortDescriptor, same name and comment keys) gives: Tcp.
internal partial class NvrTypeRegistration
{
    /// <summary>
    /// TCP port descriptor for recorder data; it is declared here but not placed in this
    /// registration's port list.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor LtvNvrDataPortDescriptor =
        new ExternalNetworkPortDescriptor(DefaultPortNames.NvrDataPort, DefaultPortNames.NvrDataPort, "LtvNvrDataPortName", "LtvNvrDataPortComment",
            NetworkPortType.Tcp, ProtocolType.Tcp);
}
