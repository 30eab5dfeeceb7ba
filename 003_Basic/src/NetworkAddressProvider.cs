/*
 * Collects the unicast addresses of network interfaces that are up, support multicast, and are
 * Ethernet or Wi-Fi. Both IPv4 and IPv6 addresses are included, because no address family is
 * filtered. Any exception is logged, and the addresses gathered before it are still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

public class NetworkAddressProvider
{
    /// <summary>
    /// Возвращает все возможные IP адреса адаптеров.
    /// </summary>
    /// <returns>Возможные IP адреса.</returns>
    public static IEnumerable<IPAddress> GetActiveNetworkIpAddresses()
    {
        var addresses = new List<IPAddress>();
        try
        {
            foreach (var netInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Loopback, tunnel and other interface types are left out by the type check below.
                if (netInterface.OperationalStatus == OperationalStatus.Up && netInterface.SupportsMulticast)
                {
                    if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet 
                        || netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        var properties = netInterface.GetIPProperties();

                        addresses.AddRange(properties.UnicastAddresses.Select(unicast => unicast.Address));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при получении адаптеров");
        }

        // The list is never null; it is empty when no interface matches.
        return addresses;
    }
}
