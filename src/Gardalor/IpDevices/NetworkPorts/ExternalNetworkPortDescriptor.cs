using System.Net.Sockets;

namespace Gardalor.IpDevices.NetworkPorts
{
    /// <summary>
    /// A network port a device type is reached on, as the device type registers it: the key its value is kept
    /// under in a channel's ExternalNetworkPortStorage, the default value, the localization keys of its name and
    /// comment, its kind and protocol.
    /// </summary>
    public class ExternalNetworkPortDescriptor
    {
        public ExternalNetworkPortDescriptor(int portKey, int defaultPortValue, string nameKey, string commentKey,
            NetworkPortType portType, ProtocolType protocolType)
        {
            PortKey = portKey;
            DefaultPortValue = defaultPortValue;
            NameKey = nameKey;
            CommentKey = commentKey;
            PortType = portType;
            ProtocolType = protocolType;
        }

        public int PortKey { get; }

        public int DefaultPortValue { get; }

        public string NameKey { get; }

        public string CommentKey { get; }

        public NetworkPortType PortType { get; }

        public ProtocolType ProtocolType { get; }
    }

    /// <summary>The kind of a device's network port.</summary>
    public enum NetworkPortType
    {
        Tcp = 1,
        Main = 1,
        /// <summary>The port an alarm (detection) channel polls, as the Modbus units' port.</summary>
        Detection = 2,
        /// <summary>MbkLightPlugin's name of its detection connection's port.</summary>
        Media = Detection,
        /// <summary>A port only the device's sub streams use (006 AmatekPlugin's ONVIF port, which its alarm stream asks); nothing
        /// reads it or fixes its number.</summary>
        OnlyForSubStreams = 3,
        /// <summary>A device's control (PTZ command) port (006 IdisCameraPlugin's 8016).</summary>
        Control = 4,
        /// <summary>006 OnvifPlugin's ONVIF port (80); nothing reads it or fixes its number.</summary>
        Default = 5,
        /// <summary>A listening TCP port (006 ElexPlugin's detection port 34567); nothing reads it or fixes its number.</summary>
        ListenTcp = 6,
        /// <summary>A device's RTSP port (006 MicroDigital NetworkCameraPlugin's RtspServer, 554, by default 5445); nothing reads it or fixes its number.</summary>
        Rtsp = 7,
        /// <summary>A port a device's master connection goes out on (006 MacroscopPlugin26's J2000 control and Caldabex
        /// detection ports); nothing reads it or fixes its number.</summary>
        Output = 8,
        // The ERD's SNMP port (006 CameraDevicePlugin.cs, SnmpPortDefinitions): a UDP port the firewall blocks unless listened; nothing reads it.
        ListenedFirewallBlocked = 9,
        // The CaldaBex detection port's kind (006 CaldabexPlugin.cs); nothing reads it.
        UdpClient = 10,
        /// <summary>The GarvoLix types' (006 CameraDevicePlugin3.cs) name of a device's control port.</summary>
        ControlConnection = Control,
    }
}
