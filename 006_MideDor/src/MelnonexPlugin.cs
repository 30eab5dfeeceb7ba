/*
 * Registers two device types with the plugin host at initialization: an HCVI series and an IPC/SD
 * series. The static constructor fills the model-name table and registers each model name before
 * any registration method runs. Each Register method reads that table by GUID and fills a
 * device-type record with discovery, capabilities, playback speeds, ports, sound codec and a
 * camera-service factory. It hands that record to the host, then adds one or more media-stream
 * records for the same GUID. The using aliases put brand-style names on shared stream and
 * discovery types.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Melnonex.Discovery;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.Discovery;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using MelnonexDeviceFinder = DHDiscovery3;
using MelnonexPriorityVerificator = EnumPriorityVerificator;
using MelnonexRegexVerificator = PrioritizedRegexVerificator;
using DynacolorPlaybackStream = DvrArchiveSubStream;
using MelnonexArchiveStream = MelnonexArchiveSubStream;
using MelnonexMediaSubStream = DynacolorLiveStream;
using MelnonexAuxSubStream = MideDor.DevCon.AxyCam.Models.Alarm.AxyCamAdSeriesAlarmSubStream;
using MelnonexIoSubStream = MideDor.DevCon.AxyCam.Models.Alarm.AxyCamAdSeriesAlarmSubStream;

public class MelnonexPlugin : IPlugin
{
    /// <summary>
    /// Built in the static constructor and shared by every IPC/SD discovery kit.
    /// </summary>
    private static readonly Regex DeviceClassRegex;
    /// <summary>
    /// Instance patterns, both case-insensitive, reused by every HCVI discovery kit this plugin
    /// creates.
    /// </summary>
    private readonly Regex _melnonexRegex = new Regex("Melnonex", RegexOptions.IgnoreCase);
    private readonly Regex _hcvrRegex = new Regex("HCVR", RegexOptions.IgnoreCase);

    /// <summary>
    /// Each series GUID is a key of ModelNames and the DeviceTypeGuid of every record registered
    /// for that series.
    /// </summary>
    public const string IpcSdSeriesGuid = "651BB7C7-24C4-400D-97D0-59B20E381F8C";
    public const string HcviSeriesGuid = "D762CA7A-4F94-4FFB-9116-936C2E820133";
    public const string BrandName = "Melnonex";
    /// <summary>
    /// Filled once in the static constructor; the Register methods index it by GUID, so a GUID
    /// absent from it would throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Registers the HCVI device type and a single raw RTP over TCP media-stream record; the
    /// ModelNames lookup relies on the static constructor having added HcviSeriesGuid.
    /// </summary>
    private void RegisterHcviSeries(IPluginHost host)
    {
        Guid deviceTypeGuid = new Guid(HcviSeriesGuid);
        // GetDiscoveryKit is bound to an instance method, so each request builds a fresh kit that
        // shares this plugin's two regex fields.
        var devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            GetDiscoveryKit = GetHcviDiscoveryKit
        };
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = BrandName;
        // Capability flags are a raw numeric value cast to the enum; the IPC/SD series uses a
        // different value.
        devTypeInfo.Capabilities = (DevType_Capabilities)606358L;
        devTypeInfo.StorageType = DeviceStorageType.DVR;
        devTypeInfo.ArchivePlaybackSpeeds = MelnonexArchiveSubStream.SpeedSteps;
        devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
        devTypeInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 640);
        // The factory runs per connection: it creates the service with an archive provider and
        // digital outputs from the same connection parameters, then maps each channel stream type
        // to the class that will serve it.
        devTypeInfo.GetCameraService =
            delegate (ConnectionParameters connectionParameters, SubStreamParameters[] subStreamParameters)
            {
                var service = new CameraService(connectionParameters, subStreamParameters)
                {
                    ArchiveProvider = new DynacolorArchiveProvider(connectionParameters),
                    DigitalOutputs = new DynacolorDigitalOutputs(connectionParameters)
                };
                // DynacolorPlaybackStream is an alias for DvrArchiveSubStream, so sound in this
                // series is served by that type.
                service.StreamTypes[ChannelStreamTypes.Sound] = typeof(DynacolorPlaybackStream);
                service.StreamTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Melnonex.DVR.IO.DigitalInputs.DigitalInputsSubStream);
                service.StreamTypes[ChannelStreamTypes.Event] = typeof(MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream);
                // MelnonexAuxSubStream and MelnonexIoSubStream alias the same AxyCam alarm type,
                // so both series use that class for input signals.
                service.StreamTypes[ChannelStreamTypes.InputSignals] = typeof(MelnonexAuxSubStream);
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(DynacolorLiveStream);
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(DynacolorLiveStream);
                // The extra and extra-archive slots are assigned only when exactly two sub-stream
                // parameter sets are passed; with one, or with more than two, this factory does
                // not map them.
                if (subStreamParameters.Length == 2)
                {
                    service.StreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(DynacolorLiveStream);
                    service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof(DynacolorLiveStream);
                }
                return (service);
            }
        ;
        // The device type is registered before its media-stream record, which carries the same
        // GUID.
        host.RegisterDevType(devTypeInfo);
        var streamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.RawRtp,
            ConnectionType = NetworkConnectionTypes.Tcp
        };
        // The supported set lists exactly the eight stream types the factory can map, including
        // the two that are mapped only with two sub-streams.
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.InputSignals | ChannelStreamTypes.Event | ChannelStreamTypes.IO | ChannelStreamTypes.Sound;
        var rawRtpStreamInfo = streamInfo;
        host.RegisterMediaStreamInfo(rawRtpStreamInfo);
    }

    /// <summary>
    /// Returns a new kit on every call; the two verificators get fixed priorities from
    /// BelravioPriority and MelnonexPriority, and the kit carries default credentials.
    /// </summary>
    private DiscoveryKit GetHcviDiscoveryKit()
    {
        var discoveryKit = new DiscoveryKit();
        // Two discovery paths are combined: the brand's own finder with a priority check, and
        // ONVIF discovery accepted only when the product name matches both "Melnonex" and "HCVR",
        // case-insensitively.
        discoveryKit.AddTools(new MelnonexDeviceFinder(), new MelnonexPriorityVerificator(BelravioPriority.MelnonexDvr));
        discoveryKit.AddTools(
            new OnvifDeviceFinder(),
            new MelnonexRegexVerificator(
                MideDor.DevCon.Melnonex.Discovery.MelnonexPriority.HCVR_Series_0,
                _melnonexRegex,
                _hcvrRegex,
                RegexVerificationFlags.CheckProductName
            )
        );
        discoveryKit.AuthInformation = new System.Net.NetworkCredential("admin", "admin");
        return discoveryKit;
    }

    /// <summary>
    /// Registers the IPC/SD device type plus two media-stream records, H264 and raw RTP, both over
    /// TCP and with the same supported stream types.
    /// </summary>
    private void RegisterIpcSdSeries(IPluginHost host)
    {
        Guid deviceTypeGuid = new Guid(IpcSdSeriesGuid);
        var devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            GetDiscoveryKit =
                delegate ()
                {
                    // Unlike HCVI, a single finder is used. Its verificator gets DeviceClassRegex,
                    // whose pattern matches text such as DeviceClass" : "IPC", or the same with
                    // SD, with exactly one whitespace character on each side of the colon.
                    return (new SingleFinderDiscoveryKit(
                        new MelnonexDeviceFinder(),
                        new MelnonexDeviceVerificator(DeviceClassRegex, BelravioPriority.MelnonexCam),
                        new NetworkCredential("admin", "admin")
                    ));
                }
            ,
        };
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = BrandName;
        devTypeInfo.Capabilities = (DevType_Capabilities)90133L;
        // Storage type is a raw enum value here, whereas HCVI names DeviceStorageType.DVR.
        devTypeInfo.StorageType = (DeviceStorageType)1;
        devTypeInfo.ArchivePlaybackSpeeds = MelnonexArchiveSubStream.SpeedSteps;
        devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
        devTypeInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 640);
        devTypeInfo.GetCameraService =
            delegate (ConnectionParameters connectionParameters, SubStreamParameters[] subStreamParameters)
            {
                var service = new CameraService(connectionParameters, subStreamParameters)
                {
                    ArchiveProvider = new MelnonexArchiveSearch(connectionParameters),
                    DigitalOutputs = new DynacolorDigitalOutputs(connectionParameters)
                };
                // Sound is served by the archive sub-stream type, and IO and Event share one alarm
                // class.
                service.StreamTypes[ChannelStreamTypes.Sound] = typeof(MelnonexArchiveStream);
                service.StreamTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream);
                service.StreamTypes[ChannelStreamTypes.Event] = typeof(MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream);
                service.StreamTypes[ChannelStreamTypes.InputSignals] = typeof(MelnonexIoSubStream);
                // MelnonexMediaSubStream aliases DynacolorLiveStream, so live video uses the same
                // class as the HCVI series.
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(MelnonexMediaSubStream);
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(MelnonexMediaSubStream);
                if (subStreamParameters.Length == 2)
                {
                    service.StreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(MelnonexMediaSubStream);
                    service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof(MelnonexMediaSubStream);
                }
                return (service);
            }
        ;
        host.RegisterDevType(devTypeInfo);
        // Two records are registered for the same GUID, one per video format; the host receives
        // H264 first, then raw RTP.
        Gardalor.IpDevices.Registration.MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = deviceTypeGuid;
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.InputSignals | ChannelStreamTypes.Event | ChannelStreamTypes.IO | ChannelStreamTypes.Sound;
        host.RegisterMediaStreamInfo(h264StreamInfo);
        Gardalor.IpDevices.Registration.MediaStream_RegInfo rawRtpStreamInfo = new MediaStream_RegInfo();
        rawRtpStreamInfo.DeviceTypeGuid = deviceTypeGuid;
        rawRtpStreamInfo.StreamFormat = VideoStreamFormats.RawRtp;
        rawRtpStreamInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        rawRtpStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.InputSignals | ChannelStreamTypes.Event | ChannelStreamTypes.IO | ChannelStreamTypes.Sound;
        host.RegisterMediaStreamInfo(rawRtpStreamInfo);
    }

    /// <summary>
    /// Runs once, before the first instance or static member access. It fills ModelNames and
    /// registers each GUID-name pair with DeviceTypeRegistry, so model registration precedes any
    /// Initialize call.
    /// </summary>
    static MelnonexPlugin()
    {
        DeviceClassRegex = new Regex("DeviceClass\"\\s:\\s\"(IPC|SD)\"");
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(IpcSdSeriesGuid), "(IPC, SD)-Series");
        ModelNames.Add(new Guid(HcviSeriesGuid), "HCVI-Series");
        foreach (var deviceTypeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNames[deviceTypeGuid]);
        }
    }

    /// <summary>
    /// A new Guid is parsed from a fixed string on each read, so every read returns an equal value.
    /// </summary>
    public Guid Id { get { return new Guid("21B84B0A-FBE4-4059-BCD3-CE57C4A52ACC"); } }
    public string Name { get { return (BrandName); } }
    public string Platform { get { return ("Macroscop"); } }

    /// <summary>
    /// Assigns the host's camera log manager to LogFacade first, then registers HCVI before IPC/SD.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterHcviSeries(host);
        RegisterIpcSdSeries(host);
    }
}
