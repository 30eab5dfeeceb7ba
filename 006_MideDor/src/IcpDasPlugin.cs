/*
 * Registers one IO device type with the host. The static constructor records the type's GUID and
 * model label in DeviceTypeRegistry. Initialize then registers the device type with its discovery
 * kit, IO capability, Modbus port and camera service factory, followed by one media stream
 * description. Discovery runs IcpDasDeviceFinder with etModelRegex. Both the IO and Primary
 * streams are served by ICPAlarmSubStream, which reads the Modbus layout through
 * ModbusDeviceInfoReader.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Modbus;
using MideDor.DevCon.ICP_DAS.IO;

public class IcpDasPlugin : IPlugin
{
    private const string ICPDAS_BRAND_NAME = "ICP DAS";

    private const string ET_DEV_TYPE_GUID = "50CB6C82-F761-4377-B628-591A88CC41F5";

    /// <summary>
    /// Filled once in the static constructor and read again in InitializeEtDevice; a GUID looked up
    /// there without being added here would throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Guid, string> devTypeModelMap = new Dictionary<Guid, string>();

    /// <summary>
    /// Matches "NAME=" followed by an optional P, "ET-7" and exactly three digits, in any letter
    /// case. For example, "name=et-7017" matches, while "NAME=ET-70" does not.
    /// </summary>
    private static readonly Regex etModelRegex = new Regex(@"(NAME=P?ET-7\d{3})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    

    /// <summary>
    /// Runs once, before the class is first used, so the model is already in DeviceTypeRegistry
    /// before any Initialize call.
    /// </summary>
    static IcpDasPlugin()
    {
        devTypeModelMap.Add(new Guid(ET_DEV_TYPE_GUID), "ET/PET-7xxx");

        foreach (Guid devTypeGuid in devTypeModelMap.Keys)
        {
            DeviceTypeRegistry.RegisterModel(devTypeGuid, devTypeModelMap[devTypeGuid]);
        }
    }

    /// <summary>
    /// Gets the plugin's Guid.
    /// </summary>
    /// <value>The plugin's Guid.</value>
    public Guid Id { get { return new Guid("2E26A3AD-ACE4-4F2E-A67A-822B18702AEB"); } }

    /// <summary>
    /// Gets the name of the plugin.
    /// </summary>
    /// <value>The name of the plugin.</value>
    public string Name { get { return ICPDAS_BRAND_NAME; } }

    /// <summary>
    /// Gets the description of the plugin.
    /// </summary>
    /// <value>The description of the plugin.</value>
    public string Description { get { return _pluginInfoText; } }

    /// <summary>
    /// Initializes the plugin by the specified host.
    /// </summary>
    /// <param name="host">The host of a plugin.</param>
    public void Initialize(IPluginHost host)
    {
        InitializeEtDevice(host);
    }

    private void InitializeEtDevice(IPluginHost host)
    {
        var devTypeRegistrationInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(ET_DEV_TYPE_GUID),
            GetDiscoveryKit = () =>
            {
                var finder = new IcpDasDeviceFinder(etModelRegex);
                var credential = new NetworkCredential("Admin", "Admin");
                var discoveryResult = new SingleFinderDiscoveryKit(finder, credential);
                return discoveryResult;
            }
        };

        devTypeRegistrationInfo.DevTypeBrandName = ICPDAS_BRAND_NAME;
        // Taken from the map rather than repeated, so the registered model name always equals the
        // one given to DeviceTypeRegistry.
        devTypeRegistrationInfo.DevTypeModelName = devTypeModelMap[devTypeRegistrationInfo.DeviceTypeGuid];
        devTypeRegistrationInfo.Capabilities =
            DevType_Capabilities.IODevice;
        devTypeRegistrationInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            ModbusNetworkPorts.ModbusPortDescriptor
        };
        // IO and Primary are both served by the same ICPAlarmSubStream type.
        devTypeRegistrationInfo.GetCameraService = (conParameters, subParameters) =>
        {
            var service = new CameraService(conParameters, subParameters);
            service.StreamClasses[ChannelStreamTypes.IO] = typeof(ICPAlarmSubStream);
            service.StreamClasses[ChannelStreamTypes.Primary] = typeof(ICPAlarmSubStream);

            return service;
        };

        host.RegisterDevType(devTypeRegistrationInfo);

        // Describes one stream format and connection type for both the Primary and IO stream
        // types; the shared GUID ties it to the device type registered just above.
        var streamRegInfoJpeg = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeRegistrationInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.UDP
        };

        streamRegInfoJpeg.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(streamRegInfoJpeg);
    }

    private readonly string _pluginInfoText = "Macroscop";
}
