/*
 * Registers two camera device types with a plugin host and supplies an RTSP connector whose media
 * path and port come from a channel manager. The static constructor maps both device-type GUIDs to
 * model names and registers them with DeviceTypeRegistry. Initialize then builds one
 * DevType_RegInfo per type and registers it, followed by its media stream formats. Each descriptor
 * holds a GetCameraService factory that builds a camera service and maps stream types and analyst
 * IDs to handler types. Only the first type adds discovery, built-in analysts, on-device storage
 * and archive playback.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Protocols.RtspRtp.Rtsp;
using Newtonsoft.Json;
using MideDor.DevCon.Hanwha.Models;
using MideDor.DevCon.Hanwha.Models.WiseNet.Detection;
using RtspStreamBase = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;
using PresetPtzController = WiseNetPtzController;
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;
using DiscoveryKit2 = OnvifDiscoveryKit;
using DeviceFinder2 = UpnpFinder;
using DeviceVerificator = MatchingVerificator;
using SecondaryContext = CameraStreaming.CameraArchive;
using PlaybackSpeedSource = ArchivePlaybackStream2;
using MotionAnalystDescription = TamperingAnalystDescription;
using IntrusionAnalystDescription = AreaMonitoringAnalystDescription;
using CameraAnalystTwo = AudioDetectionAnalystDescription;
using CameraAnalystThree = FogDetectionAnalystDescription;
using CameraAnalystFour = QueueManagerAnalystDescription;
using ObjectAnalystDescription = CameraBuiltInObjectDetectionAnalystDescription;
using CameraAnalystDescription = PlateRecognitionAnalystDescription;

internal class HanwhaPlugin : IPlugin
{
    /// <summary>
    /// Brand serves both as the registered brand name and as the case-insensitive discovery
    /// pattern. The two GUID strings become the device-type IDs and the keys of _guidsNames.
    /// </summary>
    private const string Brand = "Hanwha",

        WiseNetProfileSAGuid = "C414E4C0-1DA6-49CE-BF16-0EE7D0C84394",
        WiseNetMultiSensorGuid = "7FB07F5A-9581-4AA1-ABA8-4EC3A929EF16";

    /// <summary>
    /// Filled once by the static constructor. Both registration methods read their model names from
    /// it, using Guids parsed from the same constants.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<Guid, string>
        _guidsNames = new System.Collections.Generic.Dictionary<Guid, string>();

    /// <summary>
    /// Runs once, before the first use of the class. Dictionary.Add throws on a duplicate key, so
    /// the two GUID constants must stay distinct.
    /// </summary>
    static HanwhaPlugin()
    {
        _guidsNames.Add(Guid.Parse(WiseNetProfileSAGuid), "WiseNet");
        _guidsNames.Add(Guid.Parse(WiseNetMultiSensorGuid), "WiseNet MultiSensor");

        // Each key is looked up again to get its model name, so every dictionary entry is
        // registered with the same name it holds.
        foreach (var devTypeGuid in _guidsNames.Keys)
            DeviceTypeRegistry.RegisterModel(devTypeGuid, _guidsNames[devTypeGuid]);
    }

    /// <summary>
    /// A new Guid is parsed on every read, but the string is fixed, so callers always get the same
    /// value.
    /// </summary>
    public Guid Id { get { return Guid.Parse("0820E8F3-1F42-42BF-8C13-0D1DA96D859E"); } }
    public string Name { get { return Brand; } }
    public string Description { get { return string.Empty; } }
    /// <summary>
    /// The log manager is assigned first so that any LogFacade logging during the two registrations
    /// goes through the host's manager.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterWiseNetSA_Profile(host);
        RegisterWiseNetMultiSensor(host);
    }

    /// <summary>
    /// The analyst objects are created once, outside the factory lambda. The same instances fill
    /// the descriptor's analyst list and key AnalystTypes, so their Ids match on both sides.
    /// </summary>
    private void RegisterWiseNetSA_Profile(IPluginHost pluginHost)
    {
        var WiseNetSAProfileDevTypeGuid = new Guid(WiseNetProfileSAGuid);

        // Through the using alias, this variable holds a TamperingAnalystDescription, whatever the
        // alias name suggests; the other aliased analysts likewise resolve to the types named in
        // the using block.
        var motionAnalyst = new MotionAnalystDescription();
        var lineCrossingAnalyst = new LineCrossingAnalystDescription();
        var intrusionAnalyst = new IntrusionAnalystDescription();
        var secondCameraAnalyst = new CameraAnalystTwo();
        var thirdCameraAnalyst = new CameraAnalystThree();
        var fourthCameraAnalyst = new CameraAnalystFour();
        var objectAnalyst = new ObjectAnalystDescription();
        var cameraAnalyst = new CameraAnalystDescription();

        var WNMultiSensorSADescriptor = new DevType_RegInfo
        {
            DeviceTypeGuid = WiseNetSAProfileDevTypeGuid,
            DevTypeBrandName = Brand,
            DevTypeModelName = _guidsNames[WiseNetSAProfileDevTypeGuid],
            GetDiscoveryKit = () =>
            {
                // A fresh kit is built on each call of the delegate. It takes two case-insensitive
                // regexes, the brand and "WiseNet", with null for the third argument and no
                // verification flags.
                var summary = new DiscoveryKit2(
                    new System.Text.RegularExpressions.Regex(Brand,
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                    new System.Text.RegularExpressions.Regex("WiseNet",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                    null, (RegexVerificationFlags)0);

                // The finder and verificator both come from the using aliases, resolving to
                // UpnpFinder and MatchingVerificator.
                summary.AddTools(new DeviceFinder2(), new DeviceVerificator());
                summary.AuthInformation = new System.Net.NetworkCredential("admin", "admin");
                return summary;
            },
            CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[]
            {
                motionAnalyst,
                lineCrossingAnalyst,
                intrusionAnalyst,
                secondCameraAnalyst,
                thirdCameraAnalyst,
                fourthCameraAnalyst,
                objectAnalyst,
                cameraAnalyst
            },
            Capabilities = (DevType_Capabilities)6906133L,
            ExternalNetworkPortDescriptors =
                new System.Collections.Generic.List<ExternalNetworkPortDescriptor>
                    {NetworkPortCatalog.DefaultPortDescriptor},
            StorageType = DeviceStorageType.OnDevice,
            ArchivePlaybackSpeeds = PlaybackSpeedSource.SupportedSpeeds,
            GetCameraService = (conParams, subParams) =>
            {
                // Called once per camera service request. Each call builds new capability, archive
                // and PTZ providers that share the given conParams.
                var devCon = new CameraServiceProvider(conParams, subParams)
                {
                    CapabilitiesProvider = new AsyncCapabilitiesProvider(conParams),
                    ArchiveProvider = new SecondaryContext(conParams),
                    PtzController = new PresetPtzController(conParams)
                };

                // The archive stream is played by the same class whose SupportedSpeeds were
                // advertised above.
                devCon.StreamClasses[ChannelStreamTypes.PrimaryArchive]
                    = typeof(PlaybackSpeedSource);

                // Motion detection and IO share one handler type.
                devCon.StreamClasses[ChannelStreamTypes.MdStream]
                    = typeof(Hanwha_WiseNet_DetectionSubStream);

                devCon.StreamClasses[ChannelStreamTypes.IO]
                    = typeof(Hanwha_WiseNet_DetectionSubStream);

                // Each substream's StreamType maps to both a primary and a secondary channel type,
                // and both are handled by the URL provider. Repeated types only overwrite the
                // entry with the same value. An empty subParams leaves only the fixed mappings
                // above.
                foreach (var subStreamParam in subParams)
                {
                    ChannelStreamTypes mainStreamType = StreamTypeExtensions.ToPrimaryChannelType(subStreamParam.StreamType);
                    ChannelStreamTypes origtype = StreamTypeExtensions.ToSecondaryChannelType(subStreamParam.StreamType);

                    devCon.StreamClasses[mainStreamType]
                        = typeof(HanwhaStreamUrlProvider);

                    devCon.StreamClasses[origtype]
                        = typeof(HanwhaStreamUrlProvider);
                }

                // Seven analysts feed CommonAlarmStream and the last goes to
                // PlateRecognitionStream. The indexer overwrites, so if two analysts shared an Id,
                // the later assignment would win.
                devCon.AnalystTypes[motionAnalyst.Id] = typeof(CommonAlarmStream);
                devCon.AnalystTypes[lineCrossingAnalyst.Id] = typeof(CommonAlarmStream);
                devCon.AnalystTypes[intrusionAnalyst.Id] = typeof(CommonAlarmStream);
                devCon.AnalystTypes[secondCameraAnalyst.Id] = typeof(CommonAlarmStream);
                devCon.AnalystTypes[thirdCameraAnalyst.Id] = typeof(CommonAlarmStream);
                devCon.AnalystTypes[fourthCameraAnalyst.Id] = typeof(CommonAlarmStream);
                devCon.AnalystTypes[objectAnalyst.Id] = typeof(CommonAlarmStream);
                devCon.AnalystTypes[cameraAnalyst.Id] = typeof(PlateRecognitionStream);

                return devCon;
            }
        };

        // The device type is registered before its media streams, which are keyed by the same
        // Guid.
        pluginHost.RegisterDevType(WNMultiSensorSADescriptor);

        // Three video formats, one connection-type value, a stream-type mask and four identical
        // extra-parameter entries are passed unchanged to the host.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(pluginHost, WiseNetSAProfileDevTypeGuid,
            new[] { (VideoStreamFormats)1, (VideoStreamFormats)3, (VideoStreamFormats)4 },
            (NetworkConnectionTypes)5, new MediaStream_Capabilities
            {
                SupportedStreamTypes = (ChannelStreamTypes)7791,
                SupportedExtraParameters = new[]
                {
                    (DeviceParameters)8L,
                    (DeviceParameters)8L,
                    (DeviceParameters)8L,
                    (DeviceParameters)8L
                }
            });
    }

    /// <summary>
    /// Compared with the first type, this one sets no discovery kit, built-in analysts, storage
    /// type, archive provider or playback speeds, and it uses a focus/zoom PTZ controller.
    /// </summary>
    private void RegisterWiseNetMultiSensor(IPluginHost pluginHost)
    {
        // The local variable has the same name as the constant, so the class qualifier is needed
        // to reach the string.
        var WiseNetMultiSensorGuid = new Guid(HanwhaPlugin.WiseNetMultiSensorGuid);

        var WNMultiSensorADescriptor = new DevType_RegInfo
        {
            DeviceTypeGuid = WiseNetMultiSensorGuid,
            DevTypeBrandName = Brand,
            DevTypeModelName = _guidsNames[WiseNetMultiSensorGuid],
            Capabilities = (DevType_Capabilities)6381958L,
            ExternalNetworkPortDescriptors =
                new System.Collections.Generic.List<ExternalNetworkPortDescriptor>
                    {NetworkPortCatalog.DefaultPortDescriptor},
            GetCameraService = (conParams, subParams) =>
            {
                var devCon = new CameraServiceProvider(conParams, subParams)
                {
                    CapabilitiesProvider = new AsyncCapabilitiesProvider(conParams),
                    PtzController = new FocusZoomPtzController(conParams)
                };

                // No PrimaryArchive mapping is made here, matching the missing archive provider.
                devCon.StreamClasses[ChannelStreamTypes.MdStream]
                    = typeof(Hanwha_WiseNet_DetectionSubStream);

                devCon.StreamClasses[ChannelStreamTypes.IO]
                    = typeof(Hanwha_WiseNet_DetectionSubStream);

                foreach (var subStreamParam in subParams)
                {
                    ChannelStreamTypes mainStreamType = StreamTypeExtensions.ToPrimaryChannelType(subStreamParam.StreamType);
                    ChannelStreamTypes origtype = StreamTypeExtensions.ToSecondaryChannelType(subStreamParam.StreamType);

                    devCon.StreamClasses[mainStreamType]
                        = typeof(HanwhaStreamUrlProvider);

                    devCon.StreamClasses[origtype]
                        = typeof(HanwhaStreamUrlProvider);
                }

                return devCon;
            }
        };

        pluginHost.RegisterDevType(WNMultiSensorADescriptor);

        // The media stream registration is identical to the first type's, differing only in the
        // device Guid.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(pluginHost, WiseNetMultiSensorGuid,
            new[] { (VideoStreamFormats)1, (VideoStreamFormats)3, (VideoStreamFormats)4 },
            (NetworkConnectionTypes)5, new MediaStream_Capabilities
            {
                SupportedStreamTypes = (ChannelStreamTypes)7791,
                SupportedExtraParameters = new[]
                {
                    (DeviceParameters)8L,
                    (DeviceParameters)8L,
                    (DeviceParameters)8L,
                    (DeviceParameters)8L
                }
            });
    }
}


/// <summary>
/// An RTSP stream whose media path and TCP port come from a PsiaChannelManager rather than from
/// fixed settings.
/// </summary>
public class MideDorWiseNetSA_RemoteArchivePlaybackConnector : RtspStreamBase
{
    private readonly PsiaChannelManager _channelManager;

    public MideDorWiseNetSA_RemoteArchivePlaybackConnector(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The connection order, transport list and auto-reconnect are all set in the constructor,
        // before any OpenStream call.
        StreamOptions4.ConnectionOrder = (RtspProtocolConnectionOrder)2;

        // Three connection types are listed, in the order 1, 0, 2.
        ConnectionTypes = new System.Collections.Generic.List<ConnectionType>
            {(ConnectionType)1, (ConnectionType)0, (ConnectionType)2};

        StreamOptions4.IsAutoReconnectEnabled = true;

        // One manager per connector, built from the connection parameters and this substream's
        // stream type.
        _channelManager = new PsiaChannelManager(conParams, subParams.StreamType);
    }

    protected override bool OpenStream(System.Threading.CancellationToken externalTaskComplitionToken)
    {
        // Channels are reloaded on every open, before base.OpenStream runs, so the path and port
        // overrides read the latest load.
        _channelManager.LoadChannels();
        return base.OpenStream(externalTaskComplitionToken);
    }

    protected override string GetMediaPath()
    {
        // Returns whatever path extension the manager holds after LoadChannels.
        return _channelManager.UrlExtension;
    }

    protected override int GetTcpPort()
    {
        // The port likewise comes from the manager, not from conParams.
        return this._channelManager.RtspPort;
    }

    protected override void ClearSources()
    {
        // The null-conditional guards the case where the manager is not yet assigned. The
        // selection is reset before the base class clears its own sources.
        _channelManager?.ResetSelection();
        base.ClearSources();
    }
}
