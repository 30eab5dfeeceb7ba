using System.Collections.Generic;
using System.Linq;
using System.Management;
using System;

/// <summary>
/// Reads and writes Win32_NetworkAdapterConfiguration through WMI. Adapters are chosen by service
/// name, by MAC address, or by both.
/// </summary>
class NetworkAdapterService : INetworkAdapterService
{
    private const string WmiClassName = "Win32_NetworkAdapterConfiguration";
    private const string ServiceNameProperty = "ServiceName";
    private const string MacAddressProperty = "MACAddress";
    private const string DhcpEnabledProperty = "DHCPEnabled";
    private const string DescriptionProperty = "Description";
    private const string IpAddressProperty = "IPAddress";
    private const string IpSubnetProperty = "IPSubnet";
    private const string SubnetMaskParameter = "SubnetMask";
    private const string DefaultIpGatewayProperty = "DefaultIPGateway";
    private const string GatewayCostMetricParameter = "GatewayCostMetric";
    private const string DnsHostNameProperty = "DNSHostName";
    private const string DnsServerSearchOrderProperty = "DNSServerSearchOrder";
    /// <summary>
    /// WMI ignores case in property names, so this spelling reads the same property as IPEnabled.
    /// </summary>
    private const string IpEnabledProperty = "ipEnabled";
    private const string EnableStaticMethod = "EnableStatic";
    private const string SetGatewaysMethod = "SetGateways";
    private const string SetDnsServerSearchOrderMethod = "SetDNSServerSearchOrder";
    private const string EnableDhcpMethod = "EnableDHCP";

    /// <summary>
    /// Создает список информации адаптеров на основе полученных из WMI данных
    /// </summary>
    /// <returns></returns>
    public List<Gardalor.NetworkAdapterInfo> GetNetworkAdapters()
    {
        // Never returns null. If the whole enumeration fails, the error is only logged and the
        // adapters gathered so far are returned, possibly none.
        List<Gardalor.NetworkAdapterInfo> result = new List<Gardalor.NetworkAdapterInfo>();
        try
        {
            using (ManagementClass wmiClass = new ManagementClass(WmiClassName))
            using (ManagementObjectCollection instances = wmiClass.GetInstances())
                foreach (ManagementObject instance in instances.Cast<ManagementObject>())
                {
                    Gardalor.NetworkAdapterInfo networkAdapterSettingsClass = null;
                    // A failure on one adapter is logged and that adapter is skipped, so the rest
                    // are still listed.
                    try
                    {
                        networkAdapterSettingsClass = CreateAdapterInfo(instance);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger.LogError(ex, "Произошли ошибки при чтении одного или более сетевых адаптеров");
                    }
                    // Null means IP is disabled on the adapter or reading it failed; such adapters
                    // are left out.
                    if (networkAdapterSettingsClass != null)
                        result.Add(networkAdapterSettingsClass);
                }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Произошла ошибка при получении конфигурации сетевых адаптеров");
        }
        return result;
    }

    private static Gardalor.NetworkAdapterInfo CreateAdapterInfo(ManagementObject instance)
    {
        if (!IsIpEnabled(instance))
            return null;
        // A missing or non-bool DHCPEnabled counts as false. Array properties stay null when WMI
        // reports no value.
        Gardalor.NetworkAdapterInfo result = new Gardalor.NetworkAdapterInfo() {
            IsDhcpEnabled = (instance[DhcpEnabledProperty] as bool?) ?? false,
            Description = instance[DescriptionProperty] as string,
            ServiceName = instance[ServiceNameProperty] as string,
            MacAddress = instance[MacAddressProperty] as string,
            IpAddresses = instance[IpAddressProperty] as string[],
            IpSubnets = instance[IpSubnetProperty] as string[],
            DefaultIpGateways = instance[DefaultIpGatewayProperty] as string[]
        };
        // DNS servers are read only when a host name is also present; otherwise DnsServers keeps
        // its default.
        if (instance[DnsHostNameProperty] != null && instance[DnsServerSearchOrderProperty] is string[])
        {
            result.DnsServers = (string[])instance[DnsServerSearchOrderProperty];
        }
        return result;
    }

    /// <summary>
    /// Определяет включен ли протокол IP в данном сетевом адаптере
    /// </summary>
    /// <param name="managementObject">Элемент WMI</param>
    /// <returns></returns>
    private static bool IsIpEnabled(ManagementObject managementObject)
    {
        object ipEnabled = managementObject[IpEnabledProperty];
        // Only an explicit false excludes an adapter; null or a non-bool value counts as enabled.
        if (ipEnabled is bool && !((bool)ipEnabled))
            return false;
        return true;
    }

    /// <summary>
    /// With both keys given, both must match; with one, only that key is compared; case is ignored.
    /// With both empty nothing matches. Throws NetworkAdapterNotFoundException when no IP-enabled
    /// adapter matches.
    /// </summary>
    private static ManagementObject FindAdapter(string serviceName, string macAddress)
    {
        using (ManagementClass wmiClass = new ManagementClass(WmiClassName))
        using (ManagementObjectCollection instances = wmiClass.GetInstances())
            foreach (ManagementObject instance in instances.Cast<ManagementObject>())
            {
                if (IsIpEnabled(instance))
                {
                    if (!string.IsNullOrEmpty(serviceName) && !string.IsNullOrEmpty(macAddress))
                    {
                        string instanceServiceName = instance[ServiceNameProperty] as string;
                        string instanceMacAddress = instance[MacAddressProperty] as string;
                        bool serviceNameEquals = string.Compare(instanceServiceName, serviceName, StringComparison.InvariantCultureIgnoreCase) == 0;
                        bool macAddressEquals = string.Compare(instanceMacAddress, macAddress, StringComparison.InvariantCultureIgnoreCase) == 0;
                        if (!serviceNameEquals || !macAddressEquals)
                            continue;
                        return instance;
                    }
                    if (!string.IsNullOrEmpty(serviceName))
                    {
                        if (string.Compare(instance[ServiceNameProperty] as string, serviceName, StringComparison.InvariantCultureIgnoreCase) != 0)
                            continue;
                        return instance;
                    }
                    if (!string.IsNullOrEmpty(macAddress))
                    {
                        if (string.Compare(instance[MacAddressProperty] as string, macAddress, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return instance;
                        }
                    }
                }
            }
        throw new Gardalor.PlatformDependent.Network.Exceptions.NetworkAdapterNotFoundException();
    }

    /// <summary>
    /// Устанавливает новые настройки
    /// </summary>
    public void SetAdapterParameters(string serviceName, string macAddress, bool isDhcpEnabled, string[] ipAddresses, string[] ipSubnets, string[] defaultGateways, string[] dnsServers)
    {
        try
        {
            ManagementObject managementObject =
                FindAdapter(serviceName, macAddress);
            // With DHCP on, the address, mask, gateway and DNS arrays are not used.
            if (isDhcpEnabled)
            {
                managementObject.InvokeMethod(EnableDhcpMethod, null, null);
                var dnsParameters = managementObject.GetMethodParameters(SetDnsServerSearchOrderMethod);
                dnsParameters[DnsServerSearchOrderProperty] = null;
                managementObject.InvokeMethod(SetDnsServerSearchOrderMethod, dnsParameters, null);
            }
            else
            {
                // Static setup runs in this order: addresses with masks, then gateways, then DNS.
                // ipAddresses and ipSubnets are paired by position.
                var parameters = managementObject.GetMethodParameters(EnableStaticMethod);
                parameters[IpAddressProperty] = ipAddresses;
                parameters[SubnetMaskParameter] = ipSubnets;
                managementObject.InvokeMethod(EnableStaticMethod, parameters, null);

                parameters = managementObject.GetMethodParameters(SetGatewaysMethod);
                parameters[DefaultIpGatewayProperty] = defaultGateways;
                // A single cost metric of 1 is sent whatever the number of gateways.
                parameters[GatewayCostMetricParameter] = new[] { 1 };
                managementObject.InvokeMethod(SetGatewaysMethod, parameters, null);

                parameters = managementObject.GetMethodParameters(SetDnsServerSearchOrderMethod);
                parameters[DnsServerSearchOrderProperty] = dnsServers;
                managementObject.InvokeMethod(SetDnsServerSearchOrderMethod, parameters, null);
            }
        }
        catch (Gardalor.PlatformDependent.Network.Exceptions.NetworkAdaptersServiceException)
        {
            // Service exceptions pass through unwrapped; any other failure is wrapped in
            // SetNetworkAdapterParametersException.
            throw;
        }
        catch (Exception ex)
        {
            throw new Gardalor.PlatformDependent.Network.Exceptions.SetNetworkAdapterParametersException("Не удалось установить параметры сетевого адаптера", ex);
        }
    }
}
