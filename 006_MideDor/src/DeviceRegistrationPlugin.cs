/*
 * Registers two camera models of one brand with a plugin host. The static constructor builds the
 * shared port descriptor and the GUID-to-model-name map, and registers each model in
 * DeviceTypeRegistry before any instance exists. Initialize then sets the log manager and calls
 * the two per-model methods, which read model names from that map. Each method registers a device
 * type whose GetCameraService factory maps channel stream types to provider types, then declares
 * the stream formats and stream types the model supports.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Bersan.Models.BDI_D110.Detection;

/// <summary>
/// Registers the supported device types of the brand with the plugin host
/// </summary>
public class DeviceRegistrationPlugin : IPlugin
{
    /// <summary>
    /// Shared port descriptor built once in the static constructor; only the D110 registration
    /// lists it.
    /// </summary>
    public static readonly ExternalNetworkPortDescriptor MelnonexTcpPort;

    /// <summary>
    /// These strings are parsed with new Guid each time they are needed, and they must match the
    /// map keys, or the dictionary lookups in the Register methods throw KeyNotFoundException.
    /// </summary>
    public const string D110DeviceTypeGuid = "D8B1CDED-8B63-448B-BF58-89B5F2D9550F";
    public const string S530DeviceTypeGuid = "80E21FA5-5E33-408E-8DB7-B83BD2491EED";
    public const string BrandName = "Bersan";

    /// <summary>
    /// The Register methods index this map by device type GUID, so both entries must exist before
    /// Initialize runs, which the static constructor guarantees.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;

    /// <summary>
    /// Runs once, before the first instance is created or a static field is read; an exception here
    /// surfaces as TypeInitializationException and leaves the type unusable.
    /// </summary>
    static DeviceRegistrationPlugin()
    {
        MelnonexTcpPort = new ExternalNetworkPortDescriptor(37777, 37777, "MelnonexTcpPortName", "MelnonexTcpPortComment", NetworkPortType.Media, ProtocolType.Tcp);

        ModelNamesByGuid = new Dictionary<Guid, string>();
        // Add throws ArgumentException on a duplicate key, so each model needs its own GUID.
        ModelNamesByGuid.Add(new Guid(D110DeviceTypeGuid), "BSI-D110");
        ModelNamesByGuid.Add(new Guid(S530DeviceTypeGuid), "BSI-S530");

        // Every map entry is registered, so adding a model to the map is enough to include it
        // here.
        foreach (var deviceTypeGuid in ModelNamesByGuid.Keys)
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNamesByGuid[deviceTypeGuid]);
    }

    /// <summary>
    /// A new Guid is built on each call, but it is parsed from the same string, so the plugin
    /// identity stays the same.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("585BDCBB-9523-4EB9-AC6C-43D01BA551C3"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterD110(host);
        RegisterS530(host);
    }

    private void RegisterD110(IPluginHost host)
    {
        // Guid compares by value, so a Guid freshly parsed from the constant finds the entry
        // created in the static constructor.
        var regInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(D110DeviceTypeGuid) };
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // Flags are combined with bitwise OR; D110 gets MotionDetection, which the S530
        // registration does not.
        regInfo.Capabilities = DevType_Capabilities.Video
                               | DevType_Capabilities.Audio
                               | DevType_Capabilities.EventStreamSupported
                               | DevType_Capabilities.MotionDetection;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            MelnonexTcpPort
        };
        // The host calls this factory to build a CameraService; MdStream goes to the detection
        // sub-stream, and the loop maps the rest.
        regInfo.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(Bersan_BDID110_DetectionSubStream);

            foreach (var subParam in subParams)
            {
                // For each sub-stream, both its primary and its secondary channel type are derived
                // and mapped to the MJPEG provider; with an empty array only the MdStream mapping
                // remains.
                var videoType = StreamTypeExtensions.ToPrimaryChannelType(subParam.StreamType);
                var audioType = StreamTypeExtensions.ToSecondaryChannelType(subParam.StreamType);
                service.StreamProviderTypes[videoType] = typeof(BersanMjpegStreamProvider);
                service.StreamProviderTypes[audioType] = typeof(BersanMjpegStreamProvider);
            }

            return service;
        };
        host.RegisterDevType(regInfo);

        // Registers MJPEG and H264 in a single call with one shared capability set, whereas the
        // S530 builds a separate MediaStream_RegInfo for each format.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            host,
            new Guid(D110DeviceTypeGuid),
            new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264 },
            NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary
                                       | ChannelStreamTypes.ExtraStream
                                       | ChannelStreamTypes.PrimarySecondary
                                       | ChannelStreamTypes.ExtraArchiveStream
                                       | ChannelStreamTypes.MdStream
                                       | ChannelStreamTypes.PrimaryArchive
                                       | ChannelStreamTypes.SecondaryArchive
                                       | ChannelStreamTypes.PrimaryArchive
                                       | ChannelStreamTypes.SecondaryArchive,
                SupportedExtraParameters = new DeviceParameters[4],
                SupportedDeviceParameters = new DeviceParameters[4]
            });
    }

    private void RegisterS530(IPluginHost host)
    {
        // The discovery kit factory passes two case-insensitive patterns, a null third argument
        // and no verification flags.
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(S530DeviceTypeGuid),
            GetDiscoveryKit = () => new OnvifDiscoveryKit(
                new Regex("TRUEN", RegexOptions.IgnoreCase),
                new Regex("TN-B200CE", RegexOptions.IgnoreCase),
                null,
                RegexVerificationFlags.None)
        };
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.Video
                               | DevType_Capabilities.Audio
                               | DevType_Capabilities.EventStreamSupported;
        // Only the default port is listed; the shared TCP port descriptor is not declared for this
        // model.
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        // Attaches an alarm source built from the same connection parameters, then maps the event
        // stream to the metadata sub-stream and the primary, primary-secondary and MD streams to
        // the RTSP provider.
        regInfo.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            var service = new CameraService(conParam, subParams)
            {
                AlarmSource = new DynacolorDigitalOutputs(conParam)
            };
            service.StreamProviderTypes[ChannelStreamTypes.Event] = typeof(MetadataSubStream);
            service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(BersanRtspStreamProvider);
            service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(BersanRtspStreamProvider);
            service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(BersanRtspStreamProvider);

            // Extra and extra-archive mappings are added only when exactly two sub-stream
            // parameters arrive; with one or three they stay unmapped, and a null array throws
            // NullReferenceException here.
            if (subParams.Length == 2)
            {
                service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(BersanRtspStreamProvider);
                service.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(BersanRtspStreamProvider);
                service.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(BersanRtspStreamProvider);
            }

            return service;
        };
        host.RegisterDevType(regInfo);

        // MJPEG is declared for the extra, extra-archive, MD and event streams but not for the
        // primary ones, which only the H264 registration below lists.
        var mjpegInfo = new MediaStream_RegInfo();
        mjpegInfo.DeviceTypeGuid = new Guid(S530DeviceTypeGuid);
        mjpegInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegInfo.ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http;
        mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream
                                                      | ChannelStreamTypes.ExtraArchiveStream
                                                      | ChannelStreamTypes.MdStream
                                                      | ChannelStreamTypes.Event;
        mjpegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegInfo);

        var h264Info = new MediaStream_RegInfo();
        h264Info.DeviceTypeGuid = new Guid(S530DeviceTypeGuid);
        h264Info.StreamFormat = VideoStreamFormats.H264;
        h264Info.ConnectionType = NetworkConnectionTypes.Tcp | NetworkConnectionTypes.Http;
        // H264 covers every stream type that MJPEG does, plus Primary and PrimarySecondary.
        h264Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary
                                                     | ChannelStreamTypes.ExtraStream
                                                     | ChannelStreamTypes.PrimarySecondary
                                                     | ChannelStreamTypes.ExtraArchiveStream
                                                     | ChannelStreamTypes.MdStream
                                                     | ChannelStreamTypes.Event;
        h264Info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264Info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264Info);
    }
}
