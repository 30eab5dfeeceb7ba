/*
 * Registers two ACTi camera device types with the plugin host: a legacy type that uses the
 * vendor's own control and stream ports, and an RTSP type. The static constructor builds the
 * shared port descriptors and the GUID-to-model-name table and registers each model name.
 * Initialize then calls the two Register methods, which read their model names from that table.
 * Each registration sets capabilities, ports and an output sound codec, and supplies a factory
 * delegate that maps channel stream types to provider classes. It then registers one media stream
 * entry per video format. Only the legacy type is given a discovery kit.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.NetworkPorts;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Net;
using System.Net.Sockets;
using MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.IO;
using MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Detection;
using MideDor.DevCon.ACTi.Models.ActiAxExIxQx.Detection;
using System.Text.RegularExpressions;

public class ActiPlugin : IPlugin
{
    /// <summary>
    /// Built once in the static constructor; the RTSP type uses the first descriptor, and the
    /// legacy type uses the control and stream pair.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor _rtspPortDescriptor;
    private static readonly ExternalNetworkPortDescriptor _controlPortDescriptor;
    private static readonly ExternalNetworkPortDescriptor _streamPortDescriptor;

    public const string LegacyDeviceTypeGuid = "22428C05-097B-48EE-998C-6A0BF9C848D2";
    public const string RtspDeviceTypeGuid = "483EF6BF-94F1-4C8F-8B1A-72284A7C9251";

    public const string BrandName = "ACTi";

    /// <summary>
    /// Keyed by the two device-type GUIDs and filled in the static constructor. Both Register
    /// methods look names up here, so a GUID missing from it makes those lookups throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> DeviceTypeModelNames;
    
    /// <summary>
    /// Registers the RTSP device type first, then MJPEG, H264 and H265 stream entries under the
    /// same GUID.
    /// </summary>
    private void RegisterRtspDeviceType(IPluginHost host)
    {
        var info = new DevType_RegInfo { DeviceTypeGuid = new Guid(RtspDeviceTypeGuid) };

        info.DevTypeModelName = DeviceTypeModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = BrandName;
        info.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.HttpAddressable | DevType_Capabilities.DualMediaStream | DevType_Capabilities.ExternalNetworkPorts;
        info.StorageType = DeviceStorageType.OnDevice;
        info.ArchivePlaybackSpeeds = RtspArchiveStream.ScaleFactors;
        info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { _rtspPortDescriptor };
        info.SupportedOutputSoundCodec = new PCMOutputSoundCodec(8000, 16, 1, 1024);
        // The host calls this factory per connection. The archive, PTZ and digital output
        // controllers all receive the same connection parameters, and each stream type is mapped
        // to the class that serves it.
        info.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var service = new CameraService(conParam, subParams)
            {
                ArchiveProvider = new ArchiveFragmentProvider6(conParam),
                PtzController = new ActiPtzController(conParam),
                DigitalOutputs = new DigitalOutputController4(conParam)
            };
            
            service.StreamTypes[ChannelStreamTypes.AudioDirect] = typeof (AudioPushStream);
            service.StreamTypes[ChannelStreamTypes.MdStream] = typeof (ACTi_HTTP_DetectionSubStream);
            service.StreamTypes[ChannelStreamTypes.IO] = typeof (ACTi_AlarmSubStream);
            service.StreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof (RtspArchiveStream);
            service.StreamTypes[ChannelStreamTypes.SecondaryArchive] = typeof (RtspArchiveStream);
            service.StreamTypes[ChannelStreamTypes.Primary] = typeof (DefaultSubStream2);
            service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof (DefaultSubStream2);

            // Extra and extra-archive streams are mapped only when exactly two sub-stream
            // parameter sets are given. With one set, only the primary, archive, audio, detection
            // and IO types above are mapped.
            if (subParams.Length == 2)
            {
                service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof (DefaultSubStream2);
                service.StreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (DefaultSubStream2);
            }
            return service;
        };

        host.RegisterDevType(info);
        
        var mjpegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = info.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Rtsp,
        };
        mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(mjpegInfo);
        
        var h264Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = info.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Rtsp,
        };
        // H264 is the only format here that lists PrimaryArchive and SecondaryArchive, so archive
        // stream types are declared for H264 entries only.
        h264Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.SecondaryArchive;
        host.RegisterMediaStreamInfo(h264Info);

        var h265Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = info.DeviceTypeGuid, 
            StreamFormat = Gardalor.Config.VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Rtsp,
        };
        h265Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        // The H265 entry goes through MediaStreamRegistrar rather than straight to
        // host.RegisterMediaStreamInfo like the other two entries.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, h265Info);
    }

    /// <summary>
    /// Registers the legacy device type with its discovery kit factory, the two vendor ports and
    /// ActiStreamProvider-based streams, then registers MJPEG, MPEG4 and H264 entries.
    /// </summary>
    private void RegisterLegacyDeviceType(IPluginHost host)
    {
        var info = new DevType_RegInfo {
            DeviceTypeGuid = new Guid(LegacyDeviceTypeGuid),
            GetDiscoveryKit = CreateDiscoveryKit
        };

        info.DevTypeModelName = DeviceTypeModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = BrandName;
        
        info.Capabilities = DevType_Capabilities.IsCamera | DevType_Capabilities.HttpAddressable | DevType_Capabilities.WebCredentialsSupported | DevType_Capabilities.WebCredentialsSupported;
        
        info.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                                           {
                                               _controlPortDescriptor,
                                               _streamPortDescriptor
                                           };
        info.SupportedOutputSoundCodec = new PCMOutputSoundCodec(8000, 16, 1, 4096);
        
        // Uses the same mapping scheme as the RTSP type, but with no archive provider or archive
        // stream types, and with this type's own stream, audio and detection providers.
        info.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var service = new CameraService(conParam, subParams)
            {
                PtzController = new ActiPtzController(conParam),
                DigitalOutputs = new DigitalOutputController4(conParam)
            };
            
            service.StreamTypes[ChannelStreamTypes.AudioDirect] = typeof (ActiAudioStreamProvider);
            service.StreamTypes[ChannelStreamTypes.MdStream] = typeof (ACTi_DetectionSubStream);
            service.StreamTypes[ChannelStreamTypes.IO] = typeof (ACTi_AlarmSubStream);
            service.StreamTypes[ChannelStreamTypes.Primary] = typeof (ActiStreamProvider);
            service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof (ActiStreamProvider);
            
            // Example: two sub-stream parameter sets also map ExtraStream and ExtraArchiveStream
            // to ActiStreamProvider, while one set leaves them unmapped.
            if (subParams.Length == 2)
            {
                service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof (ActiStreamProvider);
                service.StreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof (ActiStreamProvider);
            }
            
            return service;
        };

        host.RegisterDevType(info);

        // The GUID is rebuilt from the same constant, so it equals info.DeviceTypeGuid.
        var mjpegInfo = new MediaStream_RegInfo
                {
                    DeviceTypeGuid = new Guid(LegacyDeviceTypeGuid),
                    StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                    ConnectionType = NetworkConnectionTypes.Rtsp,
                };
        mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        mjpegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegInfo);

        var mpeg4Info = new MediaStream_RegInfo
                {
                    DeviceTypeGuid = new Guid(LegacyDeviceTypeGuid),
                    StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
                    ConnectionType = NetworkConnectionTypes.Rtsp,
                };
        mpeg4Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        mpeg4Info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mpeg4Info);

        var h264Info = new MediaStream_RegInfo
                {
                    DeviceTypeGuid = new Guid(LegacyDeviceTypeGuid),
                    StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
                    ConnectionType = NetworkConnectionTypes.Rtsp,
                };
        // Unlike the MJPEG and MPEG4 entries, this H264 entry leaves AudioDirect out of the
        // supported stream types.
        h264Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        h264Info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264Info);
    }

    /// <summary>
    /// Runs once before the class is first used, so the descriptors and the model-name table are
    /// ready before Initialize calls either Register method. Each dictionary entry is also passed
    /// to DeviceTypeRegistry.RegisterModel.
    /// </summary>
    static ActiPlugin()
    {
        // The RTSP descriptor takes CameraConfigReader.RtspPort as its second value, so changing
        // that constant changes this descriptor too.
        _rtspPortDescriptor = new ExternalNetworkPortDescriptor(554, CameraConfigReader.RtspPort, "RtspPortName", "RtspPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
        _controlPortDescriptor = new ExternalNetworkPortDescriptor(6001, 6001, "ActiCamControlPortName", "ActiCamControlPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
        _streamPortDescriptor = new ExternalNetworkPortDescriptor(6002, 6002, "ActiCamStreamPortName", "ActiCamStreamPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);

        DeviceTypeModelNames = new Dictionary<Guid, string>();
        DeviceTypeModelNames.Add(new Guid(LegacyDeviceTypeGuid), "Axxx, Cxxx, Kxxx, Txxx");
        DeviceTypeModelNames.Add(new Guid(RtspDeviceTypeGuid), "Axx, Exx, Ixx, Qxx");
        foreach (var guid in DeviceTypeModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, DeviceTypeModelNames[guid]);
        }
    }

    public Guid Id => new Guid("2B4082E9-1600-46e6-B0AC-ED0C94617206");

    public string Name => BrandName;

    public string VendorName => "Macroscop";

    /// <summary>
    /// Sets the log manager before registering anything, then registers the legacy type followed by
    /// the RTSP type.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterLegacyDeviceType(host);
        RegisterRtspDeviceType(host);
    }

    /// <summary>
    /// Case-insensitive and unanchored, so it matches any name that contains the letters ACTi in
    /// any case, for example "acti-cam". It is an instance field, used by the kits this instance
    /// creates.
    /// </summary>
    private readonly Regex _nameRegex = new Regex(@"ACTi", RegexOptions.IgnoreCase);

    /// <summary>
    /// The host calls this through the legacy type's GetDiscoveryKit. Each call builds a new kit
    /// that pairs the vendor finder with a matching verifier and pairs a UPnP finder with a
    /// NetBIOS-name regex check. It also attaches default network credentials.
    /// </summary>
    private DiscoveryKit CreateDiscoveryKit()
    {
        var kit = new DiscoveryKit();

        kit.AddTools(new AcTiDeviceFinder(), new MatchingVerificator());
        kit.AddTools(new UpnpFinder(), new RegexVerificator(_nameRegex, null, RegexVerificationFlags.NetBiosName));
        kit.AuthInformation = new NetworkCredential("admin", "123456");

        return kit;
    }
}
