/*
 * Registers one camera device type whose channels play RTSP video through StanderLiveStream and a
 * separate detection substream, and which exposes an extra TCP detection port. The static
 * constructor builds the detection port descriptor and fills ModelNamesByGuid, recording each
 * entry in DeviceTypeRegistry. Initialize installs the host's log manager before
 * RegisterDeviceType, which looks up the model name by the same GUID and publishes both the device
 * type and its MJPEG-over-RTSP/TCP media stream info.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor.Config;
using System;

public class MbkLightPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "05FFCE34-421B-4A4B-82EF-081B2A473BF7";
    public const string BrandName = "MBKLight";
    public static Dictionary<Guid, string> ModelNamesByGuid;
    /// <summary>
    /// Added to the device type's port list next to the catalog's default descriptor.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor DetectionPort;

    static MbkLightPlugin()
    {
        ModelNamesByGuid = new Dictionary<Guid, string>();

        // Both port arguments take the provider's default port number, and the port is typed as a
        // media port over TCP.
        DetectionPort = new ExternalNetworkPortDescriptor(
        ExternalPortProvider.DefaultPortNumber,
        ExternalPortProvider.DefaultPortNumber,
        "Caldabex6xxxDetectionPortName",
        "Caldabex6xxxDetection",
        NetworkPortType.Media,
        ProtocolType.Tcp);

        ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "IPC-xxxxxxx");
        foreach (Guid key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }


    public System.Guid Id
    {
        get
        {
            return new Guid("24C8E5EF-FF78-48D5-BD33-A84DF7644682");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public string VendorName
    {
        get
        {
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceType(host);
    }

    private void RegisterDeviceType(IPluginHost b)
    {
        var regInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(DeviceTypeGuidText) };
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = DevType_Capabilities.OnvifDevEvents |
       DevType_Capabilities.SupportContrast | DevType_Capabilities.SupportBrightness;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor, DetectionPort };
        // Per-connection factory. Both primary kinds use StanderLiveStream, which returns port 554
        // and the path /stander/livestream/0/0 for the main stream and /0/1 otherwise. MdStream
        // uses the detection substream class.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var cameraService = new CameraService(conParam, subParams);

            cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(StanderLiveStream);
            cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(StanderLiveStream);
            cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream);

            // Extra and extra-archive streams are mapped only when exactly two substream parameter
            // sets arrive.
            if (subParams.Length == 2)
            {
                cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(StanderLiveStream);
                cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(StanderLiveStream);
            }

            return cameraService;
        };
        b.RegisterDevType(regInfo);

        var mediaStreamManager = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.RTSP_over_TCP
        };
        // Advertised types are Primary, ExtraStream and MdStream, combined bitwise into one flags
        // value.
        mediaStreamManager.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
        b.RegisterMediaStreamInfo(mediaStreamManager);
    }
}
