/*
 * Registers one camera device type with the plugin host, together with its MJPEG and H264 formats,
 * an extra PTZ control port, an output sound codec and a discovery kit factory. The static
 * constructor builds the shared PTZ port descriptor and the model-name table first, so
 * RegisterIdis, called from Initialize, can use both. The GetCameraService delegate sends
 * motion-detection streams to EventStreamProvider and every video stream type to
 * IdisStreamProvider. CreateDiscoveryKit supplies finders whose results are checked against a
 * case-insensitive DC- pattern.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

/// <summary>
/// Класс, описывающий плагин.
/// </summary>
public class IdisCameraPlugin : Gardalor.IPlugin
{
    /// <summary>
    /// Passed as both of the first two arguments of the PTZ port descriptor, which is declared as a
    /// TCP control port.
    /// </summary>
    private const int PtzPort = 8016;
    /// <summary>
    /// Packet size handed to the G711U output sound codec registered with the device type.
    /// </summary>
    private const int OutputSoundPacketSize = 800;

    /// <summary>
    /// Static and set in the static constructor, so it is already built when RegisterIdis puts it
    /// in the device type's port list next to the default port.
    /// </summary>
    public static ExternalNetworkPortDescriptor PtzPortDescriptor;

    /// <summary>
    /// Дополнительный guid устройства.
    /// </summary>
    public const string IdisAlternativeTypeGuid = "3689A466-C0A1-4F1E-AF34-8EDACABEA210";

    /// <summary>
    /// Guid устройства DC.
    /// </summary>
    public const string IdisTypeGuid = "AE1D742A-35D8-4C34-90BF-BEADAD1B6184";

    /// <summary>
    /// Название производителя камер.
    /// </summary>
    public const string BrandName = "IDIS";

    /// <summary>
    /// Справочник имен моделей камер.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Регистрирует профили камер DC.
    /// </summary>
    /// <param name="host"></param>
    void RegisterIdis(Gardalor.IPluginHost host)
    {
        // Описываем тип устройства.
        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(IdisTypeGuid),
            DevTypeModelName = ModelNames[new Guid(IdisTypeGuid)],
            DevTypeBrandName = BrandName,
            GetDiscoveryKit = CreateDiscoveryKit,
            SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(OutputSoundPacketSize),

            Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.MultiStream | DevType_Capabilities.Ptz | DevType_Capabilities.OutputSound | DevType_Capabilities.Sound | DevType_Capabilities.Video,
            PanoramicModes = new Gardalor.RealTimeFrameProviding.PanoramicMode[] {
                      new PanoramicMode("Plugins.Cameras.Overview"),
                      new PanoramicModeAreaNumber(1) },
            // Регистрируем используемые порты устройства.
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                  { NetworkPortCatalog.DefaultPortDescriptor, PtzPortDescriptor },
            // Регистрируем делегат, который будет отвечать за запуск сервиса для камеры.
            GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
            {
                // Five slots are always mapped. MdStream goes to EventStreamProvider, while
                // Primary, PrimarySecondary and both archive slots go to IdisStreamProvider.
                var cameraService = new CameraService(conParam, subParams);
                cameraService.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(EventStreamProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(IdisStreamProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(IdisStreamProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(IdisStreamProvider);
                cameraService.StreamProviderTypes[ChannelStreamTypes.SecondaryArchive] = typeof(IdisStreamProvider);

                // The extra live and archive slots are added only for exactly two substream
                // parameter sets. For example, one set leaves five mapped slots and two sets give
                // seven.
                if (subParams.Length == 2)
                {
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(IdisStreamProvider);
                    cameraService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(IdisStreamProvider);
                }
                return cameraService;
            },
            // Дополнительные guid устройства.
            DeviceAlternativeGuids = new Guid[]
                  { new Guid(IdisAlternativeTypeGuid) }
        };
        // Регистрируем тип устройства.
        host.RegisterDevType(devType);

        // Регистрируем конкретные видеопотоки для данной камеры.
        // Поток JPEG.
        var mjpegStream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(IdisTypeGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Accessible,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.SecondaryArchive | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream }
        };
        // Both formats list all seven stream types the delegate can map, MdStream included.
        host.RegisterMediaStreamInfo(mjpegStream);

        // Поток h264.
        var h264Stream = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(IdisTypeGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Accessible,
            Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.SecondaryArchive | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream }
        };
        host.RegisterMediaStreamInfo(h264Stream);
    }

    #region Static constructor
    /// <summary>
    /// Статический конструктор класса.
    /// </summary>
    static IdisCameraPlugin()
    {
        PtzPortDescriptor = new ExternalNetworkPortDescriptor(PtzPort,
                                                              PtzPort,
                                                              "PtzPortName",
                                                              "PtzPortComment",
                                            NetworkPortType.Control, System.Net.Sockets.ProtocolType.Tcp);

        // Only the main type guid goes in this table. The alternative guid is attached to the
        // device type through DeviceAlternativeGuids and is not entered in DeviceTypeRegistry
        // here.
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(IdisTypeGuid), "DC-XXXXX");
        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }
    #endregion

    #region IPLugin impl
    /// <summary>
    /// Уникальный идентификатор плагина.
    /// </summary>
    public Guid Id { get { return new Guid(@"71C7F288-6BA9-4BD3-B45F-FEAA23B256DB"); } }

    /// <summary>
    /// Имя плагина.
    /// </summary>
    public string Name { get { return BrandName; } }

    /// <summary>
    /// Поставщик плагина.
    /// </summary>
    public string Provider { get { return string.Empty; } }

    /// <summary>
    /// Метод активации плагина.
    /// </summary>
    /// <param name="host"></param>
    public void Initialize(Gardalor.IPluginHost host)
    {
        RegisterIdis(host);
    }
    #endregion

    /// <summary>
    /// Both patterns are unanchored, so any name containing DC- in any letter case matches. For
    /// example, a model string such as ipc dc-1234 passes.
    /// </summary>
    private readonly System.Text.RegularExpressions.Regex ModelNameRegex = new System.Text.RegularExpressions.Regex("DC-", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private readonly System.Text.RegularExpressions.Regex DeviceNameRegex = new System.Text.RegularExpressions.Regex("DC-", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>
    /// Bound to the host as GetDiscoveryKit, so it runs on this plugin instance and uses its two
    /// pattern fields. Each call builds a new kit.
    /// </summary>
    private Gardalor.IpDevices.Discovery.DiscoveryKit CreateDiscoveryKit()
    {
        var discoveryKit = new Gardalor.IpDevices.Discovery.DiscoveryKit();
        // ONVIF results are verified with the ModelOnly flag.
        discoveryKit.AddTools(new OnvifDeviceFinder(),
                   new RegexVerificator(ModelNameRegex,
                                              DeviceNameRegex,
                                              RegexVerificationFlags.ModelOnly));
        // The Bonjour finder gets the same two patterns, but with the None flag instead of
        // ModelOnly.
        discoveryKit.AddTools(new BonjourFinder(),
                   new RegexVerificator(ModelNameRegex,
                                              DeviceNameRegex,
                                              RegexVerificationFlags.None));

        discoveryKit.AuthInformation = new System.Net.NetworkCredential("admin", "");

        return discoveryKit;
    }
}
