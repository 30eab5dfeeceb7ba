using System.Net.Sockets;
using Gardalor.IpDevices.NetworkPorts;

/// <summary>
/// The network port most device types register: the device's HTTP port, which its drivers' CGI, ONVIF and web
/// requests go to (read from a channel's ExternalNetworkPortStorage under key 80). Its name and comment are the
/// localization's HttpPortName/HttpPortComment.
/// </summary>
public static class NetworkPortCatalog
{
    public const int HttpPort = 80;

    public static readonly ExternalNetworkPortDescriptor DefaultPortDescriptor =
        new ExternalNetworkPortDescriptor(HttpPort, HttpPort, "HttpPortName", "HttpPortComment", NetworkPortType.Main, ProtocolType.Tcp);

    // The Melnonex clones' TCP port (006 BergerPlugin.cs registers it for its BG-IP4X as NetworkPortDescriptors.
    // TcpPortDescriptor): 37777, named as the Melnonex plug-ins register it (DeviceRegistrationPlugin, CameraDevicePlugin).
    public static readonly ExternalNetworkPortDescriptor TcpPortDescriptor =
        new ExternalNetworkPortDescriptor(37777, 37777, "MelnonexTcpPortName", "MelnonexTcpPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
    // TFortis TELEPORT (TFortisPlugin): the device's RTSP port, which its streams (LiveFrameSubStream) play on.
    public static readonly ExternalNetworkPortDescriptor TcpPort = RtspPortDefaults.RtspPortDescriptor;
}
