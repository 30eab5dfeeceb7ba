/*
 * Reads and changes network adapter settings through the WMI Win32_NetworkAdapterConfiguration
 * class, and lists interfaces through the .NET NetworkInterface API. Reading goes through every
 * WMI adapter instance, skips those whose ipEnabled is false, and copies selected properties into
 * NetworkAdapterInfo objects. Errors are logged and swallowed, so a partial or empty list can come
 * back. Writing first finds one enabled adapter by service name and/or MAC address, then calls WMI
 * methods on it to switch to DHCP or to apply static addresses, gateways and DNS servers. No state
 * is kept between calls, and each operation queries WMI again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using Gardalor;
using Gardalor.PlatformDependent.Network.Exceptions;

    internal class NetworkAdapterManager : INetworkAdapterManager
    {
        private const string CWmiQueryString = "Win32_NetworkAdapterConfiguration";

        private const string CWmiServiceName = "ServiceName";
        private const string CWmiMacAddress = "MACAddress";
        private const string CWmiDhcpEnabled = "DHCPEnabled";
        private const string CWmiDescription = "Description";
        private const string CWmiIpAddress = "IPAddress";
        private const string CWmiIpSubnet = "IPSubnet";
        private const string CWmiSubnetMask = "SubnetMask";
        private const string CWmiDefaultIpGateway = "DefaultIPGateway";
        private const string CWmiGatewayCostMetric = "GatewayCostMetric";
        private const string CWmiDnsHostName = "DNSHostName";
        private const string CWmiDnsServerSearchOrder = "DNSServerSearchOrder";
        private const string CWmiIpEnabled = "ipEnabled";
        private const string CWmiEnableStatic = "EnableStatic";
        private const string CWmiSetGateways = "SetGateways";
        private const string CWmiSetDnsServerSearchOrder = "SetDNSServerSearchOrder";
        private const string CWmiEnableDhcp = "EnableDHCP";

        /// <summary>
        /// An error on one adapter is logged and only that adapter is dropped. If the WMI query
        /// itself fails, the error is logged and the adapters collected up to that point are
        /// returned, possibly none.
        /// </summary>
        public List<NetworkAdapterInfo> GetNetworkAdapterConfiguration()
        {
            var result = new List<NetworkAdapterInfo>();

            try
            {
                using (var wmiClass = new ManagementClass(CWmiQueryString))
                using (var wmiNetCards = wmiClass.GetInstances())
                {
                    foreach (ManagementObject wmiNetCard in wmiNetCards.Cast<ManagementObject>())
                    {
                        NetworkAdapterInfo n = null;
                        try
                        { n = GetNetworkAdapterInfo(wmiNetCard); }
                        catch (Exception ex)
                        { AppLog.LogException(ex, "Произошли ошибки при чтении одного или более сетевых адаптеров"); }
                        if (n != null) result.Add(n);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.LogException(ex, "Произошла ошибка при получении конфигурации сетевых адаптеров");
            }

            return result;
        }

        /// <summary>
        /// Returns one entry per interface the OS reports, with the type given as its enum name and
        /// the speed passed through unchanged. If an exception occurs, the entries collected before
        /// it are returned.
        /// </summary>
        public IEnumerable<NetworkInterfaceInfo> GetNetworkInterfaces()
        {
            var result = new List<NetworkInterfaceInfo>();
            try
            {
                foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    string description = nic.Description;
                    string type = nic.NetworkInterfaceType.ToString();
                    long speed = nic.Speed;
                    
                    var item = new NetworkInterfaceInfo(description, type, speed);
                    result.Add(item);
                }
            }
            catch (Exception ex)
            {
                AppLog.LogException(ex, "Error while getting network interfaces");
            }
            return result;
        }

        /// <summary>
        /// Returns null for an adapter whose ipEnabled is false, and the caller takes null as skip.
        /// Array properties stay null when WMI supplies no value of that type.
        /// </summary>
        private static NetworkAdapterInfo GetNetworkAdapterInfo(ManagementObject wmiNetCard)
        {
            if (!IsNetworkAdapterEnabled(wmiNetCard))
                return null;

            // IsDhcpEnabled becomes false, not null, when the WMI value is missing or is not a
            // bool.
            var netCard = new NetworkAdapterInfo
            {
                IsDhcpEnabled = new bool?( wmiNetCard[CWmiDhcpEnabled] as bool? ?? false),
                Description = wmiNetCard[CWmiDescription] as string,
                ServiceName = wmiNetCard[CWmiServiceName] as string,
                MacAddress = wmiNetCard[CWmiMacAddress] as string,
                IpAddresses = wmiNetCard[CWmiIpAddress] as string[],
                IpSubnets = wmiNetCard[CWmiIpSubnet] as string[],
                DefaultIpGateways = wmiNetCard[CWmiDefaultIpGateway] as string[],
            };

            var dns = netCard;

            // DNS servers are copied only when a host name is present and the search order is a
            // string array; otherwise DnsServers keeps its default.
            if (wmiNetCard[CWmiDnsHostName] != null && wmiNetCard[CWmiDnsServerSearchOrder] is string[])
                dns.DnsServers = (string[])wmiNetCard[CWmiDnsServerSearchOrder];

            return dns;
        }

        /// <summary>
        /// A missing or non-bool ipEnabled counts as enabled; only an explicit false disables the
        /// adapter.
        /// </summary>
        private static bool IsNetworkAdapterEnabled(ManagementObject wmiNetCard)
        {
            var ipEnabled = wmiNetCard[CWmiIpEnabled];
            if (ipEnabled is bool && !((bool)ipEnabled)) return false;
            
            return true;
        }

        /// <summary>
        /// When both keys are given, both must match, ignoring case. When only one is given, that
        /// one alone decides. Adapters are scanned in WMI order and the first enabled match wins.
        /// For example, with serviceName "e1000" and an empty MAC, the first enabled adapter whose
        /// ServiceName is "E1000" is returned.
        /// </summary>
        private static ManagementObject GetNetworkAdapterObject(string serviceName, string macAddress)
        {
            using (var wmiClass = new ManagementClass(CWmiQueryString))
            using (var wmiNetCards = wmiClass.GetInstances())
            {
                foreach (ManagementObject wmiNetCard in wmiNetCards.Cast<ManagementObject>())
                {
                    if (!IsNetworkAdapterEnabled(wmiNetCard))
                        continue;

                    if (!String.IsNullOrEmpty(serviceName) && !String.IsNullOrEmpty(macAddress))
                    {
                        var adapterServiceName = wmiNetCard[CWmiServiceName] as string;
                        var adapterMacAddress = wmiNetCard[CWmiMacAddress] as string;
                        if (String.Compare(adapterServiceName, serviceName, StringComparison.InvariantCultureIgnoreCase) !=
                            0 ||
                            String.Compare(adapterMacAddress, macAddress, StringComparison.InvariantCultureIgnoreCase) !=
                            0)
                            continue;
                        return wmiNetCard;
                    }

                    if (!String.IsNullOrEmpty(serviceName))
                    {
                        if (String.Compare(wmiNetCard[CWmiServiceName] as string, serviceName,
                            StringComparison.InvariantCultureIgnoreCase) != 0)
                            continue;
                        return wmiNetCard;
                    }

                    if (!String.IsNullOrEmpty(macAddress))
                        if (String.Compare(wmiNetCard[CWmiMacAddress] as string, macAddress,
                            StringComparison.InvariantCultureIgnoreCase) == 0)
                            return wmiNetCard;
                }
            }

            // Reached when no enabled adapter matched, which always happens when both keys are
            // null or empty.
            throw new NetworkAdapterNotFoundException();
        }

        public void SetNetworkAdapterConfiguration(string serviceName, string macAddress, bool enableDhcp, string[] ipAddresses, string[] subnetMasks, string[] defaultGateways, string[] primaryDnsServers)
        {
            try
            {
                var wmiNetCard = GetNetworkAdapterObject(serviceName, macAddress);

                // In DHCP mode, EnableDHCP is called first, then SetDNSServerSearchOrder with a
                // null search order, which clears any static DNS list.
                if (enableDhcp)
                {
                    var setDns = wmiNetCard.GetMethodParameters(CWmiSetDnsServerSearchOrder);
                    setDns[CWmiDnsServerSearchOrder] = null;

                    wmiNetCard.InvokeMethod(CWmiEnableDhcp, null, null);
                    wmiNetCard.InvokeMethod(CWmiSetDnsServerSearchOrder, setDns, null);
                }
                else
                {
                    // In static mode the order is addresses and masks first, then gateways, then
                    // DNS. Masks pair with addresses by array position.
                    var setIp = wmiNetCard.GetMethodParameters(CWmiEnableStatic);
                    setIp[CWmiIpAddress] = ipAddresses;
                    setIp[CWmiSubnetMask] = subnetMasks;

                    wmiNetCard.InvokeMethod(CWmiEnableStatic, setIp, null);

                    var setGateways = wmiNetCard.GetMethodParameters(CWmiSetGateways);
                    setGateways[CWmiDefaultIpGateway] = defaultGateways;
                    // Each call passes a single cost metric of 1.
                    setGateways[CWmiGatewayCostMetric] = new[] { 1 };

                    wmiNetCard.InvokeMethod(CWmiSetGateways, setGateways, null);

                    var setDns = wmiNetCard.GetMethodParameters(CWmiSetDnsServerSearchOrder);
                    setDns[CWmiDnsServerSearchOrder] = primaryDnsServers;

                    wmiNetCard.InvokeMethod(CWmiSetDnsServerSearchOrder, setDns, null);
                }
            }
            catch (NetworkAdaptersServiceException)
            {
                // NetworkAdaptersServiceException instances pass through unchanged; any other
                // exception is wrapped in SetNetworkAdapterParametersException with the original
                // as the inner exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new SetNetworkAdapterParametersException("Не удалось установить параметры сетевого адаптера",
                    ex);
            }
        }
    }
