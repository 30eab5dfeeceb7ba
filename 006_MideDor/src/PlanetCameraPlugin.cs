/*
 * Registers four camera models of one brand with the plugin host. The static constructor fills
 * ModelNames, keyed by each model's type GUID, and registers those names with DeviceTypeRegistry.
 * Each Register method later looks its model name up in that table, so a GUID missing from it
 * would throw KeyNotFoundException. Initialize calls the four Register methods in turn. Each one
 * registers a device type whose GetCameraService delegate builds a CameraService and maps channel
 * stream types to provider classes. It then registers one media stream description per supported
 * format.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sf;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;

using System.Net;
using System.Text.RegularExpressions;
using ChannelStreamTypes = Gardalor.IpDevices.ChannelStreamTypes;

public class PlanetCameraPlugin : IPlugin
{
    /// <summary>
    /// These GUID strings are parsed again with new Guid at each use. They are both the ModelNames
    /// keys and the registration keys, so editing one changes the device type the host stores.
    /// </summary>
    public const string Hm230DeviceTypeGuid = "2872C5B1-4CB6-4958-83C9-DD0D8B1047EF";
    public const string BrandName = "Planet";
    /// <summary>
    /// ICA-700, HM130;
    /// </summary>
    public const string Ica700DeviceTypeGuid = "C527DCA6-EB1C-40FA-82D5-E0E6B8AF1EF8";

    // ICA-HM835
    public const string Hm835DeviceTypeGuid = "42D18AD4-CD20-453D-9BCF-B101AC867205";

    /// <summary>
    /// Public, static and mutable. It is filled in the static constructor, which runs before any
    /// member of the class is used, so the lookups in the Register methods find their entries.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;
    public const string Ica110DeviceTypeGuid = "ECBD8AFE-1BAE-498B-A8C9-F314254813B7";

    /// <summary>
    /// Add throws ArgumentException on a repeated GUID, so the four model constants must differ.
    /// The foreach only reads the dictionary, which is required because changing it during
    /// enumeration would throw.
    /// </summary>
    static PlanetCameraPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(Hm230DeviceTypeGuid), "ICA-HM230");
        ModelNames.Add(new Guid(Ica700DeviceTypeGuid), "ICA-700, HM130");
        ModelNames.Add(new Guid(Hm835DeviceTypeGuid), "ICA-HM835");
        ModelNames.Add(new Guid(Ica110DeviceTypeGuid), "ICA-110");

        foreach (Guid g in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(g,ModelNames[g]);
        }
    }

    #region фабричная реализация
    /// <summary>
    /// Builds a new Guid from the same fixed text on every call, so the plugin identity never
    /// varies.
    /// </summary>
    public Guid Id
    {
        get
        {
            return new Guid("D252CCB7-9713-495d-BFF4-36873AC6047E");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public string Vendor
    {
        get {
            return "Macroscop";
        }
    }

    /// <summary>
    /// None of the four methods uses another's results; the order only sets the order in which the
    /// host receives the registrations.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterHm230(host);

        RegisterIca700(host);

        RegisterHm835(host);

        RegisterIca110(host);
    }
    #endregion
    /// <summary>
    /// Discovery matches devices by a case-insensitive regex of the brand name. The factory picks
    /// the primary provider from the first sub-stream's format: MJPEG gets MjpegHttpSubStream, and
    /// H264 or MPEG4 gets AmpRtspSubStream. Any other format leaves the primary entry unset.
    /// SubParams needs at least one element, since index 0 is read without a check.
    /// </summary>
    private void RegisterHm230(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo()
        {
            GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); },
            DeviceTypeGuid = new Guid(Hm230DeviceTypeGuid)
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz;
        regInfo.GetCameraService = (ConParam, SubParams) =>
        {
            var cam = new CameraService(ConParam, SubParams);
            cam.PtzController = new PtzController2(ConParam);
            if (SubParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MjpegHttpSubStream);
            else if (SubParams[0].StreamFormat == VideoStreamFormats.H264 || SubParams[0].StreamFormat == VideoStreamFormats.MPEG4)
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(AmpRtspSubStream);
            return cam;
        };

        b.RegisterDevType(regInfo);

        MediaStream_RegInfo streamInfo;

        // Three descriptions follow: MJPEG over HTTP, MPEG4 over UDP and H264 over UDP, each for
        // the primary stream only. Each parameter array is allocated with two default-valued
        // slots.
        streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Hm230DeviceTypeGuid), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Http };
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);

        streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Hm230DeviceTypeGuid), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.Udp };
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);

        streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Hm230DeviceTypeGuid), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.Udp };
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);
    }

    /// <summary>
    /// Both the primary and the extra stream always use LiveMpeg4SdpSubStream, whatever the
    /// sub-stream format. The single description offers MPEG4 over TCP or UDP for both stream
    /// types.
    /// </summary>
    private void RegisterIca700(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo()
        {
            GetDiscoveryKit = () => { return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None); },
            DeviceTypeGuid = new Guid(Ica700DeviceTypeGuid)
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz;
        regInfo.GetCameraService = (ConParam, SubParams) =>
        {
            var cam = new CameraService(ConParam, SubParams);
            cam.PtzController = new PtzController2(ConParam);
            cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(LiveMpeg4SdpSubStream);
            cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(LiveMpeg4SdpSubStream);
            return cam;
        };

        b.RegisterDevType(regInfo);

        MediaStream_RegInfo streamInfo;

        streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Ica700DeviceTypeGuid), StreamFormat = VideoStreamFormats.MPEG4, ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Udp };
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);
    }

    /// <summary>
    /// This type gets no discovery kit and no PTZ controller. Instead it declares an external port
    /// list holding only the catalog's default descriptor, which goes with the ExternalNetworkPorts
    /// capability set below.
    /// </summary>
    private void RegisterHm835(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo()
        {
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
            {
                NetworkPortCatalog.DefaultPortDescriptor,
            },
            GetCameraService = (ConParam, SubParams) =>
            {
                var cam = new CameraService(ConParam, SubParams);
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(VersionedRtspSubStream);
                cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(VersionedRtspSubStream);
                // если не 4хканальная версия, делаем заглушки
                if(SubParams.Length==2)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.SoundMainStream] = typeof(VersionedRtspSubStream);
                    cam.StreamProviderTypes[ChannelStreamTypes.SoundAltStream] = typeof(VersionedRtspSubStream);
                }
                return cam;
            },
            DeviceTypeGuid = new Guid(Hm835DeviceTypeGuid) // HM835
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.None |
                               DevType_Capabilities.Video |
                               DevType_Capabilities.Audio |
                               DevType_Capabilities.ExternalNetworkPorts;
        
        b.RegisterDevType(regInfo);

        MediaStream_RegInfo streamInfo;

        // на самом деле все 4 потока будут меняться одинаково

        streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Hm835DeviceTypeGuid), StreamFormat = VideoStreamFormats.H264, ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Udp };
        // The H264 and the MJPEG description both list all four stream types and accept TCP or
        // UDP.
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundAltStream;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);

        streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Hm835DeviceTypeGuid), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Udp };
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundAltStream;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        b.RegisterMediaStreamInfo(streamInfo);
    }

    /// <summary>
    /// Discovery uses a UPnP finder plus a regex verificator instead of the ONVIF kit. Both
    /// patterns are case-insensitive, and the kit carries a fixed NetworkCredential.
    /// </summary>
    private void RegisterIca110(IPluginHost b)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(Ica110DeviceTypeGuid),
            GetDiscoveryKit = () =>
            {
                DiscoveryKit kit = new DiscoveryKit();
                kit.AddTools(new UpnpFinder(),
                             new RegexVerificator(new Regex("ICA-110|Planet", RegexOptions.IgnoreCase), new Regex("ICA-110", RegexOptions.IgnoreCase), RegexVerificationFlags.None));
                kit.AuthInformation = new NetworkCredential("admin", "admin");
                return kit;
            }
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.Video;
        regInfo.GetCameraService = (ConParam, SubParams) =>
        {
            var cam = new CameraService(ConParam, SubParams);
            // Only the primary stream is mapped, to the polling JPEG provider defined in this
            // plugin. The single MJPEG-over-TCP description below leaves both parameter arrays as
            // MediaStream_RegInfo initializes them.
            cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(HttpJpegFrameProvider);
            return cam;
        };

        b.RegisterDevType(regInfo);

        MediaStream_RegInfo streamInfo;

        streamInfo = new MediaStream_RegInfo() { DeviceTypeGuid = new Guid(Ica110DeviceTypeGuid), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Tcp };
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        b.RegisterMediaStreamInfo(streamInfo);
    }
}
