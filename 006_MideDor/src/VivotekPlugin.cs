/*
 * Registers six Vivotek camera device types with the plugin host. The static constructor fills
 * ModelNames, mapping each device-type GUID to a model label, and records every pair in
 * DeviceTypeRegistry. This runs before any member of the class is used, so the map is always
 * filled before the Add methods index it. Initialize sets the logging manager and then calls one
 * Add method per type. Each Add method builds a DevType_RegInfo with a model name, brand,
 * capability flags and a GetCameraService factory, registers it with the host, and then registers
 * one MediaStream_RegInfo per stream format it offers. The factory maps stream types to provider
 * types according to the sub-stream parameters it is given.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vivotek.Models.VivotekCam.IO;
// The drivers below are repeats of built ones or stand in out files (the VCM tunnel, the 6xxx's stream); each is
// pointed at the built Vivotek driver of its kind: the camctrl PTZ, the digital I/O, the MJPEG and RTSP streams.
using HttpPtzController = MideDor.VivotekPtzController;
using VivotekCamDevice = Gardalor.IpDevices.IO.VivotekDigitalIoController;
using HttpFrameProvider2 = MjpegStream;
using VivotekFrameProvider = VivotekRtspSubStream;
using VivotekCamH264StreamHQChunkJpeg = VivotekRtspSubStream;
using TcpFrameProvider = VivotekRtspSubStream;
// The inputs stream (getdi.cgi) is DigitalInputPoller.
using VivotekCamIOSubStream = DigitalInputPoller;

/// <summary>
/// Main-Plugin-Class
/// </summary>
public class VivotekPlugin : Gardalor.IPlugin {

    /// <summary>
    /// Device-type GUIDs kept as strings and parsed with new Guid(...) wherever they are needed.
    /// Each one must be unique, because the static constructor uses them as Dictionary keys and
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    public const string Guid6xxx = "DD13139B-E9BA-4002-9BB4-0B49491475B0";
    public const string GuidSdIpFdSeries = "48B914FC-5EAE-4904-818B-6DC20906979A";
    public const string GuidIz7151 = "74930E46-7A9B-4e32-B1F8-2BA8C3EA7D7F";
    public const string GuidPt71xx = "A7F7EE66-0C22-4eb3-89ED-362DC8A4CBC8";
    public const string GuidIp8332 = "684CE13E-3FB4-4F77-8093-60DE47B6D235";
    public const string GuidVsMa = "6AA1741D-C3A6-46D2-A40A-A00CC77A83CF";

    /// <summary>
    /// Used both as DevTypeBrandName for every registered type and as the plugin's Name.
    /// </summary>
    public const string VivotekBrandName = "VIVOTEK";

    /// <summary>
    /// GUIDS AND MODEL NAMES
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// The type initializer runs once, before the first access to any member of VivotekPlugin. If
    /// one of the Add calls throws, for example on a repeated GUID, the failure surfaces as a
    /// TypeInitializationException, and every later use of the class fails with it.
    /// </summary>
    static VivotekPlugin()
    {
        // The map is rebuilt here rather than initialized inline, so ModelNames is complete before
        // the registry loop below reads it.
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(Guid6xxx), "(PZ,FD)-6xxx");
        ModelNames.Add(new Guid(GuidSdIpFdSeries), "SD,IP,FD,CC,FE,VS,IB,IT,MS");
        ModelNames.Add(new Guid(GuidIz7151), "IZ-7151");
        ModelNames.Add(new Guid(GuidPt71xx), "PT-71xx");
        ModelNames.Add(new Guid(GuidIp8332), "IP-8332");
        ModelNames.Add(new Guid(GuidVsMa), "VS,MA");

        // Walks the keys and looks each label up again, registering one model per entry; for six
        // entries that is six RegisterModel calls. Dictionary enumeration order is unspecified, so
        // no registration order should be relied on.
        foreach (Guid guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    /// <summary>
    /// DEVICE TYPES
    /// </summary>
    private static void AddVivotekMA(IPluginHost host)
    {
        // The MA/VS type sets no GetDiscoveryKit, unlike the other five types, so it gets no ONVIF
        // discovery kit from this plugin.
        DevType_RegInfo devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidVsMa),
        };

        // Indexes ModelNames with the GUID set just above. A GUID missing from the static map
        // would throw KeyNotFoundException here, while Initialize is running.
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = VivotekBrandName;
        // The flags are OR-combined, so this type declares MJPEG, main-stream, device-parameter,
        // IO and PTZ support all at once.
        devTypeInfo.Capabilities = DevType_Capabilities.MJPEG | DevType_Capabilities.SupportsMainStream | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.IODevice | DevType_Capabilities.Ptz;
        // A single entry, the catalog's default descriptor, is the only external network port this
        // type declares.
        devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // The factory receives the connection parameters and an array with one entry per
        // configured sub-stream. Only the array's length is read here, never its contents.
        devTypeInfo.GetCameraService = (conParam, subParams) =>
        {
            // The alarm source is built from the same connection parameters as the camera service.
            // Through the using alias it is a VivotekDigitalIoController.
            var vivotekCamera = new CameraService(conParam, subParams)
            {
                AlarmSource = new VivotekCamDevice(conParam),
            };

            // StreamClasses stores provider types, not instances. Through the alias, IO maps to
            // DigitalInputPoller.
            vivotekCamera.StreamClasses[ChannelStreamTypes.IO] = typeof(VivotekCamIOSubStream);
            // Through the alias, motion-detection, primary video and main-stream sound all map to
            // the same VivotekRtspSubStream type.
            vivotekCamera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(VivotekCamH264StreamHQChunkJpeg);
            vivotekCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(VivotekCamH264StreamHQChunkJpeg);
            vivotekCamera.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(VivotekCamH264StreamHQChunkJpeg);

            // The extra stream and alternate sound are mapped only when exactly two sub-parameter
            // sets are passed. With one set, or with three, neither ExtraStream nor SoundAltStream
            // has a provider.
            if (subParams.Length == 2)
            {
                vivotekCamera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VivotekCamH264StreamHQChunkJpeg);
                vivotekCamera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(VivotekCamH264StreamHQChunkJpeg);
            }

            return vivotekCamera;
        };

        // The device type is registered before its media-stream entries, and every media-stream
        // entry below carries this same GUID.
        host.RegisterDevType(devTypeInfo);

        // This is the first of four registrations that differ only in StreamFormat: JPEG, H264,
        // MJPEG and MPEG4, all over Http. The nested "Capabilities = { ... }" initializer has no
        // "new", so it sets properties on the object the Capabilities getter already returns. new
        // DeviceParameters[2] holds two zero-valued entries.
        var regInfo1 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidVsMa),
            StreamFormat = Gardalor.Config.VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream |
                ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
            }
        };

        // Registers the JPEG entry.
        host.RegisterMediaStreamInfo(regInfo1);

        var regInfo2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidVsMa),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream |
                ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
            }
        };

        // Registers the H264 entry, with the same stream types as the JPEG entry.
        host.RegisterMediaStreamInfo(regInfo2);

        var regInfo3 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidVsMa),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream |
                ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
            }
        };

        // Registers the MJPEG entry.
        host.RegisterMediaStreamInfo(regInfo3);

        var regInfo4 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidVsMa),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream |
                ChannelStreamTypes.MdStream | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
            }
        };

        // Registers the MPEG4 entry, the last of the four formats for this type.
        host.RegisterMediaStreamInfo(regInfo4);
    }

    /// <summary>
    /// DEVICE TYPES
    /// </summary>
    private void AddVivotekIP8332(IPluginHost host)
    {
        // Each call of GetDiscoveryKit builds a new OnvifDiscoveryKit, so no kit instance is
        // shared between discovery runs.
        var devTypeInfo = new DevType_RegInfo
        {
            GetDiscoveryKit = () =>
            {
                // The pattern allows optional whitespace on either side of an optional hyphen and
                // ignores case. "Vivotek", "VIVO-TEK" and "vivo - tek" all match; "Vivo_tek" does
                // not. The same kit setup is repeated in four more Add methods.
                var discoveryKit = new OnvifDiscoveryKit(new Regex("Vivo\\s*-?\\s*tek", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
                return discoveryKit;
            },
            DeviceTypeGuid = new Guid(GuidIp8332),
        };

        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = VivotekBrandName;
        // Only video and main-stream flags are declared here, although the factory below can also
        // map sound streams.
        devTypeInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.SupportsMainStream;

        // The factory reads subParams[0] without checking the array's length, so it requires at
        // least one entry; an empty array throws IndexOutOfRangeException. A first stream in a
        // format other than MJPEG, MPEG4 or H264, such as JPEG, leaves Primary unmapped.
        devTypeInfo.GetCameraService = (conParam, subParams) =>
        {
            var vivotekCamera = new CameraService(conParam, subParams);

            // MJPEG maps Primary and motion detection but no sound stream. The MPEG4 and H264
            // branches map sound but leave MdStream unset unless the second stream sets it.
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
            {
                vivotekCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegHttpStreamProvider);
                vivotekCamera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MjpegHttpStreamProvider);
            }
            else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                vivotekCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(Mpeg4RtspStreamProvider);
                vivotekCamera.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(Mpeg4RtspStreamProvider);
            }
            else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
            {
                vivotekCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(VivotekFrameProvider);
                vivotekCamera.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(VivotekFrameProvider);
            }

            // Exactly two entries are needed. The second stream's format picks the ExtraStream
            // provider independently of the first stream's format.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {
                    vivotekCamera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegHttpStreamProvider);
                    // This overwrites any MdStream set from the first stream. For example, with an
                    // H264 first stream and an MJPEG second stream, motion detection uses
                    // MjpegHttpStreamProvider taken from the second stream.
                    vivotekCamera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MjpegHttpStreamProvider);
                }
                else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
                {
                    vivotekCamera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(Mpeg4RtspStreamProvider);
                    vivotekCamera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(Mpeg4RtspStreamProvider);
                }
                else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                {
                    vivotekCamera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VivotekFrameProvider);
                    vivotekCamera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(VivotekFrameProvider);
                }
            }
            return vivotekCamera;
        };

        // Applies settings for one sub-stream by calling the static SetCameraSettings of the
        // provider that matches its format. A format with no branch applies nothing.
        devTypeInfo.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
            {
                MjpegHttpStreamProvider.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                Mpeg4RtspStreamProvider.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
            {
                VivotekFrameProvider.SetCameraSettings(conParams, subParams);
            }

            // The lambda returns true in every case, including when no branch matched.
            return true;
        };

        host.RegisterDevType(devTypeInfo);

        // MJPEG is the only IP-8332 format registered over Tcp; the MPEG4 and H264 entries use
        // Http. SupportedDeviceParameters has one slot per stream, and both slots allow the same
        // resolution/rate and mirror settings.
        var regInfo1 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidIp8332),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter, DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter }
            }
        };

        // Registers the MJPEG entry, which offers no sound stream types.
        host.RegisterMediaStreamInfo(regInfo1);

        var regInfo2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidIp8332),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter, DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter }
            }
        };

        // Registers the MPEG4 entry, which adds both sound streams.
        host.RegisterMediaStreamInfo(regInfo2);

        var regInfo3 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidIp8332),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter, DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter }
            }
        };

        // Registers the H264 entry, with the same stream types and parameters as the MPEG4 entry.
        host.RegisterMediaStreamInfo(regInfo3);
    }

    /// <summary>
    /// DEVICE TYPES
    /// </summary>
    private void AddVivotekPT71xx(IPluginHost host)
    {
        // The PT-71xx type uses the same ONVIF discovery setup as the IP-8332 type.
        var devTypeInfo = new DevType_RegInfo
        {
            GetDiscoveryKit = () =>
            {
                var discoveryKit = new OnvifDiscoveryKit(new Regex("Vivo\\s*-?\\s*tek", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
                return discoveryKit;
            },
            DeviceTypeGuid = new Guid(GuidPt71xx),
        };

        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = VivotekBrandName;
        // Video and MJPEG are declared, but the only media-stream entry registered for this type
        // below is MPEG4.
        devTypeInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MJPEG;

        // Through the alias, the PTZ controller is a VivotekPtzController created from the
        // connection parameters.
        devTypeInfo.GetCameraService = (conParam, subParams) =>
        {
            var vivotekCamera = new CameraService(conParam, subParams)
            {
                PtzController = new HttpPtzController(conParam),
            };

            // Only an MPEG4 first stream gets providers. Any second sub-parameter set is ignored,
            // and any other format leaves the service with no stream classes.
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                vivotekCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(SysInfoCameraSubStream);
                vivotekCamera.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(SysInfoCameraSubStream);
            }

            return vivotekCamera;
        };

        // Applies settings only for MPEG4 and returns true for every format.
        devTypeInfo.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                SysInfoCameraSubStream.SetCameraSettings(conParams, subParams);
            }
            return true;
        };

        host.RegisterDevType(devTypeInfo);

        // A single MPEG4 entry over Http covering primary video and its sound; both parameter
        // arrays hold two zero-valued entries.
        var regInfo1 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidPt71xx),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SoundMainStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2],
            }
        };

        host.RegisterMediaStreamInfo(regInfo1);
    }

    /// <summary>
    /// DEVICE TYPES
    /// </summary>
    private void AddVivotek6xxx(IPluginHost host)
    {
        // The 6xxx type is registered with the same discovery regex and a PTZ controller, but with
        // no SetDeviceParameters callback.
        var devTypeInfo = new DevType_RegInfo
        {
            GetDiscoveryKit = () =>
            {
                var discoveryKit = new OnvifDiscoveryKit(new Regex("Vivo\\s*-?\\s*tek", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
                return discoveryKit;
            },
            DeviceTypeGuid = new Guid(Guid6xxx),
        };

        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = VivotekBrandName;
        devTypeInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MJPEG;

        devTypeInfo.GetCameraService = (conParam, subParams) =>
        {
            // Reads subParams[0], so it requires a non-empty array; the second sub-parameter set
            // is never consulted.
            var vss_impl = new CameraService(conParam, subParams)
            {
                PtzController = new HttpPtzController(conParam),
            };

            // Through the aliases, MJPEG maps to MjpegStream and MPEG4 maps to
            // VivotekRtspSubStream. Any other format leaves Primary unmapped.
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
            {
                vss_impl.StreamClasses[ChannelStreamTypes.Primary] = typeof(HttpFrameProvider2);
                vss_impl.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(HttpFrameProvider2);
            }
            else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                vss_impl.StreamClasses[ChannelStreamTypes.Primary] = typeof(TcpFrameProvider);
                vss_impl.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(TcpFrameProvider);
            }

            return vss_impl;
        };

        // The device type is registered before its two Tcp media-stream entries.
        host.RegisterDevType(devTypeInfo);

        // Both 6xxx formats use Tcp. The first parameter slot allows resolution/rate, mirror and
        // flip; the second is default(DeviceParameters), the enum's zero value, which matches
        // offering only primary and main-sound streams.
        var regInfo1 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Guid6xxx),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SoundMainStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter | DeviceParameters.cmd_JPEG_FlipDisplayParameter, default(DeviceParameters) }
            }
        };

        host.RegisterMediaStreamInfo(regInfo1);

        var regInfo2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Guid6xxx),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SoundMainStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter | DeviceParameters.cmd_JPEG_FlipDisplayParameter, default(DeviceParameters) }
            }
        };

        // Registers the MPEG4 entry, with the same stream types and parameters as the MJPEG entry.
        host.RegisterMediaStreamInfo(regInfo2);
    }

    /// <summary>
    /// DEVICE TYPES
    /// </summary>
    private static void AddVivotekFD8XXX(IPluginHost host)
    {
        // This is the widest Vivotek type: PTZ, digital I/O, ONVIF discovery and on-device
        // archive. It is also the only type that mixes direct host registration with the registrar
        // helper.
        var devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidSdIpFdSeries),
            GetDiscoveryKit = () =>
            {
                var discoveryKit = new OnvifDiscoveryKit(new Regex("Vivo\\s*-?\\s*tek", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
                return discoveryKit;
            },
        };

        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = VivotekBrandName;
        // Archive is declared only for this type, and it goes with the storage and playback
        // settings just below.
        devTypeInfo.Capabilities = DevType_Capabilities.Video |
                                    DevType_Capabilities.SupportsMainStream |
                                    DevType_Capabilities.DeviceParamsSupport |
                                    DevType_Capabilities.MJPEG |
                                    DevType_Capabilities.IODevice |
                                    DevType_Capabilities.Ptz |
                                    DevType_Capabilities.Archive;
        // Recordings are marked as held on the device, and the playback speed steps come from
        // VivotekArchiveStream.SpeedSteps.
        devTypeInfo.StorageType = DeviceStorageType.OnDevice;
        devTypeInfo.ArchivePlaybackSpeeds = VivotekArchiveStream.SpeedSteps;

        // Like the MA/VS type, it declares a single default port descriptor.
        devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        // Unlike the IP-8332 factory, this one never reads subParams entries, so a single RTSP
        // provider type serves every live stream whatever the format.
        devTypeInfo.GetCameraService = (conParam, subParams) =>
        {
            // The PTZ controller, alarm source and archive provider are all built from the same
            // connection parameters, each time the factory runs.
            var vivotekCamera = new CameraService(conParam, subParams)
            {
                PtzController = new HttpPtzController(conParam),
                AlarmSource = new VivotekCamDevice(conParam),
                ArchiveProvider = new VivotekArchiveProvider(conParam, null),
            };

            vivotekCamera.StreamClasses[ChannelStreamTypes.IO] = typeof(VivotekCamIOSubStream);
            vivotekCamera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(VivotekCamH264StreamHQChunkJpeg);
            vivotekCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(VivotekCamH264StreamHQChunkJpeg);
            vivotekCamera.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(VivotekCamH264StreamHQChunkJpeg);
            // Archive playback uses its own provider type, separate from the live streams.
            vivotekCamera.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(VivotekArchiveStream);

            // Extra and alternate-sound streams are mapped only when exactly two sub-parameter
            // sets are given.
            if (subParams.Length == 2)
            {
                vivotekCamera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VivotekCamH264StreamHQChunkJpeg);
                vivotekCamera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(VivotekCamH264StreamHQChunkJpeg);
            }

            return vivotekCamera;
        };

        // Registering the device type first makes the GUID reused below refer to a type that is
        // already registered.
        host.RegisterDevType(devTypeInfo);

        // The GUID is copied from devTypeInfo rather than parsed again. Capabilities is filled
        // after construction through the existing object, and no supported parameter arrays are
        // set, unlike every other type.
        var regInfo1 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeInfo.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        // Every FD-series format declares the same seven stream types, including the archive
        // stream.
        regInfo1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive;

        host.RegisterMediaStreamInfo(regInfo1);

        var regInfo2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeInfo.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        // Registers MPEG4 with the same stream-type set as MJPEG.
        regInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive;

        host.RegisterMediaStreamInfo(regInfo2);

        var regInfo3 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeInfo.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        // Registers H264 with the same stream-type set.
        regInfo3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive;

        host.RegisterMediaStreamInfo(regInfo3);

        var regInfo4 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeInfo.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.Http,
        };
        regInfo4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive;

        // JPEG, unlike the three formats above, goes through
        // MediaStreamRegistrar.RegisterIfKnownFormat instead of a direct host call.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, regInfo4);
    }

    /// <summary>
    /// DEVICE TYPES
    /// </summary>
    private void AddVivotekIZ7151(IPluginHost host)
    {
        // The IZ-7151 type has PTZ, discovery, and a settings callback that covers two formats.
        DevType_RegInfo devTypeInfo = new DevType_RegInfo
        {
            GetDiscoveryKit = () =>
                              {
                                  var discoveryKit = new OnvifDiscoveryKit(new Regex("Vivo\\s*-?\\s*tek", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
                                  return discoveryKit;
                              },
            DeviceTypeGuid = new Guid(GuidIz7151),
        };

        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = VivotekBrandName;
        devTypeInfo.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MJPEG;

        devTypeInfo.GetCameraService = (conParam, subParams) =>
        {
            var vivotekCamera = new CameraService(conParam, subParams)
            {
                PtzController = new HttpPtzController(conParam),
            };

            // MJPEG maps only Primary and MPEG4 adds main sound. The second sub-parameter set is
            // never read, and subParams must hold at least one entry.
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
            {
                vivotekCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(VivotekMjpegSubStream);
            }
            else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                vivotekCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(VivotekMpeg4SubStream);
                vivotekCamera.StreamClasses[ChannelStreamTypes.SoundMainStream] = typeof(VivotekMpeg4SubStream);
            }

            return vivotekCamera;
        };

        // Routes settings to the MJPEG or MPEG4 provider's static SetCameraSettings and returns
        // true even when neither matches.
        devTypeInfo.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
            {
                VivotekMjpegSubStream.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MPEG4)
            {
                VivotekMpeg4SubStream.SetCameraSettings(conParams, subParams);
            }
            return true;
        };

        host.RegisterDevType(devTypeInfo);

        // MJPEG over Tcp offers primary video only. Its first parameter slot allows
        // resolution/rate, mirror and flip, and the second slot is the zero value.
        var regInfo1 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidIz7151),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter | DeviceParameters.cmd_JPEG_FlipDisplayParameter, default(DeviceParameters) }
            }
        };

        host.RegisterMediaStreamInfo(regInfo1);

        // MPEG4 uses Http instead and adds main-stream sound, with the same parameter slots.
        var regInfo2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(GuidIz7151),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.SoundMainStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.cmd_jpg_ResIndex_ConstantRate | DeviceParameters.cmd_JPEG_MirrorDisplayParameter | DeviceParameters.cmd_JPEG_FlipDisplayParameter, default(DeviceParameters) }
            }
        };

        host.RegisterMediaStreamInfo(regInfo2);
    }

    /// <summary>
    /// The plugin reports an empty description.
    /// </summary>
    public string Description { get { return string.Empty; } }

    /// <summary>
    /// A new Guid is parsed from the same constant on every access, so callers always get an equal
    /// value.
    /// </summary>
    public Guid Id { get { return new Guid("79642967-EB98-4937-B442-BE6DA37D72AB"); } }

    public string Name { get { return VivotekBrandName; } }

    /// <summary>
    /// Assigns the static LogFacade.LogManager from the host, then registers the types in a fixed
    /// order: FD series, IZ-7151, PT-71xx, 6xxx, IP-8332, MA/VS. An exception in one Add method
    /// stops the ones after it. Calling Initialize twice would register every type again with the
    /// same host.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        AddVivotekFD8XXX(host);
        AddVivotekIZ7151(host);
        AddVivotekPT71xx(host);
        AddVivotek6xxx(host);
        AddVivotekIP8332(host);
        AddVivotekMA(host);
    }

}
