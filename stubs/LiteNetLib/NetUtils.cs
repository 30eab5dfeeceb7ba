// Stand-in for LiteNetLib's NetUtils (the served LiteNetLib 2.1.5 has no net48 build): the machine's address and endpoints.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace LiteNetLib
{
    public enum LocalAddrType
    {
        IPv4 = 1,
        IPv6 = 2,
        All = IPv4 | IPv6
    }

    public static class NetUtils
    {
        /// <summary>
        /// The first address of the wanted family on an interface that is up (loopback last); empty when there is none.
        /// </summary>
        public static string GetLocalIp(LocalAddrType addrType)
        {
            string loopback = null;
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    continue;
                foreach (var unicast in adapter.GetIPProperties().UnicastAddresses)
                {
                    var address = unicast.Address;
                    var wanted = address.AddressFamily == AddressFamily.InterNetwork
                        ? (addrType & LocalAddrType.IPv4) != 0
                        : address.AddressFamily == AddressFamily.InterNetworkV6 && (addrType & LocalAddrType.IPv6) != 0;
                    if (!wanted)
                        continue;
                    if (!IPAddress.IsLoopback(address))
                        return address.ToString();
                    loopback = loopback ?? address.ToString();
                }
            }
            return loopback ?? string.Empty;
        }

        /// <summary>The endpoint of an address or host name (the host's first IPv4 address, else its first).</summary>
        public static IPEndPoint MakeEndPoint(string hostStr, int port)
        {
            if (!IPAddress.TryParse(hostStr, out var address))
            {
                var addresses = Dns.GetHostAddresses(hostStr);
                address = System.Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
            }
            return new IPEndPoint(address, port);
        }
    }
}
