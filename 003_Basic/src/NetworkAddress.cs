/*
 * Enumerates the host's network interfaces, derives an IPv4 network address and a MAC string for
 * each usable address, and picks the local address whose leading bytes best match a target IP.
 * Both public lookups rebuild the interface list on every call through GetValidSubNetConfig and
 * score each entry with GetSameCharsCount. They differ only in whether they return the winning
 * entry's IP text or its MAC string. NetworkInterfaceInfo is the plain record carried between
 * these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Basic.Exceptions;

public static class NetworkInterfaceHelper
{
    [Obsolete(@"Говнокод, устарело")]
    private static NetworkInterfaceInfo[] GetValidSubNetConfig()
    {
        var subNetConfigsError = new List<NetworkInterfaceInfo>();
        var nics = NetworkInterface.GetAllNetworkInterfaces();

        foreach (NetworkInterface NIC in nics)
        {
            try
            {
                if (NIC.OperationalStatus == OperationalStatus.Up)
                {
                    var ipProperties = NIC.GetIPProperties();
                    foreach (UnicastIPAddressInformation address in ipProperties.UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 || address.Address == null || address.IPv4Mask == null)
                            continue;

                        byte[] ipAddressBytes = address.Address.GetAddressBytes();
                        byte[] ipMaskBytes = address.IPv4Mask.GetAddressBytes();

                        var subNetAddr = new byte[4];

                        for (int i = 0; i < ipAddressBytes.Length; i++)
                        {
                            subNetAddr[i] = (byte)(ipAddressBytes[i] & ipMaskBytes[i]);
                        }

                        // MAC bytes become uppercase two-digit hex pairs joined by colons, such as
                        // 00:1A:2B:3C:4D:5E, and the same string is repeated for each address of
                        // one interface.
                        string macAddress =
                            string.Join(@":",
                                        NIC.GetPhysicalAddress().GetAddressBytes().Select(z => z.ToString("X2")).
                                            ToArray());

                        var subNetConfig = new NetworkInterfaceInfo(new IPAddress(ipAddressBytes), new IPAddress(subNetAddr),
                                                            new IPAddress(ipMaskBytes), macAddress);

                        subNetConfigsError.Add(subNetConfig);
                    }
                }
            }
            catch (Exception ex)
            {

                LogFacade.LogExceptionMessage(ex, @"fdgfgfdggdfgfdfg");
            }
        }

        return subNetConfigsError.ToArray();

    }
    
    [Obsolete(@"Говнокод, устарело")]
    public static string GetBestMatchingAddress(string targetNetworkIpAddress)
    {
        var targetAddressBytes = System.Net.IPAddress.Parse(targetNetworkIpAddress).GetAddressBytes();

        var subNetConfigs = GetValidSubNetConfig();
        int maximumSameCharsCounter = 0;
        int maximumMatchedElementIndex = 0;
        for (int i = 0; i < subNetConfigs.Length; i++)
        {
            byte[] sourceIpBytes = subNetConfigs[i].Address.GetAddressBytes();
            int sameCharsCount = GetSameCharsCount(targetAddressBytes, sourceIpBytes);
            if (sameCharsCount > maximumSameCharsCounter)
            {
                maximumSameCharsCounter = sameCharsCount;
                maximumMatchedElementIndex = i;
            }
        }
        return subNetConfigs[maximumMatchedElementIndex].Address.ToString();
    }
    
    [Obsolete(@"Говнокод, устарело")]
    public static string GetBestMatchingName(string targetNetworkIpAddress)
    {
        // Makes the same selection as GetBestMatchingAddress, but returns the chosen entry's MAC
        // string instead of its IP.
        var targetAddressBytes = System.Net.IPAddress.Parse(targetNetworkIpAddress).GetAddressBytes();

        var subNetConfigs = GetValidSubNetConfig();
        int maximumSameCharsCounter = 0;
        int maximumMatchedElementIndex = 0;
        for (int i = 0; i < subNetConfigs.Length; i++)
        {
            byte[] sourceIpBytes = subNetConfigs[i].Address.GetAddressBytes();
            int sameCharsCount = GetSameCharsCount(targetAddressBytes, sourceIpBytes);
            if (sameCharsCount > maximumSameCharsCounter)
            {
                maximumSameCharsCounter = sameCharsCount;
                maximumMatchedElementIndex = i;
            }
        }
        return subNetConfigs[maximumMatchedElementIndex].MacAddress;
    }

    private static int GetSameCharsCount(byte[] first, byte[] second)
    {
        var counter = 0;

        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i])
            {
                break;
            }

            counter++;
        }

        return counter;
    }
}

/// <summary>
/// Описывает конфигурацию подсети: ipAdress, netAddress, netMask, macAddress
/// </summary>
public class NetworkInterfaceInfo
{
    public IPAddress Address, NetworkAddress, Mask;
    public string MacAddress;

    /// <summary>
    /// Stores the four values as given; the network address is computed by the caller from the
    /// address and mask, not here.
    /// </summary>
    public NetworkInterfaceInfo(IPAddress ipAddress, IPAddress netAddress, IPAddress netMask, string macAddress)
    {
        Address = ipAddress;
        NetworkAddress = netAddress;
        Mask = netMask;
       MacAddress = macAddress;
    }
}
