/*
 * Registers two camera device types with the plugin host under one brand. One series is found by
 * discovery and offers PTZ, digital outputs, sound output, event and IO streams; the other has
 * RTSP live streams only and no discovery kit. The static constructor fills DeviceModelNames
 * before any instance exists, so both register methods can look up their model names by GUID.
 * Initialize calls the two register methods in turn, and each one builds a DevType_RegInfo, passes
 * it to RegisterDevType, then registers one MediaStream_RegInfo per video format (JPEG, H.264,
 * H.265). The GetCameraService lambdas run later, once per connection, and map each stream type to
 * the frame provider class that serves it.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Basic;
using System.Net;
using System.Net.Sockets;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.CodeDom;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.Config;
using DefaultDeviceVerificator = MatchingVerificator;
using MotionEventSource = DLinkOutputDevice;

public class EtroVisionPlugin : IPlugin
{

    public const string EvxxxxSeriesGuid = "4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F";
    public const string Ev6SeriesGuid = "E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE";
    public const string BrandName  = "EtroVision";

    /// <summary>
    /// Keyed by device type GUID and filled only in the static constructor; both register methods
    /// read it with the indexer, which throws KeyNotFoundException for a GUID that was never added.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModelNames;

    /// <summary>
    /// Both sizes are passed only to the G711U output sound codec constructor in
    /// RegisterEvxxxxSeries.
    /// </summary>
    private const int SoundBufferSize = 16000;
    private const int SoundPacketSize = 512;

    /// <summary>
    /// Registers the second series: live video over RTSP through RtspSubStream3 only, with no
    /// discovery kit and no PTZ, outputs or sound.
    /// </summary>
    private void RegisterEv6Series(IPluginHost host)
    {
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Ev6SeriesGuid),
        };

        regInfo.DevTypeModelName = DeviceModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = EtroVisionPlugin.BrandName;

        regInfo.Capabilities =
              DevType_Capabilities.CheckMediaConnection
            | DevType_Capabilities.Can_SetUserNameAndPass
            | DevType_Capabilities.HasMediaStreams;

        // The RTSP port descriptor sits next to the catalog default; RtspSubStream3.GetTcpPort
        // looks up 1852 in the connection's ExternalNetworkPortStorage for JPEG streams and uses
        // the stored value when it is marked externally defined.
        regInfo.ExternalNetworkPortDescriptors =
            new List<ExternalNetworkPortDescriptor>()
            {
                new ExternalNetworkPortDescriptor
                (
                    1852,
                    1852,
                    "RtspPortName",
                    "RtspPortComment",
                    NetworkPortType.Rtsp,
                    ProtocolType.Tcp
                ),
                NetworkPortCatalog.DefaultPortDescriptor
            };

        // Called per connection with its connection and substream parameters; the primary stream
        // always maps to RtspSubStream3.
        regInfo.GetCameraService =
            (conParam, subParams) =>
            {
                var cmClass = new CameraService(conParam, subParams);
                cmClass.StreamTypeMap[ChannelStreamTypes.Primary] =
                typeof(RtspSubStream3);
                // The extra stream is mapped only when exactly two substreams are given; with one
                // substream only Primary gets a provider, and with three or more the extra stream
                // stays unmapped as well.
                if (subParams.Length == 2)
                {
                    cmClass.StreamTypeMap[ChannelStreamTypes.ExtraStream] =
                    typeof(RtspSubStream3);
                }
                return cmClass;
            };

        host.RegisterDevType(regInfo);

        // Media Stream registration:
        // MJPEG
        var jpegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Ev6SeriesGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
        };
        // Each format advertises the same two stream types that GetCameraService can map for this
        // series.
        jpegInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(jpegInfo);

        // H.264
        var h264Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Ev6SeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Tcp,
        };
        h264Info.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(h264Info);

        // H.265
        var h265Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Ev6SeriesGuid),
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Tcp,
        };
        h265Info.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(h265Info);
    }

    /// <summary>
    /// Runs once before the class is first used, so the model table and DeviceTypeRegistry entries
    /// are complete before Initialize calls either register method; adding the same GUID twice here
    /// would throw ArgumentException from Dictionary.Add.
    /// </summary>
    static EtroVisionPlugin()
    {
        DeviceModelNames = new Dictionary<Guid, string>();
        DeviceModelNames.Add(new Guid(Ev6SeriesGuid), "EV6xxx");
        DeviceModelNames.Add(new Guid(EvxxxxSeriesGuid), "EVxxxx(A,U,F,R), Nxx(A,U,F)");
        
        foreach (var guid in DeviceModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, EtroVisionPlugin.DeviceModelNames[guid]);
        }
    }

    public Guid Id
    {
        get { return new Guid("9C59CA27-697A-4C1E-ACC1-14A4D2EB4B55"); }
    }

    public string Name
    {
        get { return EtroVisionPlugin.BrandName; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// The discovery series is registered first, then the second series; each call makes its own
    /// RegisterDevType and RegisterMediaStreamInfo calls on the host.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        this.RegisterEvxxxxSeries(host);
        this.RegisterEv6Series(host);
    }

    /// <summary>
    /// Registers the discovery series, which also lists three alternative GUIDs for the same device
    /// type and carries PTZ, digital output and sound output capabilities.
    /// </summary>
    private void RegisterEvxxxxSeries(IPluginHost host)
    {
        var regInfo =
            new DevType_RegInfo
            {
                DeviceTypeGuid = new Guid(EtroVisionPlugin.EvxxxxSeriesGuid),
                DeviceAlternativeGuids = new[]
                {
                    Guid.Parse("AE2F681B-68DA-4191-8352-E09C453DEF37"),
                    Guid.Parse("21730F76-CBC2-45A0-AB57-D82A793CF12F"),
                    Guid.Parse("9EC6BCB9-1115-45C9-BF1C-67A11F82AF99"),
                },
                GetDiscoveryKit = () =>
                {
                    // A new kit is built each time the host asks for one; it holds a fixed default
                    // credential and two finder and verifier pairs, the first a brand-specific
                    // finder checked by the default matching verifier.
                    var discoveryKit = new DiscoveryKit();
                    discoveryKit.AuthInformation = new NetworkCredential("root", "pass");
                    discoveryKit.AddTools
                        (
                            new EtroVisionDeviceFinder(),
                            new DefaultDeviceVerificator()
                        );
                    // UPnP results must match the brand pattern case-insensitively and the model
                    // pattern, which accepts an EV or N prefix, 2 to 5 digits, 1 or 2 word
                    // characters, then optional dash and slash parts; for a model such as EV8581U
                    // the groups are EV, 8581 and U.
                    discoveryKit.AddTools
                        (
                            new UpnpFinder(),
                            new RegexVerificator
                                (
                                    new Regex(@"Etrovision", RegexOptions.IgnoreCase),
                                    new Regex(@"((EV)|N)(\d{2,5})(\w{1,2})(-?\w{0,2})(/?\w{0,2})"),
                                    RegexVerificationFlags.ModelRequired
                                )
                        );
                    return discoveryKit;
                },
            };

        regInfo.DevTypeModelName = EtroVisionPlugin.DeviceModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = EtroVisionPlugin.BrandName;

        regInfo.Capabilities =
              DevType_Capabilities.CheckMediaConnection
            | DevType_Capabilities.Can_SetUserNameAndPass
            | DevType_Capabilities.HasMediaStreams
            | DevType_Capabilities.Ptz
            | DevType_Capabilities.DigitalOutputs
            | DevType_Capabilities.OutputSound;

        regInfo.ExternalNetworkPortDescriptors =
            new List<ExternalNetworkPortDescriptor>()
            {
                NetworkPortCatalog.DefaultPortDescriptor
            };

        // Sound output is encoded as G.711 u-law, with the codec sized by SoundBufferSize and
        // SoundPacketSize.
        regInfo.SupportedOutputSoundCodec =
            new G711UOutputSoundCodec
                (
                    EtroVisionPlugin.SoundBufferSize,
                    EtroVisionPlugin.SoundPacketSize
                );

        // Each connection gets a service whose alarm source, archive source and capabilities
        // provider are all built from the same connection parameters; ProfileListProvider answers
        // capability queries with the profile ids it finds in the response of the video
        // configuration CGI.
        regInfo.GetCameraService =
            (conParam, subParams) =>
            {
                var cmpClass = new CameraService(conParam, subParams)
                {
                    AlarmSource =
                        new MotionEventSource(conParam),
                    ArchiveSourceProvider =
                        new DLinkPtzDevice(conParam.Address, conParam.Login, conParam.Password),
                    CapabilitiesProvider =
                        new ProfileListProvider(conParam),
                };
                // Event, IO and AudioDirect go to non-live providers, while Primary and
                // PrimarySecondary share LiveSubStream.
                cmpClass.StreamTypeMap[ChannelStreamTypes.Event] =
                    typeof(ArchiveSubStream2);
                cmpClass.StreamTypeMap[ChannelStreamTypes.IO] =
                    typeof(MideDor.DevCon.EtroVision.Models.EV1180Series.IO.EtroVision_AlarmSubStream);
                cmpClass.StreamTypeMap[ChannelStreamTypes.AudioDirect] =
                    typeof(MideDor.DevCon.EtroVision.Models.EV1180Series.IO.EtroVision_AlarmSubStream);
                cmpClass.StreamTypeMap[ChannelStreamTypes.Primary] =
                    typeof(LiveSubStream);
                cmpClass.StreamTypeMap[ChannelStreamTypes.PrimarySecondary] =
                    typeof(LiveSubStream);
                // As in the second series, the extra and extra-archive streams are mapped only
                // when exactly two substreams are given.
                if (subParams.Length == 2)
                {
                    cmpClass.StreamTypeMap[ChannelStreamTypes.ExtraStream] =
                        typeof(LiveSubStream);
                    cmpClass.StreamTypeMap[ChannelStreamTypes.ExtraArchiveStream] =
                        typeof(LiveSubStream);
                }
                return cmpClass;
            };

        host.RegisterDevType(regInfo);

        // Media Stream registration:
        // MJPEG
        var jpegInfo = new MediaStream_RegInfo 
        {
            DeviceTypeGuid = new Guid(EvxxxxSeriesGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };
        // Every format advertises all seven stream types that GetCameraService can map for this
        // series, and it connects over RTSP rather than the plain TCP used by the second series.
        jpegInfo.Capabilities.SupportedStreamTypes
            = ChannelStreamTypes.Primary 
            | ChannelStreamTypes.ExtraStream 
            | ChannelStreamTypes.PrimarySecondary 
            | ChannelStreamTypes.ExtraArchiveStream 
            | ChannelStreamTypes.IO 
            | ChannelStreamTypes.Event 
            | ChannelStreamTypes.AudioDirect;
        jpegInfo.Capabilities.SupportedExtraParameters = new[]
            {
                DeviceParameters.Sound,
                DeviceParameters.Sound
            };
        host.RegisterMediaStreamInfo(jpegInfo);

        // H.264
        var h264Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(EvxxxxSeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };
        h264Info.Capabilities.SupportedStreamTypes
            = ChannelStreamTypes.Primary
            | ChannelStreamTypes.ExtraStream
            | ChannelStreamTypes.PrimarySecondary
            | ChannelStreamTypes.ExtraArchiveStream
            | ChannelStreamTypes.IO
            | ChannelStreamTypes.Event
            | ChannelStreamTypes.AudioDirect;
        h264Info.Capabilities.SupportedExtraParameters = new[]
            {
                DeviceParameters.Sound,
                DeviceParameters.Sound
            };
        host.RegisterMediaStreamInfo(h264Info);

        // H.265
        var h265Info = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(EvxxxxSeriesGuid),
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };
        h265Info.Capabilities.SupportedStreamTypes
            = ChannelStreamTypes.Primary
            | ChannelStreamTypes.ExtraStream
            | ChannelStreamTypes.PrimarySecondary
            | ChannelStreamTypes.ExtraArchiveStream
            | ChannelStreamTypes.IO
            | ChannelStreamTypes.Event
            | ChannelStreamTypes.AudioDirect;
        h265Info.Capabilities.SupportedExtraParameters = new[]
            {
                DeviceParameters.Sound,
                DeviceParameters.Sound
            };
        host.RegisterMediaStreamInfo(h265Info);
    }
}
