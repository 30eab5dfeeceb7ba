/*
 * Registers a brand's device types with the video server host. The static constructor fills
 * SupportedModels with a camera type and a recorder type and registers both model names before any
 * member is used. Initialize then installs the host's logger and registers network discovery for
 * the camera type. Last, it registers the recorder type with its capabilities, a per-device
 * factory and two media stream formats. Both registration steps look up names in SupportedModels,
 * so its entries must already exist, which the static constructor ensures.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

/// <summary>
/// Единый класс подключаемого модуля.
/// </summary>
public class UniviewPlugin : IPlugin
{
    /// <summary>
    /// Each GUID string is parsed into a Guid both as a SupportedModels key and again wherever a
    /// registration needs it, so every use depends on these two constants.
    /// </summary>
    public const string NvrDevTypeGuid = "28FAB698-8D64-4C58-8B70-D7B21EA2C334";
    public const string CameraDevTypeGuid = "201CF032-843B-45FE-A4B4-CF2A3772A93F";

    public const string BrandName = "Uniview";

    /// <summary>
    /// Соотношение Guid модели устройства и его названия в срвере видеонаблюдения.
    /// </summary>
    public static Dictionary<Guid /*Guid модели устройства*/, string /*Название модели устройства в спецификации*/> SupportedModels = new Dictionary<Guid /*Guid модели устройства*/, string /*Название модели устройства в спецификации*/>();

    /// <summary>
    /// Case-insensitive, culture-invariant match on the brand name, used by discovery together with
    /// the manufacturer verification flag.
    /// </summary>
    private static readonly Regex NameRegex = new Regex(BrandName, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    static UniviewPlugin()
    {
        SupportedModels.Add(new Guid(CameraDevTypeGuid), "UniviewCam");
        SupportedModels.Add(new Guid(NvrDevTypeGuid), "UniviewNvr");

        // Every model added above is registered by Guid and name. Dictionary.Add would throw if
        // both constants held the same GUID.
        foreach (Guid devTypeGuid in SupportedModels.Keys)
        {
            DeviceTypeRegistry.RegisterModel(devTypeGuid, SupportedModels[devTypeGuid]);
        }
    }

    /// <summary>
    /// Уникальный идентификатор модуля расширения.
    /// </summary>
    public Guid Id
    {
        // A new Guid is built on each read, but always from the same literal, so the id never
        // changes.
        get { return new Guid("1BF6D3DF-AF14-49B7-BC3A-311F65CC7561"); }
    }

    /// <summary>
    /// Имя расширения.
    /// </summary>
    public string Name
    {
        // Reuses the brand constant that also builds NameRegex and names the registered device
        // types.
        get { return BrandName; }
    }

    public string InternalName
    {
        get { return "Vistaline"; }
    }

    #region Инициализация расширения

    /// <summary>
    /// Инициализация расширения.
    /// </summary>
    /// <param name="host">API узнстройки сервера видеонаблюдения.</param>
    public void Initialize(IPluginHost host)
    {
        // The logger takes its configuration from the host before either registration step runs.
        Logger.ConfigLogger = host.GetCamerasLogManager();

        DiscoveryKitRegistration(host);
        CamSupportRegistration(host);
    }

    /// -----------------------------------------------------------------------
    /// <summary>
    /// Регистрация поддержки поиска устройств по сети расширением.
    /// </summary>
    /// -----------------------------------------------------------------------
    private static void DiscoveryKitRegistration(IPluginHost host)
    {
        // Discovery is registered for the camera type only, and the recorder type is registered
        // separately below.
        var devGuid = new Guid(CameraDevTypeGuid);

        var finder = new OnvifDeviceFinder();
        // The verifier is given NameRegex with the manufacturer flag and null as its second
        // argument.
        var verifier = new OnvifDeviceVerificator(NameRegex, null, RegexVerificationFlags.Manufacturer);

        // The kit carries a fixed default credential pair.
        var kit = new DiscoveryKit {AuthInformation = new NetworkCredential("admin", "admin")};

        kit.AddTools(finder, verifier);

        DeviceRegistrar.RegisterDeviceType(host, devGuid, BrandName, SupportedModels[devGuid], kit);
    }

    /// -----------------------------------------------------------------------
    /// <summary>
    /// Регистрация поддержки работы расширением с устройствами NVR.
    /// </summary>
    /// -----------------------------------------------------------------------
    private static void CamSupportRegistration(IPluginHost host)
    {
        var devGuid = new Guid(NvrDevTypeGuid);
        // Describes the recorder type: its capability flags, archive speeds from 0.25x to 16x, the
        // HTTP and RTSP port descriptors, and the factory that builds a device object from
        // connection and sub-stream parameters.
        var nvrRegInfo = new DevType_RegInfo
                         {
                             DeviceTypeGuid = devGuid,
                             DevTypeModelName = SupportedModels[devGuid],
                             DevTypeBrandName = BrandName,
                             Capabilities = DevType_Capabilities.RecorderPlaybackSpeedMore1X |
                                            DevType_Capabilities.Ptz1 |
                                            DevType_Capabilities.CruisesSupport |
                                            DevType_Capabilities.AutoFocus |
                                            DevType_Capabilities.AutoIris |
                                            DevType_Capabilities.AutoWhiteBalance |
                                            DevType_Capabilities.BackLightCompensation |
                                            DevType_Capabilities.AutoExpose |
                                            DevType_Capabilities.AutoZoomAdjust,
                             StorageType = DeviceStorageType.StorageAs256,
                             ArchivePlaybackSpeeds = new double[] {0.25, 0.5, 1, 2, 4, 8, 16},
                             ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                                                              {
                                                                  ExternalPortCatalog.MainHttpPortDescr,
                                                                  CommonNetworkPorts.RtspPortDescr
                                                              },
                             GetCameraService = (conParams, subParams) =>
                                                {
                                                    // Each call builds a fresh device object with its
                                                    // own archive search provider, focus-capable
                                                    // controller and event provider, all sharing the
                                                    // same connection parameters.
                                                    var cam = new Uniview(conParams, subParams);
                                                    cam.RxClientProvider = new ArchiveSearchProvider(conParams);
                                                    cam.TvClientProvider = new FocusCapableStream(conParams);
                                                    cam.TaskScheduler = new OnvifEventFrameProvider(conParams);

                                                    // Maps each stream type to the class that serves it.
                                                    // Types 1 and 3 use unicast streams, 8 and 9 use
                                                    // archive replay, and 6 and 7 use the adjusted-index
                                                    // stream.
                                                    cam._SubStreamInfo[ChannelStreamTypes.SS_Tv1] = typeof(UnicastStream);
                                                    cam._SubStreamInfo[ChannelStreamTypes.SS_Tv3] = typeof(UnicastStream);
                                                    cam._SubStreamInfo[ChannelStreamTypes.SS_Tv8] = typeof(ArchiveReplayStream);
                                                    cam._SubStreamInfo[ChannelStreamTypes.SS_Tv9] = typeof(ArchiveReplayStream);
                                                    cam._SubStreamInfo[ChannelStreamTypes.SS_Tv7] = typeof(AdjustedIndexStream);
                                                    cam._SubStreamInfo[ChannelStreamTypes.SS_Tv6] = typeof(AdjustedIndexStream);

                                                    // For devices with two streams
                                                    if (subParams.Length == 2)
                                                    {
                                                        // Types 2 and 4 get a class only when exactly two
                                                        // sub-stream parameter sets are supplied. With any
                                                        // other count they are not assigned here.
                                                        cam._SubStreamInfo[ChannelStreamTypes.SS_Tv2] = typeof(UnicastStream);
                                                        cam._SubStreamInfo[ChannelStreamTypes.SS_Tv4] = typeof(UnicastStream);
                                                    }

                                                    return cam;
                                                }
                         };

        // The device type is registered before the two stream format entries that name its GUID.
        host.RegisterDevType(nvrRegInfo);

        var camRegInfo = new MediaStream_RegInfo
                         {
                             DeviceTypeGuid = new Guid(NvrDevTypeGuid),
                             StreamFormat = VideoStreamFormats.H264,
                             ConnectionType = NetworkConnectionTypes.Http
                         };
        // H.264 lists all eight stream types, including 8 and 9, which the factory maps to archive
        // replay.
        camRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.SS_Tv1 |
                                                       ChannelStreamTypes.SS_Tv2 |
                                                       ChannelStreamTypes.SS_Tv3 |
                                                       ChannelStreamTypes.SS_Tv4 |
                                                       ChannelStreamTypes.SS_Tv6 |
                                                       ChannelStreamTypes.SS_Tv7 |
                                                       ChannelStreamTypes.SS_Tv8 |
                                                       ChannelStreamTypes.SS_Tv9;
        host.RegisterMediaStreamInfo(camRegInfo);

        var camMpgRegInfo = new MediaStream_RegInfo
                            {
                                DeviceTypeGuid = new Guid(NvrDevTypeGuid),
                                StreamFormat = VideoStreamFormats.H265,
                                ConnectionType = NetworkConnectionTypes.Http
                            };
        // H.265 lists six types and leaves out 8 and 9, so this entry excludes the two types
        // mapped to archive replay.
        camMpgRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.SS_Tv1 |
                                                          ChannelStreamTypes.SS_Tv2 |
                                                          ChannelStreamTypes.SS_Tv3 |
                                                          ChannelStreamTypes.SS_Tv4 |
                                                          ChannelStreamTypes.SS_Tv6 |
                                                          ChannelStreamTypes.SS_Tv7;
        // This entry goes through a conditional helper rather than host.RegisterMediaStreamInfo
        // directly.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, camMpgRegInfo);
    }

    #endregion
}
