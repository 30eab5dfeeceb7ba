/*
 * Registers two camera plugins with the host and defines an archive provider. Each plugin's static
 * constructor fills a GUID-to-model-name table and registers every model with DeviceTypeRegistry
 * before any instance member runs, so the table lookups in the registration methods find their
 * keys. Initialize builds one DevType_RegInfo per model. Each one holds a discovery-kit factory
 * and a camera-service factory whose stream provider choice depends on the sub-stream parameter
 * sets it receives. It then registers the media stream formats that model accepts. The archive
 * provider forwards fragment queries to ArchivePlaybackProvider with the connection parameters
 * held by its base class.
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
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

/// <summary>Плагин POWERTONE</summary>
public class PowertonePlugin : IPlugin {
    public Guid Id => new Guid("41347679-00CB-4743-8107-2462A0F1B80D");
    public string Name => "POWERTONE";
    public string Vendor => "Macroscop";
    /// <summary>Сигнатура устройства PWT-series</summary>
    public const string PwtSeriesGuid = "09B4EC2D-B9CC-4762-8422-78DC724C865B";
    /// <summary>Сигнатура устройства PIC-series</summary>
    public const string PicSeriesGuid = "1B48AF48-A7A6-44F3-AC28-45E755D2174A";
    public const string BrandName = "POWERTONE";
    /// <summary>
    /// Filled only in the static constructor and keyed by series GUID. It is read back when each
    /// DevType_RegInfo needs its model name, so a GUID missing here makes that indexer lookup throw
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<System.Guid, string> ModelNames = new Dictionary<System.Guid, string>();
    /// <summary>
    /// Case-insensitive and tolerant of surrounding whitespace; passed as the first pattern to the
    /// RegexVerificator of both series.
    /// </summary>
    private static readonly Regex BrandRegex = new Regex("\\s*Powertone\\s*", RegexOptions.IgnoreCase);
    /// <summary>
    /// Unanchored, so it matches LC anywhere in the text, in any case through
    /// RegexOptions.IgnoreCase, even though the verificator using it passes
    /// RegexVerificationFlags.None.
    /// </summary>
    private static readonly Regex LcModelRegex = new Regex("\\s*LC\\s*", RegexOptions.IgnoreCase);
    /// <summary>
    /// Runs once before the first use of the class, so ModelNames is complete before Initialize
    /// reads it; each model is registered with DeviceTypeRegistry here rather than per plugin
    /// instance.
    /// </summary>
    static PowertonePlugin() {
        ModelNames.Add(new System.Guid(PwtSeriesGuid), "PWT-series");
        ModelNames.Add(new System.Guid(PicSeriesGuid), "PIC-series");
        foreach (System.Guid guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }
    /// <summary>
    /// Registers the PWT series first, then PIC; within each, RegisterDevType is called before the
    /// RegisterMediaStreamInfo calls for the same GUID.
    /// </summary>
    public void Initialize(IPluginHost host) {
        RegisterPwtSeries(host);
        RegisterPicSeries(host);
    }
    private void RegisterPicSeries(Gardalor.IPluginHost host) {
        // GetDiscoveryKit is a factory, so each host call builds a new kit with its own finder and
        // verificator instead of sharing one.
        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo {DeviceTypeGuid = new Guid(PicSeriesGuid), DevTypeBrandName = BrandName, GetDiscoveryKit = () => {
                var kit = new Gardalor.IpDevices.Discovery.DiscoveryKit();
                // In "^MS|PIC" the alternation binds loosest, so text passes if it starts with MS
                // or contains PIC anywhere; for example "MS-200" and "X-PIC" pass, while "XMS"
                // fails.
                kit.AddTools(new UpnpFinder(), new RegexVerificator(BrandRegex, new Regex("^MS|PIC", RegexOptions.IgnoreCase), RegexVerificationFlags.IgnoreCase));
                // Default login credentials attached to the kit; the two series use different
                // pairs.
                kit.AuthInformation = new NetworkCredential("admin", "ms1234");
                return kit;
            }};
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts | Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPortSupport | Gardalor.IpDevices.Registration.DevType_Capabilities.WebCredentialsSupported);
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> {NetworkPortCatalog.DefaultPortDescriptor};
        // Primary and Extra2Stream always get the HTTP provider; the second pair is set only when
        // exactly two sub-stream sets arrive. For example, one set yields two entries and two sets
        // yield four, while three sets also yield only two.
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(HttpStreamProvider4);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream] = typeof(HttpStreamProvider4);
            if (subParams.Length == 2) {
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(HttpStreamProvider4);
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream] = typeof(HttpStreamProvider4);
            };
            return (Gardalor.IpDevices.ICameraServiceProvider)service;
        };
        host.RegisterDevType(regInfo);
        // H264 is declared for all four stream types, while MJPEG and JPEG below cover only
        // ExtraStream and Extra3Stream, the slots the factory fills when two sub-stream sets are
        // given.
        var h264Info = new MediaStream_RegInfo {DeviceTypeGuid = new Guid(PicSeriesGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.H264, ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.TCP};
        h264Info.Capabilities.SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream) | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream;
        host.RegisterMediaStreamInfo(h264Info);
        var mjpegInfo = new MediaStream_RegInfo {DeviceTypeGuid = new Guid(PicSeriesGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.MJpeg, ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.TCP};
        mjpegInfo.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream;
        host.RegisterMediaStreamInfo(mjpegInfo);
        var jpegInfo = new MediaStream_RegInfo {DeviceTypeGuid = new Guid(PicSeriesGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg, ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.TCP};
        jpegInfo.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream;
        host.RegisterMediaStreamInfo(jpegInfo);
    }
    private static void RegisterPwtSeries(Gardalor.IPluginHost host) {
        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo {DeviceTypeGuid = new Guid(PwtSeriesGuid), DevTypeBrandName = BrandName, GetDiscoveryKit = () => {
                var kit = new Gardalor.IpDevices.Discovery.DiscoveryKit();
                // Device-specific finder, unlike the UPnP finder used for the PIC series.
                var finder = new PowertoneDeviceFinder();
                var verificator = new RegexVerificator(BrandRegex, LcModelRegex, RegexVerificationFlags.None);
                kit.AddTools(finder, verificator);
                kit.AuthInformation = new NetworkCredential("admin", "admin");
                return kit;
            }};
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts | Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPortSupport | Gardalor.IpDevices.Registration.DevType_Capabilities.WebCredentialsSupported);
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> {NetworkPortCatalog.DefaultPortDescriptor};
        // subParams[0] is read without a length check, so this factory needs at least one element.
        // A provider is assigned only to an H264 sub-stream, so any other format leaves that slot
        // as CameraService set it.
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            var service = new CameraService(conParam, subParams);
            if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(RtspStreamProvider5);
            if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.H264)
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider5);
            return (Gardalor.IpDevices.ICameraServiceProvider)service;
        };
        host.RegisterDevType(regInfo);
        var h264Info = new MediaStream_RegInfo {DeviceTypeGuid = new Guid(PwtSeriesGuid), StreamFormat = Gardalor.Config.VideoStreamFormats.H264, ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.TCP};
        // Only H264 is registered for this series, on Primary and ExtraStream, the two slots the
        // camera-service factory can fill.
        h264Info.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream;
        // Two-element arrays whose elements keep their default values.
        h264Info.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
        h264Info.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264Info);
    }
}
public class PishionPlugin : IPlugin {
    public Guid Id => new Guid("190427BA-D0C6-4CEF-A6F7-02EB71DE10B2");
    public string Name => "Pishion";
    public string Vendor => "Macroscop";
    public const string PishionSeriesGuid = "846F01FB-B298-4EBD-8BE8-E2A8F6C02C70";
    public const string BrandName = "Pishion";
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();
    static PishionPlugin() {
        ModelNames.Add(new System.Guid(PishionSeriesGuid), "PishionCam");
        foreach (System.Guid guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }
    public void Initialize(Gardalor.IPluginHost host) {
        // Assigned before the device type is registered, so code that logs through LogFacade after
        // this point uses the host's camera log manager.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterPishionCam(host);
    }
    private void RegisterPishionCam(Gardalor.IPluginHost host) {
        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(PishionSeriesGuid);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // Both patterns are anchored as "^IPC$", so a value must equal IPC exactly, in any case;
        // "IPC-2" or " IPC" fails. The kit is rebuilt on each call, with an ONVIF finder and
        // verificator and default credentials.
        regInfo.GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new OnvifDeviceFinder(), new OnvifDeviceVerificator(new Regex("^IPC$", RegexOptions.IgnoreCase), new Regex("^IPC$", RegexOptions.IgnoreCase), RegexVerificationFlags.IgnoreCase), new System.Net.NetworkCredential(("admin"), ("admin")));
        // Unlike the other plugin, this adds the multiple-channels flag and leaves out
        // ExternalNetworkPorts.
        regInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.DevType_DoHaveMultipleChannels | Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPortSupport | Gardalor.IpDevices.Registration.DevType_Capabilities.WebCredentialsSupported;
        // A single RTSP-over-TCP port descriptor with 10554 in both numeric positions replaces the
        // catalog default used by the other plugin.
        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>(){ new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor((10554), (10554), "RtspPortName", "RtspPortComment", Gardalor.IpDevices.NetworkPorts.NetworkPortType.Rtsp, System.Net.Sockets.ProtocolType.Tcp)};
        // Same slot rule as the PIC series: Primary and Extra2Stream always, ExtraStream and
        // Extra3Stream only for exactly two sub-stream sets, all on the ONVIF RTSP unicast
        // connection type.
        regInfo.GetCameraService = (conParam, subParams) => {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(OnvifRtspUnicastConnection);
            service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream] = typeof(OnvifRtspUnicastConnection);
            if (subParams.Length == 2) {
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(OnvifRtspUnicastConnection);
                service.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream] = typeof(OnvifRtspUnicastConnection);
            }
            return service;
        };
        host.RegisterDevType(regInfo);
        var h264Info = new Gardalor.IpDevices.Registration.MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(PishionSeriesGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.TCP
        };
        // H264 and JPEG are each declared for all four stream types, so either format may be
        // chosen for any slot the factory fills.
        h264Info.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary
                                                   | Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream
                                                   | Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream
                                                   | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream;
        h264Info.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
        h264Info.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264Info);
        var jpegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
            DeviceTypeGuid = new Guid(PishionSeriesGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.TCP
        };
        jpegInfo.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary
                                                   | Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream
                                                   | Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream
                                                   | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream;
        jpegInfo.Capabilities.SupportedExtraParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
        jpegInfo.Capabilities.SupportedDeviceParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
        host.RegisterMediaStreamInfo(jpegInfo);
    }
}
public class ArchiveProvider : ArchiveProviderBase {
    public ArchiveProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams) {
    }
    /// <summary>
    /// No filtering here; the range and the ConParams stored by the base constructor go straight to
    /// ArchivePlaybackProvider, and its list is returned as is.
    /// </summary>
    public override List<ArchiveFragment> GetArchiveFragments(System.DateTime from, System.DateTime to) {
        return ArchivePlaybackProvider.GetArchiveFragments(ConParams, from, to);
    }
}
