/*
 * Discovers network devices over UPnP and SSDP and reports each acceptable one through
 * RaiseDeviceFound. StartSearch wires up to three sources: a UPnP control point that calls
 * HandleIntelDevice, an IUpnpDiscovery implementation loaded from Basic.Windows.dll that calls
 * HandleBrirarelDevice, and, only on IPv6-only hosts, one SsdpDeviceLocator per active address
 * that feeds HandleSsdpDevice. Every source passes its fields through IsSuitableDevice, which
 * drops gateways, printers, lights and other known false matches. StopSearch removes the
 * subscriptions and releases the locators held in the shared list, which the constructor creates
 * so StopSearch also works before StartSearch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;
using Basic.Utils.Network;
using Intel.UPNP;
using Rssdp;

public partial class UpnpFinder : FinderBase
{
    // Искомые строки в названии устройства
    private static readonly Regex LaserJetRegex = new Regex("laser\\s?jet", RegexOptions.IgnoreCase);
    private static readonly Regex KiesSyncServerRegex = new Regex(@"Kies\s*Sync\s*Server", RegexOptions.IgnoreCase); // Ответ плагина на поиск запущенных serever'ов на Android 
    /// <summary>
    /// IsSuitableDevice matches this against the manufacturer, friendly name and description, and a
    /// match in any one of them rejects the device.
    /// </summary>
    private static readonly Regex BrirarelMgtsRegex = new Regex("BRIRARELMGTS", RegexOptions.IgnoreCase);

    public override string GetName() => "UpnpFinder";

    public override void StartSearch()
    {
        // The control point reports devices to HandleIntelDevice; StopSearch later detaches that
        // handler and drops this reference.
        _UpvIIyDD0j2HH7UgrtwPAbEcM2p = new UPnPSmartControlPoint(this.HandleIntelDevice);

        // The extra discovery from the Windows-specific assembly runs only when this OS check
        // passes, and it reports through HandleBrirarelDevice.
        if (OperatingSystemExtensions._gxmRgtJBfBK321ZVbbJ3cNMwc7H(Environment.OSVersion))
        {
            // First throws if no type in the loaded assembly implements IUpnpDiscovery, and that
            // exception leaves StartSearch before any SSDP locator is created; CreateInstance
            // needs the type to have a public parameterless constructor.
            System.Type type = LoadWindowsAssembly().GetTypes().First(x => x.GetInterfaces().Any(y => y == typeof(IUpnpDiscovery)));
            _Y6xC7QEF13LRZe9fwFimPlKApKEA = (IUpnpDiscovery)Activator.CreateInstance(type);
            var instance = _Y6xC7QEF13LRZe9fwFimPlKApKEA;
            // The handler is attached before the start call, so it is already in place for
            // anything the discovery reports once started.
            instance._BfW9ixMI4RExZ5xUK8E1l6dod2D += this.HandleBrirarelDevice;
            _Y6xC7QEF13LRZe9fwFimPlKApKEA._1iPDYe1vKZ2AJwgUe1HPEJyMkfB();
        }

        var ipv4Connected = false;
        var ipv6Connected = false;

        // Only Wi-Fi and Ethernet interfaces count; other types such as loopback are skipped, and
        // the interface status is not checked, so a down adapter with addresses still counts.
        foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
                continue;

            if (networkInterface.GetIPProperties().UnicastAddresses.Any(addressInformation => addressInformation.Address.AddressFamily == AddressFamily.InterNetwork))
                ipv4Connected = true;
            if (networkInterface.GetIPProperties().UnicastAddresses.Any(addressInformation => addressInformation.Address.AddressFamily == AddressFamily.InterNetworkV6))
                ipv6Connected = true;
        }

        if (ipv4Connected)
            return;
        if (!ipv6Connected)
            return;

        var addresses = NetworkAddressProvider.GetActiveNetworkIpAddresses();
        foreach (var address in addresses)
        {
            // Each locator is bound to one local address, receives announcements through
            // OnDeviceAvailable, runs one blocking search, and is then kept in the list for
            // StopSearch.
            var deviceLocator = new SsdpDeviceLocator(address.ToString());
            deviceLocator.DeviceAvailable += OnDeviceAvailable;
            deviceLocator.DeviceUnavailable += OnDeviceUnavailable;

            deviceLocator.StartListeningForNotifications();
            SearchDevices(deviceLocator);

            _SpxY4NrIdjzFFAtMZNwmStplQlb.Add(deviceLocator);
        }
    }

    public override void StopSearch()
    {
        // The list is cleared afterwards, so a second StopSearch does not visit locators that are
        // already disposed.
        foreach (var deviceLocator in _SpxY4NrIdjzFFAtMZNwmStplQlb)
        {
            deviceLocator.StopListeningForNotifications();
            deviceLocator.DeviceAvailable -= OnDeviceAvailable;
            deviceLocator.DeviceUnavailable -= OnDeviceUnavailable;
            deviceLocator.Dispose();
        }
        _SpxY4NrIdjzFFAtMZNwmStplQlb.Clear();

        // Only the OnAddedDevice handler is removed; the control point itself gets no stop or
        // dispose call here.
        if (_UpvIIyDD0j2HH7UgrtwPAbEcM2p != null)
        {
            _UpvIIyDD0j2HH7UgrtwPAbEcM2p.OnAddedDevice -= this.HandleIntelDevice;
            _UpvIIyDD0j2HH7UgrtwPAbEcM2p = null;
        }

        if (_Y6xC7QEF13LRZe9fwFimPlKApKEA != null)
        {
            _Y6xC7QEF13LRZe9fwFimPlKApKEA._rZQfvuEJLUaB2fC4HR5PAX7g53j();
            // Setting the event to null drops every handler on it, not just HandleBrirarelDevice,
            // and clearing the field makes a repeated StopSearch skip this block.
            _Y6xC7QEF13LRZe9fwFimPlKApKEA._BfW9ixMI4RExZ5xUK8E1l6dod2D = null;
            _Y6xC7QEF13LRZe9fwFimPlKApKEA = null;
        }
    }

    /// <summary>
    /// Найти все доступные устройства в локальной сети
    /// </summary>
    /// <param name="deviceLocator"></param>
    private void SearchDevices(SsdpDeviceLocator deviceLocator)
    {
        try
        {
            IEnumerable<DiscoveredSsdpDevice> devices = null;
            // Wait blocks the caller until the search ends; if SearchAsync faults, reading
            // a.Result throws inside the continuation, Wait raises an AggregateException and the
            // catch below logs it, so devices is never enumerated while null.
            deviceLocator.SearchAsync().ContinueWith(a => {
                devices = a.Result;
            }).Wait();

            // Devices are handled one at a time on this thread; an exception from HandleSsdpDevice
            // lands in the catch below and skips the devices that remain.
            foreach (var discoveredDevice in devices)
                HandleSsdpDevice(discoveredDevice);
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при поиске upnp устройств");
        }
    }

    private void OnDeviceAvailable(object sender, DeviceAvailableEventArgs args)
    {
        try
        {
            if (!args.IsNewlyDiscovered) // Event is raised every time a device broadcast is received, so could be many times for the same actual device becoming available.
                return;

            // HandleSsdpDevice has no try block of its own, so this one keeps its exceptions from
            // escaping the event handler.
            HandleSsdpDevice(args.DiscoveredDevice);
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Исключении при обработке найденного UPnP устройства. Обработчик HandleIntelDevice");
        }
    }

    private void OnDeviceUnavailable(object sender, DeviceUnavailableEventArgs args)
    {
    }

    #region Discovery Methods

    /// <summary>
    ///     Поиск UPnP устройств
    /// </summary>
    private void HandleIntelDevice(UPnPSmartControlPoint controlPoint, UPnPDevice device)
    {
        try
        {
            // ModelDescription fills the friendlyName slot and FriendlyName the description slot;
            // IsSuitableDevice treats both slots the same way, so the order changes no result.
            if (!IsSuitableDevice(device.DeviceURN, device.ModelName, device.Manufacturer, device.ModelDescription, device.FriendlyName))
                return;
            // The presentation URL is preferred; BaseURL is read only when it is null, and a null
            // BaseURL then throws into the catch below.
            var urlWithAddress = device.PresentationURL ?? device.BaseURL.ToString();
            var info = new DeviceInformation
            {
                BrandName = device.Manufacturer,
                ModelName = device.ModelName,
                IpAddress = AddressParser.ExtractIpAddress(urlWithAddress)
            };
            info.AdditionalParameters.Add("FriendlyName", device.FriendlyName);
            info.AdditionalParameters.Add("ModelDescription", device.ModelDescription);
            info.AdditionalParameters.Add("ModelNumber", device.ModelNumber);

            RaiseDeviceFound(info);
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Исключении при обработке найденного UPnP устройства. Обработчик HandleIntelDevice");
        }
    }

    private void HandleBrirarelDevice(BrirarelDeviceInfo device)
    {
        try
        {
            if (!IsSuitableDevice(device.Type, device.ModelName, device._FCIbZgL72XNGCLBlaFhi1cZNDnz, device._7V8B5zt0E5AtCPiIXYyuqD5FZv0, device.Description))
                return;

            // The first field is preferred, and the second, also stored below as BaseUrl, is used
            // only when the first is null.
            var urlWithAddress = device._3YFYrvpcRhSD5zFgxjKHZ7g8Wc ?? device._N2bYFKRcPZHarlJbaPzeimp8BMt;
            var info = new DeviceInformation
            {
                BrandName = device._FCIbZgL72XNGCLBlaFhi1cZNDnz,
                ModelName = device.ModelName,
                IpAddress = AddressParser.ExtractIpAddress(urlWithAddress)
            };

            info.AdditionalParameters.Add("FriendlyName", device._7V8B5zt0E5AtCPiIXYyuqD5FZv0);
            info.AdditionalParameters.Add("Description", device.Description);
            info.AdditionalParameters.Add("ModelNumber", device._yfLqbDvK6KBmkZqHCjVIc1E3tkk);
            info.AdditionalParameters.Add("BaseUrl", device._N2bYFKRcPZHarlJbaPzeimp8BMt);
            info.AdditionalParameters.Add("SerialNumber", device.SerialNumber);

            RaiseDeviceFound(info);
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Исключении при обработке найденного UPnP устройства. Обработчик HandleBrirarelDevice");
        }
    }

    private void HandleSsdpDevice(DiscoveredSsdpDevice discoveredDevice)
    {
        SsdpDevice device = null;
        // Any failure while fetching the description is swallowed in the continuation and leaves
        // device null, so an unreachable device is skipped at the next check instead of throwing.
        discoveredDevice.GetDeviceInfo().ContinueWith(task => {
            try { device = task.Result; }
            catch { }
        }).Wait();

        if (device == null) return;
        if (!IsSuitableDevice(device.FullDeviceType, device.ModelName, device.Manufacturer, device.FriendlyName, device.ModelDescription))
            return;

        var urlWithAddress = AddressParser.GetAddressPart(
            discoveredDevice.DescriptionLocation.ToString().Replace("http://", "").Replace("https://", ""), AddressPart.IpAddress, null);

        var info = new DeviceInformation
        {
            BrandName = device.Manufacturer,
            ModelName = device.ModelName,
            IpAddress = urlWithAddress
        };

        info.AdditionalParameters.Add("FriendlyName", device.FriendlyName);
        info.AdditionalParameters.Add("ModelDescription", device.ModelDescription);
        info.AdditionalParameters.Add("ModelNumber", device.ModelNumber);

        RaiseDeviceFound(info);
    }

    #endregion

    /// <summary>
    /// Returns false when any rejection rule matches and also when a check throws; a null or empty
    /// field skips its rule. Device type rules compare case-sensitively, except the printer rule,
    /// which lowercases first, so ...:Printer:1 is rejected while ...:BinaryLight:2 passes.
    /// </summary>
    private bool IsSuitableDevice(string deviceType, string modelName, string manufacturer, string friendlyName, string description)
    {
        try
        {
            if (!string.IsNullOrEmpty(deviceType) &&
                deviceType.Contains("urn:schemas-upnp-org:device:InternetGatewayDevice")) // шлюзы
                return false;

            if (!string.IsNullOrEmpty(deviceType) && deviceType.Contains("urn:schemas-wifialliance-org:device:WFADevice:1"))    // Xerox PrintScout Device
                return false;

            if (!string.IsNullOrEmpty(deviceType) && deviceType == "urn:schemas-upnp-org:device:GalsaVel:1")
                return false;

            if (!string.IsNullOrEmpty(deviceType) && deviceType.ToLower() == "urn:schemas-upnp-org:device:printer:1")
                return false;

            if (!string.IsNullOrEmpty(deviceType)
                && deviceType == "urn:schemas-upnp-org:device:BinaryLight:1") // Ищет ламочки
                return false;

            if (!string.IsNullOrEmpty(deviceType) && deviceType == "urn:schemas-upnp-org:device:DimmableLight:1")
                return false; // Ищет ламочки
            
            // && binds tighter than ||, so this rejects a manufacturer of exactly Microsoft
            // Corporation or any model name containing Windows Media Player.
            if (!string.IsNullOrEmpty(manufacturer) && manufacturer.Equals("Microsoft Corporation") || !string.IsNullOrEmpty(modelName) && modelName.Contains("Windows Media Player"))
                return false;

            if (!string.IsNullOrEmpty(modelName) && LaserJetRegex.IsMatch(modelName)) // Устройства Hewlett-Packard (HP)
                return false;
            
            if (!string.IsNullOrEmpty(modelName) && KiesSyncServerRegex.IsMatch(modelName)) // Плагин для поиска запущенных serever'ов на Android 
                return false;
            
            // Exact, case-sensitive comparison; a null model name simply does not match.
            if (modelName == "Milestone Mobile Server")
                return false;
            
            if (!string.IsNullOrEmpty(manufacturer) && BrirarelMgtsRegex.IsMatch(manufacturer) || 
                !string.IsNullOrEmpty(friendlyName) && BrirarelMgtsRegex.IsMatch(friendlyName) ||
                !string.IsNullOrEmpty(description) && BrirarelMgtsRegex.IsMatch(description))
                return false;

            return true;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Исключениия при фильтрации UPnP устройства. {630312CF-B3CD-4727-8929-04F273FD7343}");
            return false;
        }
    }

    private Assembly LoadWindowsAssembly()
    {
        // The DLL is looked up next to the executing assembly, not in the current directory.
        var exportDllPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        if (exportDllPath == null)
            throw new FileLoadException("Не удалось получить папку текущей исполняемой сборки");

        // LoadFile throws if the file is missing, and StartSearch does not catch that.
        return Assembly.LoadFile(Path.Combine(exportDllPath, "Basic.Windows.dll"));
    }

    public UpnpFinder()
    {
        // Created here so StopSearch can iterate the list even when StartSearch returned early or
        // never ran.
        _SpxY4NrIdjzFFAtMZNwmStplQlb = new List<SsdpDeviceLocator>();
    }
}
