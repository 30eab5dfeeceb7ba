/*
 * The static constructor runs once. It registers the one device type's model name with
 * DeviceTypeRegistry and builds the shared regex that matches model names. Initialize then
 * registers that device type with the host. Discovery goes through a UDP finder wrapped with
 * network credentials. A DeviceFactory maps the alarm light input and output substreams to
 * ICPAlarmSubStream. Last comes a media stream entry bound to the same type GUID.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.ICP_DAS.IO;

public class IcpDasPlugin : IPlugin
{
    private readonly string _pluginNameForRegistry = "LtvGorizont";

    private const string Icpdas = "ICP DAS";
    private const string DeviceTypeGuidString = "50CB6C82-F761-4377-B628-591A88CC41F5";

    private static Dictionary<Guid, string> _devTypeGuidToModelName;
    private static readonly Regex NameRegex;

    static IcpDasPlugin()
    {
        _devTypeGuidToModelName = new Dictionary<Guid, string>();
        _devTypeGuidToModelName.Add(new Guid(DeviceTypeGuidString), "ET/PET-7xxx");

        // Matches "NAME=", an optional P, then "ET-7" and three digits, ignoring case. For
        // example, "name=PET-7060" matches. The finder stores the whole match, NAME= prefix
        // included, as ModelName.
        NameRegex = new Regex(@"(NAME=P?ET-7\d{3})",
                              RegexOptions.IgnoreCase |
                              RegexOptions.CultureInvariant);

        // The dictionary holds a single entry, so this registers exactly one model.
        foreach (var devTypeGuid in _devTypeGuidToModelName.Keys)
        {
            DeviceTypeRegistry.RegisterModel(devTypeGuid,
                _devTypeGuidToModelName[devTypeGuid]);
        }
    }

    #region IPlugin implementation
    public Guid Id => new Guid("2E26A3AD-ACE4-4F2E-A67A-822B18702AEB");

    public string Name => Icpdas;

    public string ProductFamily => _pluginNameForRegistry;

    public void Initialize(IPluginHost host)
    {
        SetupIcpDasDevice(host);
    }
    #endregion

    private void SetupIcpDasDevice(IPluginHost host)
    {
        // DevType
        var devTypeRegInfo = new DevType_RegInfo();
        devTypeRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidString);
        devTypeRegInfo.DevTypeBrandName = Icpdas;
        // The GUID is parsed from the same DeviceTypeGuidString used as the dictionary key, so
        // this lookup always finds its entry.
        devTypeRegInfo.DevTypeModelName = _devTypeGuidToModelName[devTypeRegInfo.DeviceTypeGuid];

        devTypeRegInfo.Capabilities = DevType_Capabilities.CanUseMulticastAddress |
                                      DevType_Capabilities.CanDiscover;

        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
        {
            NetworkPortDescriptorSource.StandardRtspPortDescriptor
        };

        // Each call builds a new finder, but all of them share the one static NameRegex.
        devTypeRegInfo.GetDiscoveryKit = delegate
        {
            var discoveryKit = new IcpDasDeviceFinder(NameRegex);
            var discoveryCredentials = new NetworkCredential("Admin", "Admin");

            return new CredentialedDeviceFinder(discoveryKit, discoveryCredentials);
        };

        // Builds a new DeviceFactory for each connection. Both alarm stream types map to the same
        // substream class.
        devTypeRegInfo.GetCameraService = delegate (ConnectionParameters conParameters, SubStreamParameters[] subParameters)
        {
            var cameraService = new DeviceFactory(conParameters, subParameters)
            {
                SupportedSubStreamModuleTypes =
                {
                    [ChannelStreamTypes.AlarmLightOutput] = typeof (ICPAlarmSubStream),
                    [ChannelStreamTypes.AlarmLightInput] = typeof (ICPAlarmSubStream)
                }
            };

            return cameraService;
        };

        host.RegisterDevType(devTypeRegInfo);

        // Stream Cam
        var mediaRegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.Http
        };

        // These two stream types are the same ones mapped to substream classes in the device
        // factory above.
        mediaRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.AlarmLightOutput |
                                                         ChannelStreamTypes.AlarmLightInput;

        // The media entry refers to the device type registered above through the same
        // DeviceTypeGuid.
        host.RegisterMediaStreamInfo(mediaRegInfo);
    }
}
