/*
 * Registers six camera device types of one brand with the plugin host when Initialize runs. The
 * static constructor first fills ModelNames and records each model with DeviceTypeRegistry, so the
 * Register methods can look up model names by type GUID. Each Register method sends two records to
 * the host. The first describes the device type: brand, capabilities and a GetCameraService
 * factory that maps stream slots to stream classes, plus a PTZ controller or ONVIF discovery kit
 * for some types. The second is a media stream record declaring H264 streams for the same GUID.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
// The streams and PTZ controllers this file names stand nowhere or on the vendor's own TCP protocol, which no file
// gives: pointed at the vendor's built RTSP stream and at the built ONVIF PTZ controller.
using ConfiguredFrameSource = PsiaMpeg4Stream2;
using DvrCameraStream = PsiaMpeg4Stream2;
using E800StreamProvider = PsiaMpeg4Stream2;
using ConnectionMonitor = OnvifPtzController;
using PtzCameraController2 = OnvifPtzController;

public class AebellDevicePlugin : IPlugin
{
    /// <summary>
    /// Each type GUID must have a matching entry in ModelNames, because the Register methods read
    /// it with the indexer, which throws KeyNotFoundException for a missing key.
    /// </summary>
    public const string Hd1318TypeGuid = "062D5884-8D64-428C-9664-938ECDF79502";
    public const string E800HC20TypeGuid = "D37EE4F3-6AD3-4905-A039-738DAF0196F8";
    public const string E701TypeGuid = "42964EE6-AF08-4D89-B7FB-4024997C2653";
    public const string HC2020TypeGuid = "63014E17-39BC-4737-8FC1-38B974CD93FA";
    public const string Dvr410TypeGuid = "6E2B53B8-1055-4C48-9888-44F1C3CCCD84";
    public const string E800PcbHc2020TypeGuid = "782C62FE-3672-4FCE-9185-01678BA9F785";
    public const string BrandName = "Aebell";
    /// <summary>
    /// Filled once by the static constructor and read by every Register method; being public and
    /// mutable, entries removed later would break registration.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Registers a type with no PTZ controller and no discovery kit, whose stream slots are filled
    /// only for H264 sub-streams.
    /// </summary>
    private void RegisterHd1318(IPluginHost host)
    {
        DevType_RegInfo build = new DevType_RegInfo();
        build.DeviceTypeGuid = new Guid(Hd1318TypeGuid);
        build.DevTypeModelName = ModelNames[build.DeviceTypeGuid];
        build.DevTypeBrandName = BrandName;
        // The capability value is a raw flag combination cast to the enum, and each type uses its
        // own value.
        build.Capabilities = (DevType_Capabilities)5L;
        // The host calls this factory per connection. Index 0 is read without a length check, so
        // subParams must hold at least one entry. A non-H264 primary leaves the Primary slot unset
        // rather than substituting another class.
        build.GetCameraService = new GetCameraServiceDelegate(delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(ConfiguredFrameSource);
            }
            // The length test comes first so a single-entry array never reaches index 1.
            if (subParams.Length > 1 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(ConfiguredFrameSource);
            }
            return service;
        });
        host.RegisterDevType(build);
        // Declares the same two stream types the factory can fill, under the same device type
        // GUID.
        MediaStream_RegInfo regInfo = new MediaStream_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(Hd1318TypeGuid);
        regInfo.StreamFormat = VideoStreamFormats.H264;
        regInfo.ConnectionType = (NetworkConnectionTypes)2;
        regInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream);
        // Both parameter arrays hold two elements left at their default values.
        regInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        regInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(regInfo);
    }

    /// <summary>
    /// Differs from RegisterHd1318 by attaching a PTZ controller and by filling slots without
    /// checking the stream format.
    /// </summary>
    private void RegisterE800HC20(IPluginHost host)
    {
        DevType_RegInfo build = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(E800HC20TypeGuid)
        };
        build.DevTypeModelName = ModelNames[build.DeviceTypeGuid];
        build.DevTypeBrandName = BrandName;
        build.Capabilities = (DevType_Capabilities)8197L;
        build.GetCameraService = new GetCameraServiceDelegate(delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            // Each service gets its own controller, built from the same connection parameters as
            // its streams.
            service.PtzController = new ConnectionMonitor(conParam);
            service.StreamClasses[ChannelStreamTypes.Primary] = typeof(ConfiguredFrameSource);
            // A second sub-stream fills ExtraStream whatever its format, unlike the H264 check in
            // RegisterHd1318.
            if (subParams.Length > 1)
            {
                service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(ConfiguredFrameSource);
            }
            return service;
        });
        host.RegisterDevType(build);
        MediaStream_RegInfo regInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = build.DeviceTypeGuid
        };
        regInfo.StreamFormat = VideoStreamFormats.H264;
        regInfo.ConnectionType = (NetworkConnectionTypes)2;
        regInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream);
        regInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        regInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(regInfo);
    }

    /// <summary>
    /// Same factory and stream record as RegisterE800HC20; only the capability value differs.
    /// </summary>
    private void RegisterE701(IPluginHost host)
    {
        DevType_RegInfo build = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(E701TypeGuid)
        };
        build.DevTypeModelName = ModelNames[build.DeviceTypeGuid];
        build.DevTypeBrandName = BrandName;
        build.Capabilities = (DevType_Capabilities)8326L;
        build.GetCameraService = new GetCameraServiceDelegate(delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            service.PtzController = new ConnectionMonitor(conParam);
            service.StreamClasses[ChannelStreamTypes.Primary] = typeof(ConfiguredFrameSource);
            if (subParams.Length > 1)
            {
                service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(ConfiguredFrameSource);
            }
            return service;
        });
        host.RegisterDevType(build);
        MediaStream_RegInfo regInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = build.DeviceTypeGuid
        };
        regInfo.StreamFormat = VideoStreamFormats.H264;
        regInfo.ConnectionType = (NetworkConnectionTypes)2;
        regInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream);
        regInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        regInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(regInfo);
    }

    /// <summary>
    /// Adds an external network port list holding the catalog's default descriptor, along with a
    /// PTZ controller and H264-only stream slots.
    /// </summary>
    private void RegisterHC2020(IPluginHost host)
    {
        DevType_RegInfo build = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(HC2020TypeGuid)
        };
        build.DevTypeModelName = ModelNames[build.DeviceTypeGuid];
        build.DevTypeBrandName = BrandName;
        build.Capabilities = (DevType_Capabilities)73733L;
        build.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        build.GetCameraService = new GetCameraServiceDelegate(delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            service.PtzController = new PtzCameraController2(conParam);
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(PsiaMpeg4Stream2);
            }
            // This type tests for exactly two sub-streams, so an array of three entries leaves
            // ExtraStream unset, while the other types test Length > 1.
            if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(PsiaMpeg4Stream2);
            }
            return service;
        });
        host.RegisterDevType(build);
        MediaStream_RegInfo regInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(HC2020TypeGuid)
        };
        regInfo.StreamFormat = VideoStreamFormats.H264;
        regInfo.ConnectionType = (NetworkConnectionTypes)2;
        regInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream);
        regInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        regInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(regInfo);
    }

    /// <summary>
    /// Registers a type that can be found through ONVIF discovery and that fills four stream slots
    /// instead of two.
    /// </summary>
    private void RegisterDvr410(IPluginHost host)
    {
        DevType_RegInfo build = new DevType_RegInfo();
        build.DeviceTypeGuid = new Guid(Dvr410TypeGuid);
        build.DevTypeModelName = ModelNames[build.DeviceTypeGuid];
        build.DevTypeBrandName = BrandName;
        // The kit gets two patterns: the first matches the brand, whitespace, then "DVR", ignoring
        // case; the second matches a literal, case-sensitive. It also gets default login
        // credentials and no extra verification flags.
        build.GetDiscoveryKit = new GetDiscoveryKitDelegate(delegate
        {
            return new OnvifDiscoveryKit(
                new Regex("Aebell\\s+DVR", RegexOptions.IgnoreCase),
                new Regex("DVR/Tilt"),
                new NetworkCredential("admin", "123456"),
                RegexVerificationFlags.None
            );
        });
        build.Capabilities = (DevType_Capabilities)198L;
        build.GetCameraService = new GetCameraServiceDelegate(delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            // An H264 primary fills both the Primary and the Mjpeg slot with the same class, and
            // an H264 secondary does the same for ExtraStream and MjpegSecondary.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(DvrCameraStream);
                service.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(DvrCameraStream);
            }
            if (subParams.Length > 1 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DvrCameraStream);
                service.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(DvrCameraStream);
            }
            return service;
        });
        host.RegisterDevType(build);
        MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo();
        mediaStream_RegInfo.DeviceTypeGuid = new Guid(Dvr410TypeGuid);
        mediaStream_RegInfo.StreamFormat = VideoStreamFormats.H264;
        mediaStream_RegInfo.ConnectionType = (NetworkConnectionTypes)2;
        // Declares all four stream types so the record matches every slot the factory can fill.
        mediaStream_RegInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Mjpeg | ChannelStreamTypes.MjpegSecondary);
        mediaStream_RegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_RegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStream_RegInfo);
    }

    /// <summary>
    /// Registers a type that has discovery but no PTZ controller, with H264-only stream slots.
    /// </summary>
    private void RegisterE800PcbHc2020(IPluginHost host)
    {
        DevType_RegInfo build = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(E800PcbHc2020TypeGuid)
        };
        build.DevTypeModelName = ModelNames[build.DeviceTypeGuid];
        build.DevTypeBrandName = BrandName;
        // Here the brand name is the case-insensitive first pattern, and the second pattern is a
        // case-sensitive literal.
        build.GetDiscoveryKit = new GetDiscoveryKitDelegate(delegate
        {
            return new OnvifDiscoveryKit(
                new Regex(BrandName, RegexOptions.IgnoreCase),
                new Regex("Aebell_BL_E800PCB_HC20_20"),
                new NetworkCredential("admin", "123456"),
                RegexVerificationFlags.None
            );
        });
        build.Capabilities = (DevType_Capabilities)8197L;
        build.GetCameraService = new GetCameraServiceDelegate(delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(E800StreamProvider);
            }
            if (subParams.Length > 1 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(E800StreamProvider);
            }
            return service;
        });
        host.RegisterDevType(build);
        MediaStream_RegInfo regInfo = new MediaStream_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(E800PcbHc2020TypeGuid);
        regInfo.StreamFormat = VideoStreamFormats.H264;
        regInfo.ConnectionType = (NetworkConnectionTypes)2;
        regInfo.Capabilities.SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream);
        regInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        regInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(regInfo);
    }

    /// <summary>
    /// Runs once, before the first use of the type, so ModelNames is complete before any Register
    /// method reads it. A duplicate GUID would make Add throw and the type fail to initialize.
    /// </summary>
    static AebellDevicePlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(Hd1318TypeGuid), "BL-E800PCB-HD13-18");
        ModelNames.Add(new Guid(E800PcbHc2020TypeGuid), "BL-E800PCB-HC20-20");
        ModelNames.Add(new Guid(E800HC20TypeGuid), "BL-E800H-C20");
        ModelNames.Add(new Guid(E701TypeGuid), "BL-E701F, E704FD, E712FD");
        ModelNames.Add(new Guid(Dvr410TypeGuid), "BL-DVR-410-4D");
        ModelNames.Add(new Guid(HC2020TypeGuid), "HC20-20");
        // The loop only reads the dictionary, so enumerating Keys while indexing into it does not
        // invalidate the enumerator.
        foreach (var current in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(current, ModelNames[current]);
        }
    }

    /// <summary>
    /// A new Guid is built on each call, but its value is fixed, so the plugin identity never
    /// changes.
    /// </summary>
    public Guid Id
    {
        get
        {
            return new Guid("9E33F409-50A2-4BE6-AC15-8E1697B7E211");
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
        get
        {
            return "Brirarel";
        }
    }

    /// <summary>
    /// The log manager is assigned before any registration so code run afterwards logs through the
    /// host. The calls then register the six types in this order.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        this.RegisterHd1318(host);
        this.RegisterE800HC20(host);
        this.RegisterE701(host);
        this.RegisterDvr410(host);
        this.RegisterHC2020(host);
        this.RegisterE800PcbHc2020(host);
    }

    public AebellDevicePlugin()
    {
    }
}
