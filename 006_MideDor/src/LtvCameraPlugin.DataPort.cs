using Gardalor.IpDevices.NetworkPorts;

// The data port of the LTV plug-in (the left-out LtvCameraPlugin.cs's class is partial for it): the Satvision
// SVI type (MacroscopPlugin19) lists it and its service stream connects to it.
public partial class LtvCameraPlugin
{
    /// <summary>
    /// Public so that stream classes for the S series can refer to the same descriptor that is
    /// declared to the host.
    /// </summary>
    // Data port 9008 is used for both the internal and the external number over TCP. In this
    // file only the S series lists it among its external ports.
    public static readonly ExternalNetworkPortDescriptor
        DataPortDescriptor = new ExternalNetworkPortDescriptor(9008, 9008, "LTV_ICDMx_Exxx_DataPortName", "LTV_ICDMx_Exxx_DataPortComment", NetworkPortType.Tcp, System.Net.Sockets.ProtocolType.Tcp);
}
