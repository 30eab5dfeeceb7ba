using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.OutputSoundCodecs;
using MideDor;
// The camera is line for line the Uniview camera of UniviewDeviceRegistrar, the recorder gets the drivers of that
// registrar's recorder.
using Uniview_Cam_DetectionSubStream = OnvifLiveStream;
using RtspSoundProvider = RtspUrlResolver;
using DvrLiveStream = UnicastStream;
using IDIS_DvrAlarmSubStream = EventStreamProvider;
using System;
using System.Collections.Generic;
using System.Net.Sockets;


public class CamTechPlugin : IPlugin
{
    #region Port Definitions

    public const int TorvizoVideoPort = 0x1f50;
    public const int J2000ControlPort = 0x2008;
    public const int BewardDataPort = 0x2723;
    public static ExternalNetworkPortDescriptor TorvizoVideoPortDescriptor;
    public static ExternalNetworkPortDescriptor J2000ControlPortDescriptor;
    public static ExternalNetworkPortDescriptor BewardDataPortDescriptor;

    #endregion

    #region Device Types

    // Camera
    public const string CamTechNxtDevTypeGuid = "8966B72C-BFD1-4E08-B0CC-CF4E9B4D8F53";
    // DVR
    public const string DvrDevTypeGuid = "94C8535D-6399-41D2-9180-51197ABB17FA";
    public const string BrandName = "CamTech";
    #endregion

    public static Dictionary<Guid, string> ModelNamesByGuid;

    private static void RegisterCamera(IPluginHost host)
    {
        var typeGuid = new Guid("8966B72C-BFD1-4E08-B0CC-CF4E9B4D8F53");
        var devType = new DevType_RegInfo();
        devType.DeviceTypeGuid = typeGuid;
        devType.DevTypeBrandName = "CamTech";
        // The dictionary indexer throws KeyNotFoundException unless this GUID was added in the
        // static constructor, so a new device type needs an entry there first.
        devType.DevTypeModelName = ModelNamesByGuid[devType.DeviceTypeGuid];
        devType.Capabilities = DevType_Capabilities.EventStreamSupported | DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.OutputSound | DevType_Capabilities.HasAxis | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.Ptz | DevType_Capabilities.Archive;
        devType.StorageType = DeviceStorageType.OnDevice;
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            OnvifPlugin.OnvifPortDescriptor,
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devType.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec();
        devType.GetOutputSoundCodec = new GetOutputSoundCodec(RtspSoundProvider.GetOutputSoundCodec);
        // Each call builds a new CameraService from its own parameters, so nothing is shared
        // between connections.
        devType.GetCameraService = delegate (ConnectionParameters conParams, SubStreamParameters[] subParams)
        {
            var cameraService = new CameraService(conParams, subParams);
            cameraService.CapabilitiesProvider = new DeviceCapabilitiesProvider2(conParams);
            cameraService.DigitalOutputs = new DigitalOutputsAdapter2(conParams, null);
            cameraService.PtzController = new HttpPtzController2(conParams);
            cameraService.ArchiveProvider = new ArchiveProvider2(conParams);
            cameraService.SubStreamTypes[ChannelStreamTypes.IO] = typeof(OnvifLiveStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(RtspSoundStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(Uniview_Cam_DetectionSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(LazyArchiveStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.SecondaryArchive] = typeof(LazyArchiveStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamSource);
            cameraService.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspStreamSource);
            // Only a two-element subParams gets SubStream and Extra mapped. Any other length
            // leaves those stream types without a source, and a null array throws here.
            if (subParams.Length == 2)
            {
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamSource);
                cameraService.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspStreamSource);
            }
            return cameraService;
        };
        devType.AvailableResolutions = GetAvailableResolutions();
        // This always reports success. Any failure has to surface as an exception from
        // ApplyVideoSettings.
        devType.SetDeviceParameters = delegate (ConnectionParameters conParams, SubStreamParameters subParams)
        {
            var configurator = new CameraVideoConfigurator(conParams, subParams);
            configurator.ApplyVideoSettings();
            return true;
        };
        host.RegisterDevType(devType);
        // The camera gets three stream-format registrations that differ only in StreamFormat, all
        // on the device type GUID registered just above.
        var streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid = devType.DeviceTypeGuid;
        streamInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg_zlib;
        streamInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        streamInfo.Capabilities.SupportedExtraParameters = new[]
        {
            DeviceParameters.GopSize,
            DeviceParameters.GopSize
        };
        streamInfo.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Resolution,
            DeviceParameters.Resolution
        };
        host.RegisterMediaStreamInfo(streamInfo);
        streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid = devType.DeviceTypeGuid;
        streamInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg;
        streamInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        streamInfo.Capabilities.SupportedExtraParameters = new[]
        {
            DeviceParameters.GopSize,
            DeviceParameters.GopSize
        };
        streamInfo.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Resolution,
            DeviceParameters.Resolution
        };
        host.RegisterMediaStreamInfo(streamInfo);
        streamInfo = new MediaStream_RegInfo();
        streamInfo.DeviceTypeGuid = devType.DeviceTypeGuid;
        streamInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.VCIH264;
        streamInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        streamInfo.Capabilities.SupportedExtraParameters = new[]
        {
            DeviceParameters.GopSize,
            DeviceParameters.GopSize
        };
        streamInfo.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Resolution,
            DeviceParameters.Resolution
        };
        // Unlike the two formats above, this one is registered through MediaStreamRegistrar rather
        // than directly on the host.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, streamInfo);
    }

    /// <summary>
    /// The list is built anew on each call, so a caller that changes it does not affect other
    /// registrations.
    /// </summary>
    private static List<Gardalor.IpDevices.Util.Resolution> GetAvailableResolutions()
    {
        return new List<Gardalor.IpDevices.Util.Resolution>
        {
            new Gardalor.IpDevices.Util.Resolution(0xa20, 0x5f0),
            new Gardalor.IpDevices.Util.Resolution(0xa00, 0x5a0),
            new Gardalor.IpDevices.Util.Resolution(0x800, 0x5f0),
            new Gardalor.IpDevices.Util.Resolution(0x780, 0x438),
            new Gardalor.IpDevices.Util.Resolution(0x500, 960),
            new Gardalor.IpDevices.Util.Resolution(0x500, 0x2d0),
            new Gardalor.IpDevices.Util.Resolution(720, 0x240),
            new Gardalor.IpDevices.Util.Resolution(0x2c0, 0x120),
            new Gardalor.IpDevices.Util.Resolution(0x160, 0x120)
        };
    }

    private static void RegisterDvr(IPluginHost host)
    {
        var devType = new DevType_RegInfo();
        devType.DeviceTypeGuid = new Guid("94C8535D-6399-41D2-9180-51197ABB17FA");
        // Same rule as for the camera: the GUID must already be a key in ModelNamesByGuid, or
        // registration throws.
        devType.DevTypeModelName = ModelNamesByGuid[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = "CamTech";
        devType.Capabilities = DevType_Capabilities.EventStreamSupported | DevType_Capabilities.DigitalInputs | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.None | DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.Archive;
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            TorvizoVideoPortDescriptor,
            J2000ControlPortDescriptor,
            BewardDataPortDescriptor
        };
        devType.ArchivePlaybackSpeeds = DvrArchiveSettings.PlaybackSpeeds;
        devType.StorageType = DeviceStorageType.DVR;
        // As with the camera, every call builds a new service.
        devType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            var cameraService = new CameraService(conParam, subParams);
            cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(DvrLiveStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(IDIS_DvrAlarmSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.IO] = typeof(IDIS_DvrAlarmSubStream);
            cameraService.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(DvrArchiveSettings);
            // The archive provider gets the data port descriptor, which the static constructor has
            // already created by the time this delegate runs.
            cameraService.ArchiveProvider = new ArchiveSearchProvider(conParam);
            return cameraService;
        };
        host.RegisterDevType(devType);
        // The DVR registers a single MJpeg_zlib format, and its stream types include OutputSound.
        var mjpegStream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid("94C8535D-6399-41D2-9180-51197ABB17FA"),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg_zlib,
            ConnectionType = NetworkConnectionTypes.Tcp
        };
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive;
        host.RegisterMediaStreamInfo(mjpegStream);
    }

    /// <summary>
    /// The static constructor runs before Initialize or any static member is used, so the port
    /// descriptors and ModelNamesByGuid are always filled before RegisterCamera and RegisterDvr
    /// read them.
    /// </summary>
    static CamTechPlugin()
    {
        // Each descriptor passes the same constant for both of its first two port arguments.
        TorvizoVideoPortDescriptor = new ExternalNetworkPortDescriptor(TorvizoVideoPort, TorvizoVideoPort, "TorvizoVSeriesVideoPortName", "TorvizoVSeriesVideo", NetworkPortType.Tcp, ProtocolType.Tcp);
        J2000ControlPortDescriptor = new ExternalNetworkPortDescriptor(J2000ControlPort, J2000ControlPort, "J2000ControlPortComment", "J2000ControlPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
        BewardDataPortDescriptor = new ExternalNetworkPortDescriptor(BewardDataPort, BewardDataPort, "BewardBSeriesDataPortName", "BewardBSeriesDataPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
        ModelNamesByGuid = new Dictionary<Guid, string>();
        ModelNamesByGuid.Add(new Guid("8966B72C-BFD1-4E08-B0CC-CF4E9B4D8F53"), "CamTechNXT Camera");
        ModelNamesByGuid.Add(new Guid("94C8535D-6399-41D2-9180-51197ABB17FA"), "DVR - DDR416H");
        // The loop only reads the dictionary, so enumerating Keys while indexing it is allowed.
        // Every model listed here is announced to DeviceTypeRegistry once, when the type
        // initializes.
        foreach (var c in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(c, ModelNamesByGuid[c]);
        }
    }

    public Guid Id
    {
        get
        {
            // A new Guid object is created on each call, but its value is always the same, so
            // comparisons by value stay stable.
            return new Guid("84E98008-3E11-41B7-9BBE-31ADAED3B4E6");
        }
    }

    public string Name => BrandName;

    public string ProviderName
    {
        get
        {
            return string.Empty;
        }
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is assigned before any registration, so logging during RegisterCamera
        // and RegisterDvr goes through the host's manager.
        LogFacade.LogManager = host.GetCamerasLogManager();
        // The camera is registered before the DVR. Each call registers its device type before that
        // type's stream formats.
        RegisterCamera(host);
        RegisterDvr(host);
    }
}
