using System;

namespace Gardalor
{
    /// <summary>
    /// A network adapter of the machine as the network adapter service reads it (its addresses as they are now), and
    /// the settings a client asks to give it (the Conf* addresses, applied when DHCP is off).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class NetworkAdapterInfo
    {
        public string ServiceName { get; set; }

        public string MacAddress { get; set; }

        public string Description { get; set; }

        public bool? IsDhcpEnabled { get; set; }

        public string[] IpAddresses { get; set; }

        public string[] IpSubnets { get; set; }

        public string[] DefaultIpGateways { get; set; }

        public string[] DnsServers { get; set; }

        public string[] ConfIpAddresses { get; set; }

        public string[] ConfIpSubnets { get; set; }

        public string[] ConfDefaultIpGateways { get; set; }

        public string[] ConfDnsServers { get; set; }
    }
}
