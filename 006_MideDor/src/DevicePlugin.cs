/*
 * Registers five device types of one brand with a plugin host and supplies the per-connection
 * service objects for each type. The static constructor builds two discovery regexes and a
 * GUID-to-model-name map, and registers every map entry with DeviceTypeRegistry before any
 * instance code runs. Initialize sets the host's log manager and then calls the type-specific
 * registration methods. Most of them fill a DevType_RegInfo whose GetCameraService delegate builds
 * a CameraService per connection, mapping channel stream types to service-channel types. The same
 * GUID is then used to register video formats and stream types. The regexes are consumed only by
 * the legacy-camera discovery kit.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Melnonex.Cam.MotionDetection;
using MideDor.DevCon.Melnonex.DVR.IO.DigitalInputs;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO;

using ExternalNetworkPortDescriptor = Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor;

using System.Net;
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;
using IpcPtzController = DvrPtzController2;
using MelnonexDetectionSubStream = MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream;
using CameraMotionDetectionSubStream = MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream;
using Belravio_XxxxD_MotionDetectorService_Channel = MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream;
using HttpFramesObserver = DynacolorDigitalOutputs;
using CameraArchiveObserver = MelnonexArchiveSearch;
using LegacyDvrChannelArchiveObserver = DynacolorArchiveProvider;
using CameraArchiveSubStream = MelnonexArchiveSubStream;
using BelravioDd3_CameraArchiveSubStream = DvrArchiveSubStream;
using Belravio_XxxD_VideoOut_ServiceChannel = DynacolorLiveStream;
using Belravio_DD3_VideoOut_ServiceChannel = DynacolorLiveStream;
using BuiltInAnalystDescription = TemperatureReceivingAnalystDescription;
using HttpDevice_DeviceFinder = DHDiscovery3;
using HttpDevice_DeviceVerificator = EnumPriorityVerificator;
using HttpProbeFinder = OnvifDeviceFinder;
using Cam_Verifier = PermissiveOnvifVerificator;
using VendorDeviceVerificator = MideDor.DevCon.Melnonex.Discovery.MelnonexDeviceVerificator;
using ProbeDeviceFinder = OnvifDeviceFinder;
using SearchDeviceFinder = UpnpFinder;

internal class DevicePlugin : IPlugin
{
    #region groups

    /// <summary>
    /// Matches "DH-" or "IPC-" anywhere in the input, so a model string such as "IPC-HFW1230"
    /// passes. The legacy discovery kit gives it to one OnvifDeviceVerificator that is shared by
    /// the ONVIF and UPnP finders.
    /// </summary>
    internal static readonly Regex ModelPrefixPattern;
    /// <summary>
    /// Matches text such as "DeviceClass" : "SD", allowing whitespace around the colon, and
    /// captures IPC or SD in group 1. Other class values such as NVR do not match, so the vendor
    /// verificator in the legacy kit receives only these two classes.
    /// </summary>
    private static readonly Regex DeviceClassRegex;

    /// <summary>
    /// Each GUID string identifies a device type to the host and is a key in _devTypeToModelName.
    /// Changing one changes the identity of that type as the host sees it.
    /// </summary>
    private const string VIDEO_RECORDER_AND_LEGACY_CAMERAS_DEV_TYPE_GUID_STR = "651BB7C7-24C4-400D-97D0-59B20E381F8C";
    private const string IPC_SD_DEV_TYPE_GUID_STR = "3ABD8929-CD0E-4FF2-A40C-AC1A2153B28A";
    private const string DHOP_DEV_TYPE_GUID_STR = "15A7D2F9-7AEE-4B8C-84D1-A7C1B3C65039";
    private const string VIDEO_RECORDER_DEV_TYPE_GUID_STR = "D762CA7A-4F94-4FFB-9116-936C2E820133";
    private const string VTO_DEV_TYPE_GUID_STR = "2F3B2BC6-241E-4875-A807-A7EC05B36446";
    private const string BRAND_NAME_MELNONEX = "Melnonex";
    #endregion groups

    /// <summary>
    /// Every registration method reads this map by indexer, so each GUID it uses must be a key here
    /// or a KeyNotFoundException is thrown during Initialize.
    /// </summary>
    private static Dictionary<Guid, string> _devTypeToModelName;
    /// <summary>
    /// Runs once, before the first static member is touched, so the readonly regexes and the model
    /// registry are ready before Initialize calls any registration method.
    /// </summary>
    static DevicePlugin()
    {
        ModelPrefixPattern = new Regex(@"(DH|IPC)-");
        DeviceClassRegex = new Regex(@"DeviceClass""\s*:\s*""(IPC|SD)""");

        _devTypeToModelName = new Dictionary<Guid, string>
        {
            { new Guid(VIDEO_RECORDER_AND_LEGACY_CAMERAS_DEV_TYPE_GUID_STR), "(IPC, SD)-Series" },
            { new Guid(IPC_SD_DEV_TYPE_GUID_STR), "(IPC, SD)-Series (Firmware 2.800+)" },
            { new Guid(DHOP_DEV_TYPE_GUID_STR), "DHOP Series" },
            { new Guid(VIDEO_RECORDER_DEV_TYPE_GUID_STR), "Video Recorder" },
            { new Guid(VTO_DEV_TYPE_GUID_STR), "VTO-XXXX" },
        };

        foreach (var keyValuePair in _devTypeToModelName)
        {
            DeviceTypeRegistry.RegisterModel(keyValuePair.Key, keyValuePair.Value);
        }
    }

    /// <summary>
    /// The delegate runs for every connection, while the analyst description is created once here
    /// and captured by the closure. Its Id therefore matches both the registered description and
    /// the factory key.
    /// </summary>
    private static void RegisterIpcCameras(IPluginHost host)
    {
        var id = new Guid(IPC_SD_DEV_TYPE_GUID_STR);

        DevType_RegInfo regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = id,
            DevTypeModelName = _devTypeToModelName[id],
            DevTypeBrandName = BRAND_NAME_MELNONEX,
        };
        // This raw capability bit mask is identical to the one used for DHOP cameras.
        regInfo.Capabilities = (DevType_Capabilities)0x416015;
        var analyst = new BuiltInAnalystDescription();
        regInfo.CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[] { analyst };
        regInfo.ArchivePlaybackSpeeds = CameraArchiveSubStream.SpeedSteps;
        regInfo.StorageType = DeviceStorageType.OnDevice;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            RtspPortDefaults.RtspPortDescriptor,
            NetworkPortCatalog.DefaultPortDescriptor,
        };
        regInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 640);
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var service = new CameraServiceProvider(conParam, subParams);
            service.PtzController = new IpcPtzController(conParam);
            // Event and MotionDetection resolve to the same alarm sub-stream type through two
            // aliases.
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.Event] = typeof(MelnonexDetectionSubStream);
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.IO] = typeof(DigitalInputsSubStream);
            service.FramesObserver = new HttpFramesObserver(conParam);
            service.ArchiveObserver = new CameraArchiveObserver(conParam);
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.PrimaryArchive] = typeof(CameraArchiveSubStream);
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.MotionDetection] = typeof(CameraMotionDetectionSubStream);
            // Each requested sub-stream maps both its primary and its secondary channel type to
            // the live-stream channel. Repeated stream types overwrite the same keys, and an empty
            // array leaves no video channels mapped.
            foreach (var subParam in subParams)
            {
                var mainChannelStreamType = StreamTypeExtensions.ToPrimaryChannelType(subParam.StreamType);
                var secondChannelStreamType = StreamTypeExtensions.ToSecondaryChannelType(subParam.StreamType);
                service.SubStreamTypesToServiceChannels[mainChannelStreamType] = typeof(Belravio_XxxD_VideoOut_ServiceChannel);
                service.SubStreamTypesToServiceChannels[secondChannelStreamType] = typeof(Belravio_XxxD_VideoOut_ServiceChannel);
            }
            // The thermal alarm provider is looked up by the captured analyst's Id, so it is tied
            // to the built-in analyst registered above.
            service.AnalystClassFactories[analyst.Id] = typeof(ThermalAlarmProvider);
            return service;
        };
        host.RegisterDevType(regInfo);

        var formats = new VideoStreamFormats[] {
            VideoStreamFormats.MJPEG,
            VideoStreamFormats.H264,
            VideoStreamFormats.H265,
        };
        // These are the twelve stream types advertised for this GUID. Each one mapped in the
        // delegate above is among them, as are the video channels the loop may add.
        var typedStreams = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream | ChannelStreamTypes.Event | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.MotionDetection;

        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, id, formats,
            NetworkConnectionTypes.Tcp | NetworkConnectionTypes.SecureHTTP,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = typedStreams,
            });
    }

    /// <summary>
    /// Identical to RegisterIpcCameras except for the GUID and the PTZ controller.
    /// FocusZoomCameraService offers zoom and focus only, with no pan or tilt directions.
    /// </summary>
    private static void RegisterDhopCameras(IPluginHost host)
    {
        var id = new Guid(DHOP_DEV_TYPE_GUID_STR);

        DevType_RegInfo regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = id,
            DevTypeModelName = _devTypeToModelName[id],
            DevTypeBrandName = BRAND_NAME_MELNONEX,
        };
        regInfo.Capabilities = (DevType_Capabilities)0x416015;
        var analyst = new BuiltInAnalystDescription();
        regInfo.CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[] { analyst };
        regInfo.ArchivePlaybackSpeeds = CameraArchiveSubStream.SpeedSteps;
        regInfo.StorageType = DeviceStorageType.OnDevice;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            RtspPortDefaults.RtspPortDescriptor,
            NetworkPortCatalog.DefaultPortDescriptor,
        };
        regInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 640);
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var provider = new CameraServiceProvider(conParam, subParams);
            provider.PtzController = new FocusZoomCameraService(conParam);
            provider.SubStreamTypesToServiceChannels[ChannelStreamTypes.Event] = typeof(MelnonexDetectionSubStream);
            provider.SubStreamTypesToServiceChannels[ChannelStreamTypes.IO] = typeof(DigitalInputsSubStream);
            provider.FramesObserver = new HttpFramesObserver(conParam);
            provider.ArchiveObserver = new CameraArchiveObserver(conParam);
            provider.SubStreamTypesToServiceChannels[ChannelStreamTypes.PrimaryArchive] = typeof(CameraArchiveSubStream);
            provider.SubStreamTypesToServiceChannels[ChannelStreamTypes.MotionDetection] = typeof(CameraMotionDetectionSubStream);
            foreach (var streamParams in subParams)
            {
                var primaryType = StreamTypeExtensions.ToPrimaryChannelType(streamParams.StreamType);
                var secondaryType = StreamTypeExtensions.ToSecondaryChannelType(streamParams.StreamType);
                provider.SubStreamTypesToServiceChannels[primaryType] = typeof(Belravio_XxxD_VideoOut_ServiceChannel);
                provider.SubStreamTypesToServiceChannels[secondaryType] = typeof(Belravio_XxxD_VideoOut_ServiceChannel);
            }
            provider.AnalystClassFactories[analyst.Id] = typeof(ThermalAlarmProvider);
            return provider;
        };
        host.RegisterDevType(regInfo);

        var formats = new VideoStreamFormats[] {
            VideoStreamFormats.MJPEG,
            VideoStreamFormats.H264,
            VideoStreamFormats.H265,
        };
        var typedStreams = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra3ArchiveStream | ChannelStreamTypes.Event | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.MotionDetection;

        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, id, formats,
            NetworkConnectionTypes.Tcp | NetworkConnectionTypes.SecureHTTP,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = typedStreams,
            });
    }

    /// <summary>
    /// Unlike the camera types, this one carries its own discovery kit, stores on both the device
    /// and the host, plays archives only at normal speed, and exposes only the RTSP port.
    /// </summary>
    private void RegisterVideoRecorder(IPluginHost host)
    {
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(VIDEO_RECORDER_DEV_TYPE_GUID_STR),
            GetDiscoveryKit = delegate()
            {
                #region DiscoveryKit
                // A new kit is built on every GetDiscoveryKit call. It holds two finder/verifier
                // pairs: the vendor HTTP finder paired with a priority verificator tagged
                // MelnonexDvr, and an ONVIF finder paired with a permissive verificator.
                var discoveryKit = new DiscoveryKit();
                discoveryKit.AddTools(new HttpDevice_DeviceFinder(), new HttpDevice_DeviceVerificator(BelravioPriority.MelnonexDvr));

                discoveryKit.AddTools(new HttpProbeFinder(), new Cam_Verifier());
                // Discovery probes authenticate with this fixed credential pair.
                discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
                return discoveryKit;
                #endregion
            },
        };

        // These are set after the initializer because the initializer cannot read the
        // DeviceTypeGuid it is assigning.
        regInfo.DevTypeModelName = _devTypeToModelName[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BRAND_NAME_MELNONEX;
        regInfo.Capabilities = (DevType_Capabilities)0x96096;
        regInfo.StorageType = DeviceStorageType.Both;

        regInfo.ArchivePlaybackSpeeds = new[] { 1.0 };

        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> {
            RtspPortDefaults.RtspPortDescriptor
        };
        regInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 640);
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            // Archive, frames and PTZ use the DVR-specific implementations rather than the camera
            // ones used by the IPC and DHOP types.
            var service = new CameraServiceProvider(conParam, subParams)
                {
                    ArchiveObserver = new LegacyDvrChannelArchiveObserver(conParam),
                    FramesObserver = new HttpFramesObserver(conParam),
                    PtzController = new DvrPtzController(conParam),
                };
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.PrimaryArchive] = typeof(BelravioDd3_CameraArchiveSubStream);
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.IO] = typeof(DigitalInputsSubStream);
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.Event] = typeof(BELRAVIO_DD3_AlarmSubStream);
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.MotionDetection] = typeof(Belravio_XxxxD_MotionDetectorService_Channel);
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.Primary] = typeof(Belravio_DD3_VideoOut_ServiceChannel);
            service.SubStreamTypesToServiceChannels[ChannelStreamTypes.PrimarySecondary] = typeof(Belravio_DD3_VideoOut_ServiceChannel);
            // Extra streams are mapped only when exactly two sub-stream parameters arrive. With
            // one parameter, or with three or more, ExtraStream and ExtraArchiveStream stay
            // unmapped for that connection.
            if (subParams.Length == 2)
            {
                service.SubStreamTypesToServiceChannels[ChannelStreamTypes.ExtraStream] = typeof(Belravio_DD3_VideoOut_ServiceChannel);
                service.SubStreamTypesToServiceChannels[ChannelStreamTypes.ExtraArchiveStream] = typeof(Belravio_DD3_VideoOut_ServiceChannel);
            }

            return service;
        };
        host.RegisterDevType(regInfo);

        // Only MJPEG and H264 are registered here, with the eight stream types that the delegate
        // can map.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid(VIDEO_RECORDER_DEV_TYPE_GUID_STR),
            new[] {
                VideoStreamFormats.MJPEG,
                VideoStreamFormats.H264,
            },
            NetworkConnectionTypes.Tcp | NetworkConnectionTypes.SecureHTTP,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.Event | ChannelStreamTypes.Primary
                                     | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream
                                     | ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO,
            });
    }

    /// <summary>
    /// The shared helper creates the registration, and this method attaches only a discovery kit.
    /// The helper's trailing false argument is passed as it stands.
    /// </summary>
    private static void RegisterLegacyCameras(IPluginHost host)
    {
        var id = new Guid(VIDEO_RECORDER_AND_LEGACY_CAMERAS_DEV_TYPE_GUID_STR);
        DevType_RegInfo regInfo = CameraRegistration.CreateDevTypeRegistration(host, id, _devTypeToModelName[id], BRAND_NAME_MELNONEX, false);
        regInfo.GetDiscoveryKit = delegate()
        {
            var discoveryKit = new DiscoveryKit
            {
                AuthInformation = new NetworkCredential("admin", "admin"),
            };
            // The vendor verificator receives DeviceClassRegex, so devices found over HTTP are
            // checked for an IPC or SD device class.
            discoveryKit.AddTools(new HttpDevice_DeviceFinder(), new VendorDeviceVerificator(DeviceClassRegex, BelravioPriority.MelnonexCam));
            // The first argument is null, and ModelPrefixPattern is the only pattern given. The
            // single instance is reused by both the ONVIF probe finder and the UPnP search finder.
            var modelVerificator = new OnvifDeviceVerificator(null, ModelPrefixPattern);
            discoveryKit.AddTools(new ProbeDeviceFinder(), modelVerificator);
            discoveryKit.AddTools(new SearchDeviceFinder(), modelVerificator);
            return discoveryKit;
        };
    }

    #region Plugin

    public Guid Id
    {
        get
        {
            // A new Guid object is built on each read, but its value never changes, so the plugin
            // keeps a stable identity.
            return new Guid("21B84B0A-FBE4-4059-BCD3-CE57C4A52ACC");
        }
    }

    public string Name
    {
        get
        {
            return BRAND_NAME_MELNONEX;
        }
    }

    public string SystemName
    {
        get
        {
            // A constant system name, independent of any device or host state.
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        // This is assigned first so that any logging during the registrations below goes through
        // the host's camera log manager.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterVideoRecorder(host);
        RegisterLegacyCameras(host);
        RegisterIpcCameras(host);
        RegisterDhopCameras(host);

        // The VTO type gets only the helper's default registration, with no discovery kit or
        // service factory added in this method.
        Guid id = new Guid(VTO_DEV_TYPE_GUID_STR);
        CameraRegistration.CreateDevTypeRegistration(host, id, _devTypeToModelName[id], BRAND_NAME_MELNONEX);
    }

    #endregion Plugin
}
