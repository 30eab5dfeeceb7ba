/*
 * Plugin entry point that registers five camera families with the host. The static constructor
 * fills ModelNames and records each model with DeviceTypeRegistry. Every Register method looks up
 * its display name there by GUID, and the type initializer guarantees that the map is filled
 * before Initialize can run. Initialize sets the log manager and then calls the five Register
 * methods. Depending on the family, a method builds a DevType_RegInfo with a CameraService factory
 * and media-stream entries, attaches a discovery kit that pairs finders with regex-based
 * verificators and fixed credentials, or does both.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Discovery.Verificators.RegularExpression;
using DeviceFinder = OnvifDeviceFinder;
using NameDeviceVerificator = OnvifDeviceVerificator;
using MulticastDnsDeviceFinder = BonjourFinder;
using HttpDeviceFinder = UpnpFinder;

public class MicroDigitalPlugin : IPlugin
{
    /// <summary>
    /// Shared, public and not readonly; this RTSP-over-TCP descriptor goes into the Ah-series port
    /// list, and any change to it affects every later use.
    /// </summary>
    public static ExternalNetworkPortDescriptor RtspPortDescriptor = new ExternalNetworkPortDescriptor(554, 5445, "RtspPortName", "RtspPortComment", NetworkPortType.Rtsp, ProtocolType.Tcp);

    /// <summary>
    /// Registers the Ah family: a device type that maps its streams to ChannelRtspSource, plus one
    /// Jpeg media-stream entry over Tcp. Unlike the L and N families, it sets no discovery kit and
    /// leaves SupportedExtraParameters and SupportedDeviceParameters untouched.
    /// </summary>
    private void RegisterAhSeries(IPluginHost pluginHost)
    {
        DevType_RegInfo devType = new DevType_RegInfo
                                                          {
                                                              DeviceTypeGuid = new Guid(AhSeriesDeviceGuid),
                                                              ExternalNetworkPortDescriptors = new List
                                                                                                   <ExternalNetworkPortDescriptor>
                                                                                                   {
                                                                                                       RtspPortDescriptor
                                                                                                   }
                                                          };
        // Would throw KeyNotFoundException if the GUID were absent from ModelNames; the static
        // constructor adds it.
        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
            
        devType.Capabilities = DevType_Capabilities.DigitalInputs
                                                     | DevType_Capabilities.MultiStream
                                                     | DevType_Capabilities.HasMediaStreams;

        // The factory never indexes subParams, so any length works. Primary and PrimarySecondary
        // always get ChannelRtspSource, and the extra stream pair is added only for exactly two
        // sub-streams.
        devType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
            {
                var cameraService = new CameraService(conParam, subParams);
                cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(ChannelRtspSource);
                cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(ChannelRtspSource);

                if (subParams.Length == 2)
                {
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] =
                        typeof(ChannelRtspSource);
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] =
                        typeof(ChannelRtspSource);
                }
                return cameraService;
            };

        pluginHost.RegisterDevType(devType);

        var mediaStreamInfo = new MediaStream_RegInfo
                                   {
                                       DeviceTypeGuid = devType.DeviceTypeGuid,
                                       StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg,
                                       ConnectionType = NetworkConnectionTypes.Tcp
                                   };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream| ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;

        pluginHost.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    /// <summary>
    /// All four patterns are unanchored and case-insensitive, so they match anywhere inside a
    /// longer string. Each \w stands for one character, so 'MDC-M7090' and 'mdsm12' match
    /// MSeriesRegex and 'MDC-N6290' matches NSeriesRegex. The L pattern needs the hyphen, so
    /// 'MDC-L1090' matches but 'MDCL1090' does not.
    /// </summary>
    private static readonly Regex MSeriesRegex = new Regex(@"MD\w-?M\w+", RegexOptions.IgnoreCase);
    private static readonly Regex NSeriesRegex = new Regex(@"MD\w-?N\w+", RegexOptions.IgnoreCase);
    private static readonly Regex LSeriesRegex = new Regex(@"MD\w-L\w+", RegexOptions.IgnoreCase);
    /// <summary>
    /// Accepts either an L-series model string or the brand word alone; the L-series verificator
    /// uses it together with LSeriesRegex.
    /// </summary>
    private static readonly Regex LSeriesOrBrandRegex = new Regex(@"(MD\w-L\w+|microdigital)", RegexOptions.IgnoreCase);

    /// <summary>
    /// Each GUID is kept as a string and parsed with new Guid where it is used; all five are keys
    /// in ModelNames.
    /// </summary>
    public const string IxxxxDeviceGuid = "AC3FF189-D190-40B0-AF4E-97EC190C326A";
    public const string LSeriesDeviceGuid = "51272683-D7BA-4D19-B870-1127019E8666";
    public const string NSeriesDeviceGuid = "839E55C9-0B24-4210-BEB1-4621FB5AF3CE";
    public const string AhSeriesDeviceGuid = "BE955966-5557-4F6C-B6D6-6A8A3631E210";
    public const string MSeriesDeviceGuid = "BE8C4230-1A6B-4C9D-9201-B931FED03B2C";

    /// <summary>
    /// Instance field initialized when an instance is created, after every static field has been
    /// set, so both regexes it reads are already built. The same verificator object is handed to
    /// every L-series discovery kit.
    /// </summary>
    private readonly Basic.Device.Discovery.Comparers.RegexLength.IRegexLengthVerificator lSeriesVerificator = new RegexVerificator( LSeriesOrBrandRegex, LSeriesRegex, RegexVerificationFlags.StrongCheckingOnly);
    /// <summary>
    /// Matches the brand word anywhere in the text; it is the brand pattern of the M-series and
    /// Ixxxx verificators.
    /// </summary>
    private static readonly Regex BrandRegex = new Regex( "microdigital" , RegexOptions.IgnoreCase );
    /// <summary>
    /// Builds a new Guid from the same literal on each read, so the value is constant even though
    /// nothing is cached.
    /// </summary>
    public Guid Id
    {
        get
        {
            return new Guid("541A15D5-ADF9-407D-B1F8-821582D360CC");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public const string BrandName = "MicroDigital";

    public string SoftwareName
    {
        get
        {
            return "Macroscop";
        }
    }

    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>(); // Названия поддерживаемых устройств
    
    /// <summary>
    /// The letter before the optional hyphen is itself optional, so 'MDC-i7090', 'MDR-ivs16' and
    /// 'MDI12' all match. It also serves as the finder pattern of the Ixxxx discovery kit.
    /// </summary>
    private static readonly Regex IxxxxRegex = new Regex(@"MD\w?-?I\w+", RegexOptions.IgnoreCase);

    /// <summary>
    /// Runs once, before the first instance is created or a static member is used. Dictionary.Add
    /// throws on a duplicate key, which would fail the type initializer and make later uses of the
    /// class throw; the five GUID constants are distinct.
    /// </summary>
    static MicroDigitalPlugin()
    {
        ModelNames.Add(new Guid(IxxxxDeviceGuid), "MDC-ixxxx, MDS-ixx, MDR-ivsxx, ixxxx");
        ModelNames.Add(new Guid(MSeriesDeviceGuid), "(MDC, MDS)-M-Series");
        ModelNames.Add(new Guid(LSeriesDeviceGuid), "MDC L Series");
        ModelNames.Add(new Guid(NSeriesDeviceGuid), "MDC N Series");
        ModelNames.Add(new Guid(AhSeriesDeviceGuid), "MDR AH-xx590");

        // The loop only reads ModelNames, so indexing it while enumerating Keys is allowed.
        foreach (Guid key in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }

    /// <summary>
    /// The log manager is set before any Register call runs; each call handles one GUID from
    /// ModelNames.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterIxxxxSeries(host);
        RegisterLSeries(host);
        RegisterNSeries(host);
        this.RegisterAhSeries(host);
        RegisterMSeries(host);
    }

    /// <summary>
    /// Sets up discovery only, through DiscoveryRegistrar, and builds no DevType_RegInfo itself.
    /// The kit pairs three finders with verificators, and the same regexVerificator instance backs
    /// both the multicast-DNS and the HTTP finder. The finder and verificator names are
    /// using-aliases declared at the top of the file.
    /// </summary>
    private static void RegisterMSeries(IPluginHost host)
    {
        var deviceTypeGuid = new Guid( MSeriesDeviceGuid );

        // Credentials are attached to the kit as a whole, not to any single finder.
        var discoveryKit = new DiscoveryKit { AuthInformation = new NetworkCredential("root", "root") };
        var multicastFinder = new MulticastDnsDeviceFinder();
        var regexVerificator = new RegexVerificator(BrandRegex, MSeriesRegex, RegexVerificationFlags.ModelOnly);
        var deviceFinder = new DeviceFinder();
        var nameVerificator = new NameDeviceVerificator(BrandRegex, MSeriesRegex, RegexVerificationFlags.ModelOnly);
        var httpFinder = new HttpDeviceFinder();
        discoveryKit.AddTools( multicastFinder, regexVerificator );
        discoveryKit.AddTools( deviceFinder, nameVerificator );
        discoveryKit.AddTools( httpFinder, regexVerificator );

        DiscoveryRegistrar.Register(host, deviceTypeGuid, BrandName, ModelNames[deviceTypeGuid], discoveryKit);
    }

    /// <summary>
    /// Takes a DevType_RegInfo from DevTypeRegistrar and adds a discovery factory whose lambda
    /// builds a fresh kit on every call. The regex finder kit is created with null as its second
    /// argument, and credentials are set through AuthInformation instead. A name-based finder and
    /// verificator pair is then added, using IxxxxRegex as the model pattern.
    /// </summary>
    private static void RegisterIxxxxSeries(IPluginHost host)
    {
        var deviceTypeGuid = new Guid( IxxxxDeviceGuid );

        var devType = DevTypeRegistrar.BuildDevTypeRegInfo(host, deviceTypeGuid, ModelNames[deviceTypeGuid], BrandName);
        devType.GetDiscoveryKit = () =>
            {
                var discoveryKit = new SingleFinderDiscoveryKit( new RegexDeviceFinder(IxxxxRegex), null )
                    {
                        AuthInformation = new NetworkCredential("root", "root")
                    };

                discoveryKit.AddTools(new DeviceFinder(), new NameDeviceVerificator(BrandRegex, IxxxxRegex, RegexVerificationFlags.ModelOnly));
                return discoveryKit;
            };
    }

    /// <summary>
    /// Registers the L family with PTZ and zoom capabilities, a discovery kit factory,
    /// NetworkPortCatalog.DefaultPortDescriptor as its only port, an RtspMultiFormatSource factory,
    /// and two media-stream entries, MJPEG and Jpeg, over Tcp.
    /// </summary>
    private void RegisterLSeries(IPluginHost pluginHost)
    {
        DevType_RegInfo devType = new DevType_RegInfo { DeviceTypeGuid = new Guid(LSeriesDeviceGuid) };

        // A method group bound to this instance, so every kit it returns uses this instance's
        // lSeriesVerificator.
        devType.GetDiscoveryKit = GetLSeriesDiscoveryKit;
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        
        devType.Capabilities = DevType_Capabilities.DigitalInputs | DevType_Capabilities.HasMediaStreams | DevType_Capabilities.Ptz | DevType_Capabilities.HasZoom;

        // As in the Ah family, subParams is only checked for length, and the extra stream pair is
        // mapped only when there are exactly two sub-streams.
        devType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            service.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspMultiFormatSource);
            service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspMultiFormatSource);

            if (subParams.Length == 2)
            {
                service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspMultiFormatSource);
                service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspMultiFormatSource);
            }

            return service;
        };

        pluginHost.RegisterDevType(devType);

        var mediaStreamInfo = new MediaStream_RegInfo
                              {
                                  DeviceTypeGuid = devType.DeviceTypeGuid,
                                  StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                                  ConnectionType = NetworkConnectionTypes.Tcp
                              };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream|
                                                            ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        pluginHost.RegisterMediaStreamInfo(mediaStreamInfo);

        // A new object rather than a change to the first, so the MJPEG entry already passed to the
        // host is left as it was.
        mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devType.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg,
            ConnectionType = NetworkConnectionTypes.Tcp
        };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream |
                                                            ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        pluginHost.RegisterMediaStreamInfo(mediaStreamInfo);
    }
    /// <summary>
    /// Same layout as the L family, but with RtspStandardSource, MultiStream in place of PTZ and
    /// zoom, and a discovery kit built from a single NSeriesRegex finder whose credentials are
    /// passed through the constructor.
    /// </summary>
    private void RegisterNSeries(IPluginHost host)
    {
        DevType_RegInfo devType = new DevType_RegInfo { DeviceTypeGuid = new Guid(NSeriesDeviceGuid) };

        // Each call returns a new kit; nothing is cached between calls.
        devType.GetDiscoveryKit = () =>
            {
                return new SingleFinderDiscoveryKit(new RegexDeviceFinder(NSeriesRegex), new NetworkCredential("root", "root"));
            };

        devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.MultiStream | DevType_Capabilities.DigitalInputs;
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        devType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
            {
                var cameraService = new CameraService(conParam, subParams);
                cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspStandardSource);
                cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(RtspStandardSource);

                if (subParams.Length == 2)
                {
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(RtspStandardSource);
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspStandardSource);
                }
                return cameraService;
            };

        host.RegisterDevType(devType);

        var mediaStreamInfo = new MediaStream_RegInfo
                              {
                                  DeviceTypeGuid = devType.DeviceTypeGuid,
                                  StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
                                  ConnectionType = NetworkConnectionTypes.Tcp
                              };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(mediaStreamInfo);

        mediaStreamInfo = new MediaStream_RegInfo
            {
                DeviceTypeGuid = devType.DeviceTypeGuid,
                StreamFormat = Gardalor.Config.VideoStreamFormats.Jpeg,
                ConnectionType = NetworkConnectionTypes.Tcp
            };

        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    /// <summary>
    /// Builds a new kit on each call, pairs one finder with the shared lSeriesVerificator, then
    /// sets credentials on the kit.
    /// </summary>
    private Gardalor.IpDevices.Discovery.DiscoveryKit GetLSeriesDiscoveryKit()
    {
        var discoveryKit = new Gardalor.IpDevices.Discovery.DiscoveryKit();
        discoveryKit.AddTools(new DeviceFinder(), this.lSeriesVerificator);
        discoveryKit.AuthInformation = new NetworkCredential("root", "root");
        return discoveryKit;
    }
}
