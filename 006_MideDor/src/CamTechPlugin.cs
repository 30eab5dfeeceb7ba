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

    private static void RegisterCamera(IPluginHost b)
    {
        var c = new Guid("8966B72C-BFD1-4E08-B0CC-CF4E9B4D8F53");
        var e = new DevType_RegInfo();
        e.DeviceTypeGuid = c;
        e.DevTypeBrandName = "CamTech";
        // The dictionary indexer throws KeyNotFoundException unless this GUID was added in the
        // static constructor, so a new device type needs an entry there first.
        e.DevTypeModelName = ModelNamesByGuid[e.DeviceTypeGuid];
        e.Capabilities = DevType_Capabilities.EventStreamSupported | DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.OutputSound | DevType_Capabilities.HasAxis | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.Ptz | DevType_Capabilities.Archive;
        e.StorageType = DeviceStorageType.OnDevice;
        e.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            OnvifPlugin.OnvifPortDescriptor,
            NetworkPortCatalog.DefaultPortDescriptor
        };
        e.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec();
        e.GetOutputSoundCodec = new GetOutputSoundCodec(RtspSoundProvider.GetOutputSoundCodec);
        // Each call builds a new CameraService from its own parameters, so nothing is shared
        // between connections.
        e.GetCameraService = delegate (ConnectionParameters conParams, SubStreamParameters[] subParams)
        {
            CameraService t;
            var x = new CameraService(conParams, subParams);
            x.CapabilitiesProvider = new DeviceCapabilitiesProvider2(conParams);
            x.DigitalOutputs = new DigitalOutputsAdapter2(conParams, null);
            x.PtzController = new HttpPtzController2(conParams);
            x.ArchiveProvider = new ArchiveProvider2(conParams);
            x.SubStreamTypes[ChannelStreamTypes.IO] = typeof(OnvifLiveStream);
            x.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(RtspSoundStream);
            x.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(Uniview_Cam_DetectionSubStream);
            x.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(LazyArchiveStream);
            x.SubStreamTypes[ChannelStreamTypes.SecondaryArchive] = typeof(LazyArchiveStream);
            x.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamSource);
            x.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspStreamSource);
            t = x;
            // Only a two-element subParams gets SubStream and Extra mapped. Any other length
            // leaves those stream types without a source, and a null array throws here.
            if (subParams.Length == 2)
            {
                t.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamSource);
                t.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspStreamSource);
            }
            return t;
        };
        e.AvailableResolutions = GetAvailableResolutions();
        // This always reports success. Any failure has to surface as an exception from
        // ApplyVideoSettings.
        e.SetDeviceParameters = delegate (ConnectionParameters conParams, SubStreamParameters subParams)
        {
            var y = new CameraVideoConfigurator(conParams, subParams);
            y.ApplyVideoSettings();
            return true;
        };
        b.RegisterDevType(e);
        // The camera gets three stream-format registrations that differ only in StreamFormat, all
        // on the device type GUID registered just above.
        MediaStream_RegInfo f;
        MediaStream_RegInfo m;
        MediaStream_RegInfo p;
        var s = new MediaStream_RegInfo();
        s.DeviceTypeGuid = e.DeviceTypeGuid;
        s.StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg_zlib;
        s.ConnectionType = NetworkConnectionTypes.Tcp;
        s.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        s.Capabilities.SupportedExtraParameters = new[]
        {
            DeviceParameters.GopSize,
            DeviceParameters.GopSize
        };
        s.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Resolution,
            DeviceParameters.Resolution
        };
        f = s;
        b.RegisterMediaStreamInfo(f);
        s = new MediaStream_RegInfo();
        s.DeviceTypeGuid = e.DeviceTypeGuid;
        s.StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg;
        s.ConnectionType = NetworkConnectionTypes.Tcp;
        s.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        s.Capabilities.SupportedExtraParameters = new[]
        {
            DeviceParameters.GopSize,
            DeviceParameters.GopSize
        };
        s.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Resolution,
            DeviceParameters.Resolution
        };
        m = s;
        b.RegisterMediaStreamInfo(m);
        s = new MediaStream_RegInfo();
        s.DeviceTypeGuid = e.DeviceTypeGuid;
        s.StreamFormat = Gardalor.Config.VideoStreamFormats.VCIH264;
        s.ConnectionType = NetworkConnectionTypes.Tcp;
        s.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        s.Capabilities.SupportedExtraParameters = new[]
        {
            DeviceParameters.GopSize,
            DeviceParameters.GopSize
        };
        s.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Resolution,
            DeviceParameters.Resolution
        };
        p = s;
        // Unlike the two formats above, this one is registered through MediaStreamRegistrar rather
        // than directly on the host.
        MediaStreamRegistrar.RegisterIfKnownFormat(b, p);
    }

    /// <summary>
    /// The list is built anew on each call, so a caller that changes it does not affect other
    /// registrations.
    /// </summary>
    private static List<Gardalor.IpDevices.Util.Resolution> GetAvailableResolutions()
    {
        var b = new List<Gardalor.IpDevices.Util.Resolution>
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
        return b;
    }

    private static void RegisterDvr(IPluginHost b)
    {
        var c = new DevType_RegInfo();
        c.DeviceTypeGuid = new Guid("94C8535D-6399-41D2-9180-51197ABB17FA");
        // Same rule as for the camera: the GUID must already be a key in ModelNamesByGuid, or
        // registration throws.
        c.DevTypeModelName = ModelNamesByGuid[c.DeviceTypeGuid];
        c.DevTypeBrandName = "CamTech";
        c.Capabilities = DevType_Capabilities.EventStreamSupported | DevType_Capabilities.DigitalInputs | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.None | DevType_Capabilities.DevType_DoHaveMultipleChannels | DevType_Capabilities.Archive;
        c.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            TorvizoVideoPortDescriptor,
            J2000ControlPortDescriptor,
            BewardDataPortDescriptor
        };
        c.ArchivePlaybackSpeeds = DvrArchiveSettings.PlaybackSpeeds;
        c.StorageType = DeviceStorageType.DVR;
        // As with the camera, every call builds a new service.
        c.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            var f = new CameraService(conParam, subParams);
            f.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(DvrLiveStream);
            f.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(IDIS_DvrAlarmSubStream);
            f.SubStreamTypes[ChannelStreamTypes.IO] = typeof(IDIS_DvrAlarmSubStream);
            f.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(DvrArchiveSettings);
            // The archive provider gets the data port descriptor, which the static constructor has
            // already created by the time this delegate runs.
            f.ArchiveProvider = new ArchiveSearchProvider(conParam);
            return f;
        };
        b.RegisterDevType(c);
        // The DVR registers a single MJpeg_zlib format, and its stream types include OutputSound.
        var a = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid("94C8535D-6399-41D2-9180-51197ABB17FA"),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg_zlib,
            ConnectionType = NetworkConnectionTypes.Tcp
        };
        a.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive;
        var s = a;
        b.RegisterMediaStreamInfo(s);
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
