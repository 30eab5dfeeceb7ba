/*
 * Registers three camera device types with the plug-in host. For each type it fills a
 * DevType_RegInfo with a GUID, a model and brand name, capability flags, network ports and a
 * factory that maps stream types to sub-stream classes, and then registers the media formats the
 * type can carry. The static constructor fills ModelNamesByGuid and the model registry before any
 * registration runs, because each registration method reads its model name from that dictionary.
 * Initialize is the host's entry point: it hooks up logging, then calls the three registration
 * methods in turn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor;
using Basic.Exceptions;
using Basic.Utility;
using System.Net.Sockets;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Gardalor.AbstractSubStreams;
using Gardalor.Config.DevConSpecific.Interfaces;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Util;
using Gardalor.Realtime.Configuration;
using Gardalor.RealTimeFrameProviding;
using Basic.Utility;
using Basic.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MideDor.DevCon.DlProt;
using MideDor.DevCon.GM_SCO_307A;
using MideDor.DevCon.HuaWei.Models.HW_SnCxx;
using MideDor.DevCon.HuaWei.Models.HW_SnCxx.IO;
using MideDor.DevCon.HuaWei.Models.HW_TxD81_D81;
using MideDor.DevCon.HuaWei.Models.HW_TxD81_D81.Alarm;
using MideDor.DevCon.HuaWei.Models.HW_TxD81_D81.EtroIO;
using MideDor.DevCon.HuaWei.Models.HW_TxD81_D81.IO;
using MideDor.DevCon.KENO.Models.KN_BE_CE_DExxxxxx;
using MideDor.DevCon.KENO.Models.KN_BE_CE_DExxxxxx.Alarm;
using MideDor.DevCon.Sartura.Models.SS_13409_x;
using MideDor.DevCon.Sartura.Models.SS_13409_x.EtroIO;
using MideDor.DevCon.Sartura.Models.SS_13409_x.IO;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO;
using StreamTypes = Gardalor.IpDevices.ChannelStreamTypes;
// The KENO BE/CE/DE family's drivers as MacroscopPlugin39 joins them (Beward clones, README); the
// generic sub-stream is the AxyCam alarm reader, as the plug-in's sister registration (CameraDevicePlugin.cs) names it.
using KENO_KN_BE_CE_DExxxxxx_AlarmSubStream = CameraStreaming.InputAlarmSubStream;
using DefaultVideoStream = RtspStreamProviderPrimary;
using GenericSubStream = MideDor.DevCon.AxyCam.Models.Alarm.AxyCamAdSeriesAlarmSubStream;
using ConnectionParamsHolder = RtspStreamSettings;
using Gardalor.Config;
using Basic.Collections;
using Basic.Utility;
using Basic.Net;

/// <summary>
/// Plug-in entry point the host reaches through IPlugin; it keeps no per-instance state, so
/// everything it shares lives in static fields.
/// </summary>
public class VideoDevicePlugin : IPlugin
{
    #region Private fields

    #region Регулярные выражения для проверки устройств при поиске
    /// <summary>
    /// Matches "falcon" anywhere in a discovered device's name, ignoring case; it goes with
    /// SingleChannelIpcRegex into the verificator of the BlDl discovery kit.
    /// </summary>
    private static readonly Regex FalconNameRegex = new Regex(@"falcon", RegexOptions.IgnoreCase);
    /// <summary>
    /// Needs the literal text with one or more digits in between, so "IPC-2000-1CH" matches, but
    /// "IPC-1CH" does not because \d+ needs at least one digit.
    /// </summary>
    private static readonly Regex SingleChannelIpcRegex = new Regex(@"IPC-\d+-1CH", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    #endregion

    #region Описания внешних сетевых портов
    /// <summary>
    /// Each descriptor carries the same port number as both values; the BlDl and Hspd series each
    /// keep their own instances, listed in their own ExternalNetworkPortDescriptors.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor BlDlWapaAuthPort = new ExternalNetworkPortDescriptor(5050, 5050, "WapaAuthPortName", "WapaAuthPortComment", NetworkPortType.Tcp,
                                                                                                                                 ProtocolType.Tcp);
    private static readonly ExternalNetworkPortDescriptor BlDlDetectionPort = new ExternalNetworkPortDescriptor(5052, 5052, "DetectionPortName", "DetectionPortComment", NetworkPortType.Tcp,
                                                                                                                                ProtocolType.Tcp);
    /// <summary>
    /// Listed only for the Hspd series, which is why it has no BlDl twin.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor HspdPtzPort = new ExternalNetworkPortDescriptor(90, 90, "PtzPortName", "PtzPortComment", NetworkPortType.Tcp,
                                                                                                                                ProtocolType.Tcp);
    private static readonly ExternalNetworkPortDescriptor HspdWapaAuthPort = new ExternalNetworkPortDescriptor(5050, 5050, "WapaAuthPortName", "WapaAuthPortComment", NetworkPortType.Tcp,
                                                                                                                                ProtocolType.Tcp);
    private static readonly ExternalNetworkPortDescriptor HspdDetectionPort = new ExternalNetworkPortDescriptor(5052, 5052, "DetectionPortName", "DetectionPortComment", NetworkPortType.Tcp,
                                                                                                                                ProtocolType.Tcp);
    #endregion

    #endregion

    #region Public Constants

    /// <summary>
    /// Each constant is parsed with new Guid(...) wherever it is used, so it must stay a valid GUID
    /// string; a malformed one would make the static constructor throw.
    /// </summary>
    public const string SdSeriesDeviceId = "D46711E3-830F-4A74-9B73-ABDA9EC85907";
    public const string BlDlSeriesDeviceId = "07E94480-D073-4833-900C-73F2F5764408";
    public const string HspdSeriesDeviceId = "FD591D9A-AEBA-4CA1-9EF3-E41120F07C8E";

    #endregion
    
    #region Private methods

    #region Методы регистрации/инициализации камер KENO

    /// <summary>
	/// Регистрация устройства KENO(Falcon Eye)
	/// </summary>
	private static void RegisterBlDlSeriesDevice(IPluginHost host)
    {
        // GetDiscoveryKit is a factory, so each host call builds a fresh kit with its own finder
        // and verificator; the priority and the two regexes feed the verificator, and the
        // credential is handed to the kit with them.
        var regInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(BlDlSeriesDeviceId),
            GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new DefaultDeviceFinder(),
                                            new PriorityDeviceVerificator(MideDor.DevCon.KENO.Models.KN_BE_CE_DExxxxxx.Discovery.KenoPriority.FalconEye, FalconNameRegex,
                                                                    SingleChannelIpcRegex),
                                            new NetworkCredential("admin", ""))
        };
        // Uses the indexer, not TryGetValue: it relies on the static constructor having added this
        // GUID, and throws KeyNotFoundException otherwise.
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DeviceParamsSupport |
                               DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DualMediaStream;

        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            BlDlWapaAuthPort,
            BlDlDetectionPort
        };
        // The host calls this with a connection parameter and an array of sub-stream parameters;
        // IO and motion detection both map to the same alarm sub-stream class, and Primary always
        // gets the default video stream.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            service.SubStreamTypes[StreamTypes.IO] = typeof(KENO_KN_BE_CE_DExxxxxx_AlarmSubStream);
            service.SubStreamTypes[StreamTypes.MdStream] = typeof(KENO_KN_BE_CE_DExxxxxx_AlarmSubStream);
            service.SubStreamTypes[StreamTypes.Primary] = typeof(DefaultVideoStream);

            // ExtraStream is added only when the array has exactly two entries: one entry yields
            // Primary, IO and MdStream, and three or more add nothing extra.
            if (subParams.Length == 2)
            {
                service.SubStreamTypes[StreamTypes.ExtraStream] = typeof(DefaultVideoStream);
            }

            return service;
        };

        host.RegisterDevType(regInfo);

        // Mpeg4 is registered over Tcp, while H264 below uses Rtsp; both advertise the same four
        // stream types.
        var mpeg4StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(BlDlSeriesDeviceId),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Tcp
        };

        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = StreamTypes.Primary | StreamTypes.ExtraStream | StreamTypes.IO | StreamTypes.MdStream;
        host.RegisterMediaStreamInfo(mpeg4StreamInfo);

        var h264StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(BlDlSeriesDeviceId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };

        h264StreamInfo.Capabilities.SupportedStreamTypes = StreamTypes.Primary | StreamTypes.ExtraStream | StreamTypes.IO | StreamTypes.MdStream;
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }

	#endregion Методы регистрации/инициализации камер KENO

	#region Методы регистрации/инициализации камер Falcon HSPD

	/// <summary>
	/// Регистрация устройства KENO(FalconHSPD)
	/// </summary>
	private void RegisterHspdSeriesDevice(IPluginHost host)
    {
        // Unlike the BlDl series, this type sets no GetDiscoveryKit.
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(HspdSeriesDeviceId)
        };

        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.Sound |
        DevType_Capabilities.DualMediaStream;

        // This series lists four ports and is the only one that includes HspdPtzPort.
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            HspdWapaAuthPort,
            HspdDetectionPort,
            HspdPtzPort
        };

        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            // Only this series sets DeviceClient, building it from the same connection parameter
            // the service received.
            service.DeviceClient = new ConnectionParamsHolder(conParam);

            // Primary and Extra2Stream are always present, both served by VideoSubStreamSource; IO
            // uses the shared alarm sub-stream, and this series has no MdStream entry.
            service.SubStreamTypes[StreamTypes.Primary] = typeof(VideoSubStreamSource);
            service.SubStreamTypes[StreamTypes.Extra2Stream] = typeof(VideoSubStreamSource);
            service.SubStreamTypes[StreamTypes.IO] = typeof(KENO_KN_BE_CE_DExxxxxx_AlarmSubStream);

            // With two sub-params, ExtraStream and Extra3Stream are added, giving five entries in
            // all; any other count leaves three.
            if (subParams.Length == 2)
            {
                service.SubStreamTypes[StreamTypes.ExtraStream] = typeof(VideoSubStreamSource);
                service.SubStreamTypes[StreamTypes.Extra3Stream] = typeof(VideoSubStreamSource);
            }

            return service;
        };

        host.RegisterDevType(regInfo);

        var mpeg4StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(HspdSeriesDeviceId),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };

        // Both formats for this series use Rtsp and advertise Primary, ExtraStream and IO.
        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = StreamTypes.Primary | StreamTypes.ExtraStream | StreamTypes.IO;
        host.RegisterMediaStreamInfo(mpeg4StreamInfo);

        var h264StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(HspdSeriesDeviceId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };

        h264StreamInfo.Capabilities.SupportedStreamTypes = StreamTypes.Primary | StreamTypes.ExtraStream | StreamTypes.IO;
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }

	#endregion Методы регистрации/инициализации камер Falcon HSPD

	#region Методы регистрации/инициализации камер EtroVision

	/// <summary>
    /// Регистрация устройства EtroVision
    /// </summary>
    public void RegisterSdSeriesDevice(IPluginHost host)
    {
        // DeviceAlternativeGuids gives this type a second GUID besides SdSeriesDeviceId; only the
        // primary GUID is used for the model-name lookup and the stream registration below.
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(SdSeriesDeviceId),
            DeviceAlternativeGuids = new[] { Guid.Parse("D8D95A98-4554-4E78-A4B0-8E28687AD2A2") }
        };
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.Sound
                         | DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.DualMediaStream;

        // Lists only the default port descriptor, unlike the other two series.
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        // This is the only series that sets an output sound codec on its registration.
        regInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 640);

        // The fixed mappings come first: IO and MdStream share one alarm class, and Event gets the
        // generic sub-stream. After that, each sub-param adds its video entries.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            service.SubStreamTypes[StreamTypes.IO] = typeof(BELRAVIO_DD3_AlarmSubStream);
            service.SubStreamTypes[StreamTypes.MdStream] = typeof(BELRAVIO_DD3_AlarmSubStream);

            service.SubStreamTypes[StreamTypes.Event] = typeof(GenericSubStream);

            // Each sub-param's StreamType is converted to a primary and a secondary channel type,
            // and both map to BersanMjpegStreamProvider. An empty array leaves only IO, MdStream
            // and Event.
            foreach(var subParam in subParams)
            {
                var mainType = StreamTypeExtensions.ToPrimaryChannelType(subParam.StreamType);
                var alternativeType = StreamTypeExtensions.ToSecondaryChannelType(subParam.StreamType);

                service.SubStreamTypes[mainType] = typeof(BersanMjpegStreamProvider);

                service.SubStreamTypes[alternativeType] = typeof(BersanMjpegStreamProvider);
            }

            return service;
        };

        host.RegisterDevType(regInfo);

        // Registers Mpeg4 and H264 over Rtsp in one call with a single capability set of eleven
        // stream types, where the other two series build two explicit MediaStream_RegInfo blocks.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid(SdSeriesDeviceId),
                                                            new[] { VideoStreamFormats.Mpeg4, VideoStreamFormats.H264 },
                                                            NetworkConnectionTypes.Rtsp,
                                                            new MediaStream_Capabilities
                                                            {
                                                                SupportedStreamTypes = StreamTypes.Primary | StreamTypes.ExtraStream |
                                                                                       StreamTypes.Extra2Stream | StreamTypes.Extra3Stream |
                                                                                       StreamTypes.Event | StreamTypes.PrimarySecondary |
                                                                                       StreamTypes.ExtraArchiveStream | StreamTypes.Extra2ArchiveStream |
                                                                                       StreamTypes.Extra3ArchiveStream | StreamTypes.IO |
                                                                                       StreamTypes.MdStream
                                                            });
    }
	
	#endregion Методы регистрации/инициализации камер EtroVision

	#endregion

	#region Public members

	/// <summary>
	/// Filled once by the static constructor and read by all three registration methods for
	/// DevTypeModelName; it is keyed by Guid, so lookups use parsed GUIDs rather than the string
	/// constants.
	/// </summary>
	public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>();

	#endregion

	#region IPlugin Members

	/// <summary>
	/// Builds a new Guid on every get, but always with the same value, so the plug-in's identity
	/// stays fixed.
	/// </summary>
	public Guid Id
	{
		get { return new Guid("03A64916-6821-47A7-A391-3412623F3AFD"); }
	}

	/// <summary>
	/// Returns the same text that is given as the brand name to all three device types.
	/// </summary>
	public string Name
	{
		get { return BrandName; }
	}

	public const string BrandName = "Falcon Eye";
	public string PlatformName
	{
		get { return "Macroscop"; }
	}

    /// <summary>
    /// The log manager is set before any registration so that code run during registration can log
    /// through the host; the series then register in the order BlDl, Sd, Hspd.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterBlDlSeriesDevice(host);
        RegisterSdSeriesDevice(host);
        RegisterHspdSeriesDevice(host);
    }

    /// <summary>
    /// Runs once, before the first use of the type, so ModelNamesByGuid is full by the time
    /// Initialize reads it. Dictionary.Add throws on a repeated key, so the three GUIDs must stay
    /// distinct.
    /// </summary>
    static VideoDevicePlugin()
    {
        ModelNamesByGuid.Add(new Guid(SdSeriesDeviceId), "FE-(IPC, SD)-Series");
        ModelNamesByGuid.Add(new Guid(BlDlSeriesDeviceId), "FE-IPC-(BL, DL)-Series");
        ModelNamesByGuid.Add(new Guid(HspdSeriesDeviceId), "FE HSPD-Series");

        // Each entry is also registered in DeviceTypeRegistry under the same GUID and name.
        foreach(var deviceGuid in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceGuid, ModelNamesByGuid[deviceGuid]);
        }
    }
	#endregion
}

