/*
 * Lists the machine's non-loopback IPv4 addresses in three forms: every address, the first address
 * of each interface, and the subnet broadcast address of every address. Each list is built on its
 * first request by a Lazy in ExecutionAndPublication mode, so the scan runs once even when first
 * calls arrive concurrently. Every later call returns that same List instance, which does not
 * reflect interfaces that are added or changed afterwards.
 */
using Basic.Network;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

public static class IPAddressesHelper
{
    private static readonly Lazy<List<IPAddress>> BROADCAST_ADDRESSES =
        new Lazy<List<IPAddress>>(CreateBroadcastAddresses, LazyThreadSafetyMode.ExecutionAndPublication);
    private static readonly Lazy<List<IPAddress>> MULTICAST_ADDRESSES =
        new Lazy<List<IPAddress>>(CreateMulticastAddresses, LazyThreadSafetyMode.ExecutionAndPublication);
    private static readonly Lazy<List<IPAddress>> UNICAST_ADDRESSES =
        new Lazy<List<IPAddress>>(CreateUnicastAddresses, LazyThreadSafetyMode.ExecutionAndPublication);

    public static List<IPAddress> GetBroadcastAddresses()
    {
        return BROADCAST_ADDRESSES.Value;
    }

    public static List<IPAddress> GetMulticastAddresses()
    {
        return MULTICAST_ADDRESSES.Value;
    }

    public static List<IPAddress> GetUnicastAddresses()
    {
        return UNICAST_ADDRESSES.Value;
    }

    private static List<IPAddress> CreateMulticastAddresses()
    {
        return GetLocalInterfaceAddressesList(LocalInterfaceAddressType.Multicast);
    }

    private static List<IPAddress> CreateBroadcastAddresses()
    {
        return GetLocalInterfaceAddressesList(LocalInterfaceAddressType.Broadcast);
    }

    private static List<IPAddress> CreateUnicastAddresses()
    {
        return GetLocalInterfaceAddressesList(LocalInterfaceAddressType.Unicast);
    }

    /// <summary>
    /// Interfaces are not filtered by operational status, so adapters that are down also
    /// contribute. Broadcast adds one entry per IPv4 address, Multicast stops at an interface's
    /// first IPv4 address, and Unicast adds all of them.
    /// </summary>
    private static List<IPAddress> GetLocalInterfaceAddressesList(LocalInterfaceAddressType addressType)
    {
        List<IPAddress> result = new List<IPAddress>();
        foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                continue;
            foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
            {
                if (ip.Address.AddressFamily != AddressFamily.InterNetwork)
                    continue;
                if (addressType == LocalInterfaceAddressType.Broadcast)
                {
                    IPAddress broadcastAddress = CalculateBroadcastAddress(ip.Address, ip.IPv4Mask);
                    result.Add(broadcastAddress);
                    continue;
                }
                if (addressType == LocalInterfaceAddressType.Multicast)
                {
                    result.Add(ip.Address);
                    break;
                }
                if (addressType == LocalInterfaceAddressType.Unicast)
                {
                    result.Add(ip.Address);
                }
            }
        }
        return result;
    }

    private static IPAddress CalculateBroadcastAddress(IPAddress address, IPAddress subnetMask)
    {
        byte[] ipAdressBytes = address.GetAddressBytes();
        byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

        uint ipAddress = BitConverter.ToUInt32(ipAdressBytes, 0);
        uint subnet = BitConverter.ToUInt32(subnetMaskBytes, 0);

        return new IPAddress(ipAddress | ~subnet);
    }
}
