/*
 * Registers a camera plugin with its host. A static constructor maps seven model GUIDs to display
 * names and records them with DeviceTypeRegistry, and Initialize then calls one private method per
 * series. Each method fills a DevType_RegInfo with names and capability flags and, for some
 * series, storage, ports or a discovery-kit factory. It registers that record, then registers the
 * media-stream formats the series accepts. The stored GetCameraService lambda later builds a
 * CameraService and picks a provider type for each channel from the format of the first sub-stream
 * and, when present, the second. ModelNames is the only shared state; it is filled once and then
 * only read.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Panasonic.Models;
using MideDor.DevCon.Panasonic.Models.Audio;
using MideDor.DevCon.Panasonic.Models.OutputSound;
using MideDor.DevCon.Panasonic.Models.Video;
using MideDor.DevCon.Panasonic.Models.Panasonic_iPro.Detection;
using MideDor.DevCon.Panasonic.Models.Panasonic_iPro.Video;
using System;
using System.Net;
using System.Text.RegularExpressions;
using RtspFrameProvider = IProRtspFrameProvider;
using PanasonicIPro_Mjpeg_Video = PanasonicIProRtspStream;
using PanasonicIPro_Audio = PanasonicIProRtspStream;
using PanasonicIPro_DetectionSubStream = PanasonicIProEventStream;
using PanasonicWjAlarmSource = PanasonicIPro_IPCameraController_Ext_PersistentAlarmIO;
using PanasonicBusinessEventSource = MideDor.PanasonicPtzController;
using NetworkDeviceFinder2 = UpnpFinder;
using PanasonicSdFrameProvider = ArchiveStream;
using PrimaryVideoStream2 = MjpegHttpStream;

/// <summary>
/// Плагин.
/// </summary>
public class MacroscopPlugin11 : IPlugin
{
    /// <summary>
    /// Имя производителя.
    /// </summary>
    private const string BrandName = "Panasonic";

    #region Поддерживаемые модели.
    /// <summary>
    /// Panasonic Business (BB-xxxxxx, BL-xxxx, KX-xxxxx).
    /// </summary>
    private const string BusinessSeriesGuid = "63081237-1B29-45be-B5E0-DDF569BC3DA0";

    /// <summary>
    /// WV-(NS32x,NW47x).
    /// </summary>
    private const string NsNwSeriesGuid = "45479AF3-156C-4d17-BE47-B73F008D8FE8";

    /// <summary>
    /// WV-(SCxxx, SWxxx, SPxxx, NPxxx, SFxxx).
    /// </summary>
    private const string IProSeriesGuid = "E276C8AF-82EB-4525-86AF-61DF145D730F";

    /// <summary>
    /// WJ-(xxxxxx).
    /// </summary>
    private const string WjSeriesGuid = "67476926-B8EC-4937-B7A6-B21B56E69D67";

    /// <summary>
    /// WV-SxxxxL.
    /// </summary>
    private const string SxxxxLSeriesGuid = "A2AB40E4-EBEC-44C1-83FF-D945D7A1493E";

    /// <summary>
    /// WV-TW310.
    /// </summary>
    private const string Tw310Guid = "ED1F390C-8041-4786-A6B6-CF0EC2424C94";

    /// <summary>
    /// Альтернативный идентификатор серии WV-(SCxxx, SWxxx, SPxxx, NPxxx, SFxxx).
    /// </summary>
    private const string IProAlternativeGuid = "3445663F-2027-42DC-A1B5-BF2BF83AF8BB";

    /// <summary>
    /// S-series.
    /// </summary>
    private const string SSeriesGuid = "538A3FF0-AB33-4D6F-B6F8-98E8F1395CAF";

    /// <summary>
    /// Соответствие моделей поддерживаемым устройствам.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// A static constructor runs once, before the class is first used, so ModelNames is filled
    /// before Initialize or any Register method looks a name up.
    /// </summary>
    static MacroscopPlugin11()
    {
        // Dictionary.Add throws on a repeated key, so each GUID added here must be distinct.
        // IProAlternativeGuid is left out and reaches the host only through DeviceAlternativeGuids
        // in RegisterIProSeries.
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(BusinessSeriesGuid), "Business (BB-xxxxxx, BL-xxxx, KX-xxxxx)");
        ModelNames.Add(new Guid(IProSeriesGuid), "WV-(SCxxx, SWxxx, SPxxx, NPxxx, SFxxx)");
        ModelNames.Add(new Guid(WjSeriesGuid), "WJ-(xxxxxx)");
        ModelNames.Add(new Guid(NsNwSeriesGuid), "WV-(NS32x,NW47x)");
        ModelNames.Add(new Guid(Tw310Guid), "WV-TW310");
        ModelNames.Add(new Guid(SSeriesGuid), "S-series");
        ModelNames.Add(new Guid(SxxxxLSeriesGuid), "WV-SxxxxL");

        // Every model GUID in the dictionary is registered with its display name. This includes
        // Tw310Guid, even in a 64-bit process where Initialize skips the TW310 device-type
        // registration.
        foreach (Guid modelGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(modelGuid, ModelNames[modelGuid]);
        }
    }
    #endregion

    public Guid Id
    {
        // Parsed from a fixed string on every read, so the value is the same each time; it
        // identifies the plugin itself, apart from the per-series GUIDs above.
        get { return new Guid("241CD66B-330C-4f2a-87FC-0B8754220364"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string PlatformName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Series reach the host in this order: S-series, Business, iPro, NS/NW, TW310 (32-bit
    /// processes only), WJ, then SxxxxL. Each Register method reads only constants and ModelNames,
    /// so no call depends on the result of another.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        // The host's camera log manager is stored first, before any device type or media stream is
        // registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterSSeries(host);

        RegisterBusinessSeries(host);

        RegisterIProSeries(host);

        RegisterNsNwSeries(host);

        // Драйвер, работающий только в х86 процессах.
        if (!Environment.Is64BitProcess)
        {
            // When this call is skipped in a 64-bit process, the host gets no device type or media
            // streams for Tw310Guid, although the static constructor already registered its model
            // name.
            RegisterTw310(host);
        }

        RegisterWjSeries(host);

        RegisterSxxxxLSeries(host);
    }

    /// <summary>
    /// Серия WV-SxxxxL.
    /// </summary>
    /// <param name="host"> Interface to the plugin host. </param>
    private static void RegisterSxxxxLSeries(IPluginHost host)
    {
        // Together with RegisterSSeries, this is one of the two series whose camera factory
        // accepts H265. It is also the only series that registers its media streams through
        // MediaStreamRegistrationExtensions instead of separate RegisterMediaStreamInfo calls.
        Guid deviceTypeGuid = new Guid(SxxxxLSeriesGuid);

        // Outgoing audio uses a G726OutputSoundCodec with the same arguments as the iPro series.
        // Storage is declared as on the device, and only the default port descriptor is exposed.
        DevType_RegInfo devRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeModelName = ModelNames[deviceTypeGuid],
            DevTypeBrandName = BrandName,
            SupportedOutputSoundCodec = new G726OutputSoundCodec(32000, Gardalor.Frames.Sound.GBitOrder.Lsb),
            Capabilities =
                DevType_Capabilities.None |
                DevType_Capabilities.Audio |
                DevType_Capabilities.Archive |
                DevType_Capabilities.Video |
                DevType_Capabilities.Audio |
                DevType_Capabilities.None |
                DevType_Capabilities.OutputAudio,
            StorageType = DeviceStorageType.OnDevice,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor }
        };

        // The host calls this with the connection parameters and an array of sub-stream
        // parameters. subParams[0] is read unconditionally, so an empty array throws
        // IndexOutOfRangeException.
        devRegInfo.GetCameraService =
        (conParam, subParams) =>
        {
            CameraService cam = new CameraService(conParam, subParams)
            {
                AlarmSource = new PanasonicSimpleAlarmOutputProvider(conParam),
                ArchiveSourceProvider = new EventChannel(conParam)
            };
            // The IO, motion-detection and direct-audio providers are set whatever the format, so
            // they exist even when no video type is chosen below.
            cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(PanasonicIProDigitalInputProvider);
            cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(PanasonicIPro_DetectionSubStream);
            cam.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(PanasonicIPro_OutputSound_SubStream);

            // Only MJPEG, H264 and H265 select a Primary type; any other format leaves Primary and
            // PrimarySecondary unset. Because both MJPEG aliases resolve to
            // PanasonicIProRtspStream, every branch here ends up assigning that same type.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PanasonicIPro_Mjpeg_Video);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PanasonicIPro_Audio);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264
                || subParams[0].StreamFormat == VideoStreamFormats.H265)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PanasonicIProRtspStream);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PanasonicIProRtspStream);
            }

            // The extra channels are mapped only when exactly two sub-streams arrive. With one
            // sub-stream, or with three or more, ExtraStream and ExtraArchiveStream stay unset and
            // subParams[1] is not read.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PanasonicIPro_Mjpeg_Video);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PanasonicIPro_Audio);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264
                    || subParams[1].StreamFormat == VideoStreamFormats.H265)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PanasonicIProRtspStream);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PanasonicIProRtspStream);
                }
            }

            // Archive playback is set after the format checks, so ArchiveFragmentProvider4 and the
            // ArchiveStream channel are present whatever the live formats are.
            cam.ArchiveProvider = new ArchiveFragmentProvider4(conParam);
            cam.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveStream);

            return cam;
        };

        // The device type is registered before its media streams, which refer to it through
        // deviceTypeGuid.
        host.RegisterDevType(devRegInfo);

        // The three formats, RTSP as the connection type and one shared capability set go to the
        // extension method in a single call. Each listed stream type is a channel the factory
        // above can fill.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            host,
            deviceTypeGuid,
            new VideoStreamFormats[] { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.MJPEG },
            NetworkConnectionTypes.Rtsp,
            new MediaStream_Capabilities()
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream |
                    ChannelStreamTypes.AudioDirect |
                    ChannelStreamTypes.MdStream |
                    ChannelStreamTypes.IO
            });
    }

    /// <summary>
    /// Серия S-series.
    /// </summary>
    /// <param name="host"> Interface to the plugin host. </param>
    private static void RegisterSSeries(IPluginHost host)
    {
        // Compared with SxxxxL, this series omits the Video and OutputAudio flags and the output
        // codec, and its RTSP channels use IProRtspFrameProvider instead of
        // PanasonicIProRtspStream.
        Guid deviceTypeGuid = new Guid(SSeriesGuid);

        // The model name is a literal equal to the ModelNames entry for SSeriesGuid.
        // ArchivePlaybackSpeeds, which only this series sets, comes from
        // ArchiveStream.PlaybackRates, and ArchiveStream is also the type mapped to PrimaryArchive
        // below.
        DevType_RegInfo devRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeBrandName = BrandName,
            DevTypeModelName = "S-series",
            Capabilities =
                DevType_Capabilities.None |
                DevType_Capabilities.Audio |
                DevType_Capabilities.Archive |
                DevType_Capabilities.Audio |
                DevType_Capabilities.None,
            StorageType = DeviceStorageType.OnDevice,
            ArchivePlaybackSpeeds = ArchiveStream.PlaybackRates,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor }
        };

        devRegInfo.GetCameraService =
        (conParams, subStreamParams) =>
        {
            CameraService cam = new CameraService(conParams, subStreamParams);
            cam.AlarmSource = new PanasonicSimpleAlarmOutputProvider(conParams);
            cam.ArchiveProvider = new ArchiveFragmentProvider4(conParams);
            cam.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveStream);
            // Motion detection and IO both use PanasonicIProEventStream here. The other series
            // that map IO give it PanasonicIProDigitalInputProvider instead.
            cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(PanasonicIProEventStream);
            cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(PanasonicIProEventStream);

            // With MJPEG, Primary gets PanasonicIProRtspStream through its alias while
            // PrimarySecondary gets IProRtspFrameProvider. With H264 or H265 both get
            // IProRtspFrameProvider, and any other format leaves both unset. The second sub-stream
            // follows the same rules.
            if (subStreamParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PanasonicIPro_Mjpeg_Video);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspFrameProvider);
            }
            else if (subStreamParams[0].StreamFormat == VideoStreamFormats.H264
                || subStreamParams[0].StreamFormat == VideoStreamFormats.H265)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspFrameProvider);
            }

            if (subStreamParams.Length == 2)
            {
                if (subStreamParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PanasonicIPro_Mjpeg_Video);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider);
                }
                else if (subStreamParams[1].StreamFormat == VideoStreamFormats.H264
                    || subStreamParams[1].StreamFormat == VideoStreamFormats.H265)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider);
                }
            }

            return cam;
        };

        host.RegisterDevType(devRegInfo);

        // Capabilities = { ... } is a nested object initializer: it sets SupportedStreamTypes on
        // the object MediaStream_RegInfo already holds rather than assigning a new one, so that
        // object must be non-null after construction. MJPEG is registered over TCP, and H264 and
        // H265 below over UDP, all with the same stream types.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream |
                    ChannelStreamTypes.MdStream |
                    ChannelStreamTypes.IO
            }
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Udp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream |
                    ChannelStreamTypes.MdStream |
                    ChannelStreamTypes.IO
            }
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Udp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream |
                    ChannelStreamTypes.MdStream |
                    ChannelStreamTypes.IO
            }
        });
    }

    /// <summary>
    /// Серия WV-TW310.
    /// </summary>
    /// <param name="host"> Interface to the plugin host. </param>
    private void RegisterTw310(IPluginHost host)
    {
        // Only the GUID is set in the initializer. Discovery, names, capabilities, storage and
        // ports are assigned one by one afterwards, all before RegisterDevType below.
        DevType_RegInfo devRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(Tw310Guid)
        };

        devRegInfo.GetDiscoveryKit =
            () =>
            {
                // Discovery matches the brand name anywhere in the text, ignoring case. The model
                // pattern needs the literal "WV-", then optional whitespace, then TW310, so
                // "WV-TW310" and "wv- tw310" match while "WVTW310" does not.
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase),
                    new Regex(@"WV-\s*TW310", RegexOptions.IgnoreCase),
                    null,
                    RegexVerificationFlags.None);
            };

        devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = BrandName;
        devRegInfo.Capabilities =
            DevType_Capabilities.None |
            DevType_Capabilities.Archive |
            DevType_Capabilities.None |
            DevType_Capabilities.Archive |
            DevType_Capabilities.Archive |
            DevType_Capabilities.OutputAudio;
        devRegInfo.StorageType = DeviceStorageType.OnDevice;
        // Two port descriptors are exposed, the default one and the RTSP one. This is the only
        // series here that adds RtspPortDefaults.RtspPortDescriptor.
        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor, RtspPortDefaults.RtspPortDescriptor };

        devRegInfo.GetCameraService =
        (conParam, subParams) =>
        {
            CameraService cam = new CameraService(conParam, subParams);

            // This factory reads only subParams[0] and maps only MJPEG and H264, so an H265 stream
            // or a second sub-stream gets no provider type.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PanasonicIPro_Mjpeg_Video);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PanasonicIPro_Audio);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspFrameProvider);
            }

            // Archive access uses ArchiveFragmentProvider12, where the S, SxxxxL and iPro series
            // use ArchiveFragmentProvider4.
            cam.ArchiveProvider = new ArchiveFragmentProvider12(conParam);
            cam.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(PanasonicSdFrameProvider);

            return cam;
        };

        host.RegisterDevType(devRegInfo);

        // Each RegisterMediaStreamInfo call links one format and connection type to this GUID.
        // MJPEG goes over TCP and lists Resolution among its extra parameters, while the H264
        // entry below goes over UDP with no extra parameters.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(Tw310Guid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[]
                {
                    DeviceParameters.Resolution,
                    DeviceParameters.Resolution
                }
            }
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(Tw310Guid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Udp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream
            }
        });
    }

    /// <summary>
    /// Серия Business.
    /// </summary>
    /// <param name="host"> Interface to the plugin host. </param>
    private void RegisterBusinessSeries(IPluginHost host)
    {
        // This series sets no storage type, port descriptors, alarm source or archive provider.
        // Its factory sets only an ArchiveSourceProvider and the video channels.
        DevType_RegInfo devRegInfo = new DevType_RegInfo()
        {
            GetDiscoveryKit = () =>
            {
                // The model pattern needs one non-slash character on each side of "business". So "
                // Business " inside a longer string matches, while a string that starts or ends
                // with "business" does not.
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase),
                    new Regex(@"[^/]business[^/]", RegexOptions.IgnoreCase),
                    null,
                    RegexVerificationFlags.None);
            },
            DeviceTypeGuid = new Guid(BusinessSeriesGuid)
        };
        devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = BrandName;
        devRegInfo.Capabilities =
            DevType_Capabilities.Audio |
            DevType_Capabilities.Video |
            DevType_Capabilities.None;

        devRegInfo.GetCameraService =
        (conParam, subParams) =>
        {
            // The event source is built from the address, login and password taken out of
            // conParam. The other series pass the whole conParam to EventChannel instead.
            CameraService cam = new CameraService(conParam, subParams)
            {
                ArchiveSourceProvider = new PanasonicBusinessEventSource(
                    conParam.Address, conParam.Login, conParam.Password)
            };

            // MJPEG maps both primary channels to MjpegHttpStream through the PrimaryVideoStream2
            // alias, and MPEG4 maps them to AltVideoStream. Only this series handles MPEG4, and
            // the second sub-stream follows the same rule.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PrimaryVideoStream2);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PrimaryVideoStream2);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(AltVideoStream);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AltVideoStream);
            }

            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PrimaryVideoStream2);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PrimaryVideoStream2);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(AltVideoStream);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AltVideoStream);
                }
            }
            return cam;
        };

        host.RegisterDevType(devRegInfo);

        // new DeviceParameters[2] gives two entries holding the enum's default value, in both the
        // extra and the device parameter lists. The MPEG4 registration below repeats this over
        // UDP.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(BusinessSeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(BusinessSeriesGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Udp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        });
    }

    /// <summary>
    /// Серия WV-(SCxxx, SWxxx, SPxxx, NPxxx, SFxxx).
    /// </summary>
    /// <param name="host"> Interface to the plugin host. </param>
    private void RegisterIProSeries(IPluginHost host)
    {
        // This is the only series whose discovery kit is not an OnvifDiscoveryKit. It wraps a new
        // UpnpFinder, through the NetworkDeviceFinder2 alias, in a SingleFinderDiscoveryKit
        // together with fixed credentials.
        DevType_RegInfo devRegInfo = new DevType_RegInfo()
        {
            GetDiscoveryKit = () =>
            {
                IDeviceFinder deviceFinder = new NetworkDeviceFinder2();
                return new SingleFinderDiscoveryKit(deviceFinder, new NetworkCredential("admin", "12345"));
            },
            DeviceTypeGuid = new Guid(IProSeriesGuid)
        };
        devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = BrandName;
        // IProAlternativeGuid is attached to this type as an alternative identifier. It has no
        // ModelNames entry and no registration of its own.
        devRegInfo.DeviceAlternativeGuids = new Guid[] { new Guid(IProAlternativeGuid) };
        devRegInfo.SupportedOutputSoundCodec = new G726OutputSoundCodec(32000, Gardalor.Frames.Sound.GBitOrder.Lsb);
        // Eight panoramic modes are offered. The first is an area-number mode built with 1. The
        // other seven are PanasonicIProPanoramicMode entries, each given a string key, a mode
        // string and a mount of "wall" or "ceiling". The ptz_4 and ptz_1 modes each appear once
        // per mount.
        devRegInfo.PanoramicModes = new PanoramicMode[]
        {
            new PanoramicModeAreaNumber(1),
            new PanasonicIProPanoramicMode("Plugins.Cameras.Overview", "3m_fisheye", "wall"),
            new PanasonicIProPanoramicMode("Plugins.Cameras.Panorama", "panorama", "wall"),
            new PanasonicIProPanoramicMode("Plugins.Cameras.DoublePanorama", "wpanorama", "ceiling"),
            new PanasonicIProPanoramicMode("Plugins.Cameras.QuadCeiling", "ptz_4", "ceiling"),
            new PanasonicIProPanoramicMode("Plugins.Cameras.QuadWall", "ptz_4", "wall"),
            new PanasonicIProPanoramicMode("Plugins.Cameras.SingleCeiling", "ptz_1", "ceiling"),
            new PanasonicIProPanoramicMode("Plugins.Cameras.SingleWall", "ptz_1", "wall")
        };
        // Of all the series here, only this one sets MultiStream; it also declares Archive, audio
        // in and out, and Video.
        devRegInfo.Capabilities =
            DevType_Capabilities.None |
            DevType_Capabilities.Audio |
            DevType_Capabilities.Archive |
            DevType_Capabilities.MultiStream |
            DevType_Capabilities.OutputAudio |
            DevType_Capabilities.None |
            DevType_Capabilities.Audio |
            DevType_Capabilities.Video;

        devRegInfo.StorageType = DeviceStorageType.OnDevice;
        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
        devRegInfo.GetCameraService =
        (conParam, subParams) =>
        {
            CameraService cam = new CameraService(conParam, subParams)
            {
                AlarmSource = new PanasonicSimpleAlarmOutputProvider(conParam),
                ArchiveSourceProvider = new EventChannel(conParam)
            };
            cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(PanasonicIProDigitalInputProvider);
            cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(PanasonicIPro_DetectionSubStream);
            cam.StreamProviderTypes[ChannelStreamTypes.AudioDirect] = typeof(PanasonicIPro_OutputSound_SubStream);

            // H265 is not handled for this series, so that format, or any format other than MJPEG
            // and H264, leaves the primary channels unset. The second sub-stream follows the same
            // rule.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PanasonicIPro_Mjpeg_Video);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PanasonicIPro_Audio);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspFrameProvider);
            }

            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PanasonicIPro_Mjpeg_Video);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PanasonicIPro_Audio);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspFrameProvider);
                }
            }

            cam.ArchiveProvider = new ArchiveFragmentProvider4(conParam);
            cam.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveStream);

            return cam;
        };

        host.RegisterDevType(devRegInfo);

        // The MJPEG/TCP entry lists Resolution among its extra parameters. It has the same seven
        // stream types as the H264/UDP entry below, which are the channels the factory fills apart
        // from PrimaryArchive.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(IProSeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream |
                    ChannelStreamTypes.AudioDirect |
                    ChannelStreamTypes.MdStream |
                    ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[]
                {
                    DeviceParameters.Resolution,
                    DeviceParameters.Resolution
                }
            }
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(IProSeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Udp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream |
                    ChannelStreamTypes.AudioDirect |
                    ChannelStreamTypes.MdStream |
                    ChannelStreamTypes.IO
            }
        });
    }

    /// <summary>
    /// Серия WJ.
    /// </summary>
    /// <param name="host"> Interface to the plugin host</param>
    private void RegisterWjSeries(IPluginHost host)
    {
        // The WJ series declares Ptz and DevType_DoHaveMultipleChannels and sets no storage type.
        // Its camera service gets no archive provider and no direct-audio channel.
        DevType_RegInfo devRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(WjSeriesGuid)
        };

        devRegInfo.GetDiscoveryKit =
            () =>
            {
                // The model pattern matches "WJ", optional whitespace and a hyphen anywhere in the
                // text, so "WJ-ABC" and "wj -x" match while "WJABC" does not.
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase),
                    new Regex(@"WJ\s*-.*", RegexOptions.IgnoreCase),
                    null,
                    RegexVerificationFlags.None);
            };

        devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = BrandName;
        devRegInfo.Capabilities =
            DevType_Capabilities.Ptz |
            DevType_Capabilities.Audio |
            DevType_Capabilities.DevType_DoHaveMultipleChannels |
            DevType_Capabilities.None |
            DevType_Capabilities.Audio |
            DevType_Capabilities.Video;

        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

        devRegInfo.GetCameraService =
        (conParam, subParams) =>
        {
            // Alarms come from PanasonicIPro_IPCameraController_Ext_PersistentAlarmIO through the
            // PanasonicWjAlarmSource alias, where other series use
            // PanasonicSimpleAlarmOutputProvider.
            CameraService cam = new CameraService(conParam, subParams)
            {
                AlarmSource = new PanasonicWjAlarmSource(conParam),
                ArchiveSourceProvider = new EventChannel(conParam)
            };
            cam.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(PanasonicIProDigitalInputProvider);
            cam.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(PanasonicIPro_DetectionSubStream);

            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(PanasonicIPro_Mjpeg_Video);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PanasonicIPro_Audio);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                // With H264 the video channel switches to IProRtspFrameProvider, but
                // PrimarySecondary keeps PanasonicIProRtspStream (the PanasonicIPro_Audio alias)
                // in both branches. The extra channels follow the same pattern.
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider);
                cam.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(PanasonicIPro_Audio);
            }

            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(PanasonicIPro_Mjpeg_Video);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PanasonicIPro_Audio);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspFrameProvider);
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(PanasonicIPro_Audio);
                }
            }

            return cam;
        };

        host.RegisterDevType(devRegInfo);

        // Both WJ registrations list MdStream and IO but not AudioDirect, which matches the
        // factory. The MJPEG entry lists Resolution as an extra parameter plus two default-valued
        // device parameters. The H264 entry has two default-valued entries in each list.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(WjSeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream |
                    ChannelStreamTypes.MdStream |
                    ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[]
                {
                    DeviceParameters.Resolution,
                    DeviceParameters.Resolution
                }, SupportedDeviceParameters = new DeviceParameters[2]
            }
        });

        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(WjSeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Udp,
            Capabilities =
            {
                SupportedStreamTypes =
                    ChannelStreamTypes.Primary |
                    ChannelStreamTypes.PrimarySecondary |
                    ChannelStreamTypes.ExtraStream |
                    ChannelStreamTypes.ExtraArchiveStream |
                    ChannelStreamTypes.MdStream |
                    ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        });
    }

    /// <summary>
    /// Серия WV-(NS32x,NW47x).
    /// </summary>
    /// <param name="host"> Interface to the plugin host. </param>
    private void RegisterNsNwSeries(IPluginHost host)
    {
        // This is the narrowest series here: it declares only Video, fills a single Primary
        // channel for MJPEG, and is the only series that also sets SetDeviceParameters.
        DevType_RegInfo devRegInfo = new DevType_RegInfo()
        {
            GetDiscoveryKit = () =>
            {
                // The pattern accepts WV, optional whitespace, an optional hyphen and more
                // optional whitespace, then NS32 or NW47 followed by any one character. So
                // "WV-NS320", "wv nw471" and "WVNS32X" all match.
                return new OnvifDiscoveryKit(
                    new Regex(BrandName, RegexOptions.IgnoreCase),
                    new Regex(@"WV\s*-?\s*((NS32.)|(NW47.))", RegexOptions.IgnoreCase),
                    null,
                    RegexVerificationFlags.None);
            },
            DeviceTypeGuid = new Guid(NsNwSeriesGuid)
        };

        devRegInfo.DevTypeModelName = ModelNames[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = BrandName;
        devRegInfo.Capabilities =
            DevType_Capabilities.Video |
            DevType_Capabilities.None;

        devRegInfo.GetCameraService =
        (conParam, subParams) =>
        {
            // Only an MJPEG first sub-stream gets a provider, CameraSettingsAdapter on Primary.
            // Any other format returns a camera service with no video channel, and subParams[1] is
            // never read.
            CameraService cam = new CameraService(conParam, subParams);
            cam.ArchiveSourceProvider = new PanasonicBusinessEventSource(conParam.Address, conParam.Login, conParam.Password);

            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(CameraSettingsAdapter);
            }

            return cam;
        };

        // Settings are pushed through CameraSettingsAdapter.SetCameraSettings only for MJPEG. The
        // lambda returns true for every format, including those it skips, and it does not catch
        // exceptions from SetCameraSettings.
        devRegInfo.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                CameraSettingsAdapter.SetCameraSettings(conParams, subParams);
            }
            return true;
        };

        host.RegisterDevType(devRegInfo);

        // There is one MJPEG/TCP entry, with Primary as its only stream type, matching the single
        // channel the factory can fill.
        host.RegisterMediaStreamInfo(new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(NsNwSeriesGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2]
            }
        });
    }
}
