/*
 * Registers one camera device type with the plugin host: its model name, brand, capabilities,
 * network ports, a camera-service factory and its media stream description. A static constructor
 * first adds every entry of the model table to the device type registry. Initialize then registers
 * the device type and the media stream info with the host. Both registrations and the model table
 * share the same device type GUID, so the model name lookup in Register depends on that GUID being
 * a key of the table.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection;

public class MacroscopPlugin4 : IPlugin
{
    public const string DeviceGuidText = "74578FD5-C363-487C-998A-0B4F2F143E01";
    public const string BrandName = "Proto-X";

    /// <summary>
    /// Maps each device type GUID to its model name; the static constructor and Register both read
    /// it, so a new model needs an entry here.
    /// </summary>
    public static Dictionary<Guid, string> modelNames = new Dictionary<Guid, string>()
    {
        {new Guid(DeviceGuidText), "IP-(HW,H1W,TW,HD,TV,D)xxxxxx(IR)" }
    };

    /// <summary>
    /// Runs once, before the class is first used, and registers each model GUID with its name.
    /// </summary>
    static MacroscopPlugin4()
    {
        foreach (var uid in modelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(uid, modelNames[uid]);
        }
    }

    public Guid Id => new Guid("2BF970AF-0FC9-45A2-A5BC-B6E3BE72D6BD");

    public string Name => BrandName;

    public string VendorName => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        Register(host);
    }

    private void Register(IPluginHost host)
    {
        // The same GUID keys the device type, the model lookup below and the media stream
        // registration.
        var devType_RegInfo = new DevType_RegInfo() { DeviceTypeGuid = new Guid(DeviceGuidText) };
        devType_RegInfo.DevTypeModelName = modelNames[devType_RegInfo.DeviceTypeGuid];
        devType_RegInfo.DevTypeBrandName = BrandName;
        devType_RegInfo.Capabilities = DevType_Capabilities.MotionDetection | DevType_Capabilities.EventStreamSupported |
            DevType_Capabilities.CheckMediaConnection;
        devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor, 
            RtspPortDefaults.RtspPortDescriptor
        };
        // Factory called with connection and sub-stream parameters; it assigns the stream class
        // that serves each channel stream type.
        devType_RegInfo.GetCameraService = (conParam, subParams) => {
            var device = new CameraService(conParam, subParams);
            device.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Caldabex_6xxx_DetectionSubStream);
            device.StreamClasses[ChannelStreamTypes.Primary] = typeof(DefaultSubStream);
            device.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(DefaultSubStream);

            // The extra and extra-archive streams get a class only when exactly two sub-stream
            // parameter entries are given; otherwise those stream types have no class assigned.
            if (subParams.Length == 2)
            {
                device.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DefaultSubStream);
                device.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(DefaultSubStream);
            }
            return device;
        };
        host.RegisterDevType(devType_RegInfo);

        var streamType_RegInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(DeviceGuidText) };
        streamType_RegInfo.StreamFormat = VideoStreamFormats.H264;
        streamType_RegInfo.ConnectionType = NetworkConnectionTypes.VPN;
        // Stream types are flags combined with OR, so one value lists all five supported types.
        streamType_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary |
            ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
        host.RegisterMediaStreamInfo(streamType_RegInfo);

    }
}
