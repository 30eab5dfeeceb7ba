/*
 * Registers one ONVIF-compatible device type with the plugin host. The static constructor fixes
 * the type GUID, the model name and the port descriptor, and records the model in
 * DeviceTypeRegistry. Initialize then sets the shared log manager and calls RegisterDevices.
 * RegisterDevices builds a DevType_RegInfo whose delegates create discovery kits, capability
 * readers and per-camera CameraService2 objects, and registers it. It then registers three media
 * stream descriptions for the same type, all RTSP over UDP with identical stream types and extra
 * parameters. RegisterDevices reads DeviceModels, which the language guarantees the static
 * constructor has filled before any static member is used.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Common;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Detection;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class OnvifPlugin : IPlugin
{
    public static readonly Guid DeviceTypeGuid;
    public const string BrandName = "ONVIF";
    /// <summary>
    /// Maps a device type GUID to its display model name. RegisterDevices looks its model name up
    /// here by indexer, so the entry for DeviceTypeGuid must exist or a KeyNotFoundException is
    /// thrown.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModels;
    public static readonly ExternalNetworkPortDescriptor OnvifPortDescriptor;

    static OnvifPlugin()
    {
        DeviceTypeGuid = Guid.Parse("D25F9C3D-FF11-4EA3-9049-532B0F4757AB");
        DeviceModels = new Dictionary<Guid, string>();
        // The descriptor gives port 80 in both numeric arguments and is marked TCP for both port
        // type and protocol. It is built once here and reused by every registration through
        // RegisterDevices.
        OnvifPortDescriptor = new ExternalNetworkPortDescriptor(
            80,
            80,
            "OnvifPort",
            "OnvifPortComment",
            NetworkPortType.Tcp,
            ProtocolType.Tcp);
        DeviceModels.Add(DeviceTypeGuid, "Compatible device");
        
		// At this point DeviceModels holds only the entry added above, so exactly one model is
		// registered. A static constructor runs once per application domain, so this registration
		// also happens once.
		foreach (var guid in DeviceModels.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, DeviceModels[guid]);
        }
    }

    public Guid Id
    {
        get
        {
            // A new Guid is parsed from the same constant on every call, so the plugin identity is
            // stable and differs from DeviceTypeGuid.
            return new Guid("42B992A7-385B-4E46-9520-59326538864B");
        }
    }

    public string Name
    {
        get
        {
            return OnvifPlugin.BrandName;
        }
    }

    public string Vendor
    {
        get
        {
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        // The global LogFacade is pointed at the host's camera log manager before registration, so
        // objects created by the registered delegates log through the host.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevices(host);
    }

    private static void RegisterDevices(IPluginHost host)
    {
        var devRegInfo = new DevType_RegInfo
        {
            GetDiscoveryKit = () => {
                // The host gets a new kit on each call of this delegate, pairing a finder, a
                // verifier and a fixed default credential.
                return new SingleFinderDiscoveryKit(
                    new DeviceFinder(),
                    new DeviceVerifier(),
                    new NetworkCredential("admin", "admin")
                );
            },
            DeviceTypeGuid = OnvifPlugin.DeviceTypeGuid,
        };

        // Relies on the static constructor having added DeviceTypeGuid; the lookup yields the
        // model name "Compatible device".
        devRegInfo.DevTypeModelName = OnvifPlugin.DeviceModels[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = OnvifPlugin.BrandName;

        // The capability flags are combined with bitwise OR into one mask.
        devRegInfo.Capabilities = DevType_Capabilities.PTZ |
            DevType_Capabilities.MD_CAM |
            DevType_Capabilities.DI |
            DevType_Capabilities.DO |
            DevType_Capabilities.MIC |
            DevType_Capabilities.AUDIO_OUT |
            DevType_Capabilities.DIG_ZOOM |
            DevType_Capabilities.ARCHIVE_SYNC |
            DevType_Capabilities.GET_TEMPERATURE;

        // Two ports are advertised: the ONVIF port 80 descriptor and HttpPortDescriptors.Skeleton.
        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            OnvifPlugin.OnvifPortDescriptor,
            HttpPortDescriptors.Skeleton,
        };

        // Only normal speed 1.0 is offered for archive playback.
        devRegInfo.ArchivePlaybackSpeeds = new[] { 1.0 };
        devRegInfo.StorageType = DeviceStorageType.CAMERA_CAN_GIVE_VIDEO;

        devRegInfo.GetAdditionalCapabilities = CameraCapabilityReader.Get;
        // Called per camera, this builds a CameraService2 whose live, PTZ, settings and playback
        // parts all receive the same connection parameters.
        devRegInfo.GetCameraService = (conParams, subParams) =>
        {
            var srv = new CameraService2(conParams, subParams);
            srv.ConnectionGetter = new LiveStreamService(conParams, subParams);
            // The false argument is isUsingOnlyExternalPort, so the PTZ controller is not limited
            // to the external port.
            srv.PtzControlGetter = new OnvifPtzController(conParams, false);
            srv.DeviceSettingsAccess = new ErrorReportingBase(conParams);
            srv.PlaybackAccess = new PlaybackService(conParams, subParams);
            
            // The four live stream types map to OnvifRtspSession, while FRAME maps to
            // AuxStreamHandler.
            srv.ServiceTypes[ChannelStreamTypes.EXTRA_1] = typeof(OnvifRtspSession);
            srv.ServiceTypes[ChannelStreamTypes.EXTRA_2] = typeof(OnvifRtspSession);
            srv.ServiceTypes[ChannelStreamTypes.MAJOR] = typeof(OnvifRtspSession);
            srv.ServiceTypes[ChannelStreamTypes.MINOR] = typeof(OnvifRtspSession);
            srv.ServiceTypes[ChannelStreamTypes.FRAME] = typeof(AuxStreamHandler);
            // The frame-extra stream types are mapped to OnvifRtspSession only when subParams has
            // exactly two entries; otherwise these keys are not set here.
            if (subParams.Length == 2)
            {
                srv.ServiceTypes[ChannelStreamTypes.FRAME_EXTRA_1] = typeof(OnvifRtspSession);
                srv.ServiceTypes[ChannelStreamTypes.FRAME_EXTRA_2] = typeof(OnvifRtspSession);
            }
            return srv;
        };

        host.RegisterDevType(devRegInfo);

        // One two-element array is shared by all three stream registrations below.
        var extraParams = new DeviceParameters[] { DeviceParameters.Defect, DeviceParameters.Defect };

        // The three registrations differ only in StreamFormat: H.264 here, then MJPEG, then
        // MPEG-4.
        var mediaStreamInfoMj = new MediaStream_RegInfo
        {
            DeviceTypeGuid = OnvifPlugin.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.STREAM_H264,
            ConnectionType = NetworkConnectionTypes.RtspOverUdp_Auto
        };
        mediaStreamInfoMj.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MAJOR | ChannelStreamTypes.MINOR | 
            ChannelStreamTypes.EXTRA_1 | ChannelStreamTypes.EXTRA_2 | ChannelStreamTypes.FRAME |
            ChannelStreamTypes.FRAME_EXTRA_1 | ChannelStreamTypes.FRAME_EXTRA_2;
        mediaStreamInfoMj.Capabilities.SupportedExtraParameters = extraParams;
        host.RegisterMediaStreamInfo(mediaStreamInfoMj);

        var mediaStreamInfoMn = new MediaStream_RegInfo
        {
            DeviceTypeGuid = OnvifPlugin.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.STREAM_MJPEG,
            ConnectionType = NetworkConnectionTypes.RtspOverUdp_Auto
        };
        mediaStreamInfoMn.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MAJOR | ChannelStreamTypes.MINOR |
            ChannelStreamTypes.EXTRA_1 | ChannelStreamTypes.EXTRA_2 | ChannelStreamTypes.FRAME |
            ChannelStreamTypes.FRAME_EXTRA_1 | ChannelStreamTypes.FRAME_EXTRA_2;
        mediaStreamInfoMn.Capabilities.SupportedExtraParameters = extraParams;
        host.RegisterMediaStreamInfo(mediaStreamInfoMn);

        var mediaStreamInfoMp = new MediaStream_RegInfo
        {
            DeviceTypeGuid = OnvifPlugin.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.STREAM_MPEG4,
            ConnectionType = NetworkConnectionTypes.RtspOverUdp_Auto
        };
        mediaStreamInfoMp.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MAJOR | ChannelStreamTypes.MINOR |
            ChannelStreamTypes.EXTRA_1 | ChannelStreamTypes.EXTRA_2 | ChannelStreamTypes.FRAME |
            ChannelStreamTypes.FRAME_EXTRA_1 | ChannelStreamTypes.FRAME_EXTRA_2;
        mediaStreamInfoMp.Capabilities.SupportedExtraParameters = extraParams;
        host.RegisterMediaStreamInfo(mediaStreamInfoMp);
    }
}
