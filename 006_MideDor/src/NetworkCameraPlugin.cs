/*
 * Registers one brand's device types with a plugin host. Initialize stores the host's log manager,
 * then calls one Register method per model family. Each method fills a DevType_RegInfo with model
 * name, brand, capabilities, ports, a discovery-kit factory and a camera-service factory, then
 * registers the media stream formats. The GUID constants key ModelNamesByGuid, which the static
 * constructor pushes into DeviceTypeRegistry and each Register method reads back for its model
 * name. Discovery pairs finders with verifiers built from the class's case-insensitive, unanchored
 * regexes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Config = Gardalor.Config;
using NvrArchiveService = MideDorArchiveSourceProvider;

public class NetworkCameraPlugin : IPlugin {
    /// <summary>
    /// Port descriptor attached only to the Ah590 type; the L, N and Ah4000 types use
    /// NetworkPortCatalog.DefaultPortDescriptor instead.
    /// </summary>
    public static ExternalNetworkPortDescriptor RtspPortDescriptor = new ExternalNetworkPortDescriptor(
        554,
        5445,
        "RtspPortName",
        "RtspPortComment",
        NetworkPortType.Rtsp,
        ProtocolType.Tcp);

    /// <summary>
    /// Each pattern is case-insensitive and unanchored, so it can match inside a longer string.
    /// Here MDC-M100 and MDCM100 both match, but MD-M100 does not, because the character right
    /// after MD must be a word character.
    /// </summary>
    private static readonly Regex MSeriesRegex = new Regex("MD\\w-?M\\w+", RegexOptions.IgnoreCase);
    private static readonly Regex NSeriesRegex = new Regex("MD\\w-?N\\w+", RegexOptions.IgnoreCase);
    /// <summary>
    /// Unlike the M and N patterns, the hyphen is required, so MDC-L100 matches but MDCL100 does
    /// not; LSeriesOrBrandRegex also accepts the bare brand word as an alternative.
    /// </summary>
    private static readonly Regex LSeriesRegex = new Regex("MD\\w-L\\w+", RegexOptions.IgnoreCase);
    private static readonly Regex LSeriesOrBrandRegex = new Regex("(MD\\w-L\\w+|microdigital)", RegexOptions.IgnoreCase);
    /// <summary>
    /// These strings are both the keys of ModelNamesByGuid and the DeviceTypeGuid of each type;
    /// they are parsed with new Guid where used, so a malformed one would throw FormatException
    /// during static initialization.
    /// </summary>
    public const string IxxxxModelGuid = "AC3FF189-D190-40B0-AF4E-97EC190C326A";
    public const string LSeriesGuid = "51272683-D7BA-4D19-B870-1127019E8666";
    public const string NSeriesGuid = "839E55C9-0B24-4210-BEB1-4621FB5AF3CE";
    public const string Ah590Guid = "BE955966-5557-4F6C-B6D6-6A8A3631E210";
    public const string MSeriesGuid = "BE8C4230-1A6B-4C9D-9201-B931FED03B2C";
    public const string Ah4000Guid = "F180ECA2-5686-4094-9961-FD05A6832ABE";
    public const string BrandName = "MicroDigital";

    /// <summary>
    /// Static field initializers run in textual order before the static constructor body, so this
    /// dictionary is filled before the loop over its keys runs. Each Register method indexes it by
    /// its own GUID, and a missing key would throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string> {
        { new Guid (IxxxxModelGuid), "MDC-ixxxx, MDS-ixx, MDR-ivsxx, ixxxx" },
        { new Guid (MSeriesGuid), "(MDC, MDS)-M-Series" },
        { new Guid (LSeriesGuid), "MDC L Series" },
        { new Guid (NSeriesGuid), "MDC N Series" },
        { new Guid (Ah590Guid), "MDR AH-xx590" },
        { new Guid (Ah4000Guid), "MDR AH4000" }
    };

    private static readonly Regex BrandRegex = new Regex("microdigital", RegexOptions.IgnoreCase);
    /// <summary>
    /// Both the character after MD and the hyphen are optional, so MDI10, MDC-I10 and MD-I10 all
    /// match, as long as at least one word character follows the I.
    /// </summary>
    private static readonly Regex IxxxxRegex = new Regex("MD\\w?-?I\\w+", RegexOptions.IgnoreCase);

    /// <summary>
    /// Runs once, before the first instance is created or any static member is used, so every model
    /// in ModelNamesByGuid is known to DeviceTypeRegistry before Initialize can be called.
    /// </summary>
    static NetworkCameraPlugin () {
        foreach (var c in ModelNamesByGuid.Keys) {
            DeviceTypeRegistry.RegisterModel (c, ModelNamesByGuid [c]);
        }
    }

    /// <summary>
    /// One verifier instance, shared by every kit that CreateLSeriesDiscoveryKit builds. It is the
    /// only verifier here whose first pattern is LSeriesOrBrandRegex rather than BrandRegex, and
    /// its flags come from a cast integer instead of the default value used elsewhere.
    /// </summary>
    readonly Basic.Device.Discovery.Comparers.RegexLength.IRegexLengthVerificator lSeriesVerificator =
        new RegexVerificator(
            LSeriesOrBrandRegex,
            LSeriesRegex,
            (RegexVerificationFlags)2);

    /// <summary>
    /// A new Guid is parsed on every read, but the value never changes, so callers can compare Ids
    /// by value.
    /// </summary>
    public Guid Id {
        get { return new Guid("541A15D5-ADF9-407D-B1F8-821582D360CC"); }
    }
    public string Name {
        get { return BrandName; }
    }
    public string Description {
        get { return String.Empty; }
    }

    /// <summary>
    /// The log manager is assigned before any Register call. Each Register method builds its own
    /// registration objects, so they share only the host, the static tables and the
    /// lSeriesVerificator field.
    /// </summary>
    public void Initialize (IPluginHost host) {
        LogFacade.LogManager = host.GetCamerasLogManager ();
        RegisterIxxxxModels (host);
        RegisterLSeries (host);
        RegisterNSeries (host);
        RegisterAh590 (host);
        RegisterMSeries (host);
        RegisterAh4000 (host);
    }

    /// <summary>
    /// Unlike the other Register methods, this one makes no RegisterDevType or
    /// RegisterMediaStreamInfo call itself; it only attaches a discovery-kit factory to the object
    /// that BuildDevTypeRegInfo returns.
    /// </summary>
    static void RegisterIxxxxModels (IPluginHost host) {
        var typeGuid = new Guid (IxxxxModelGuid);
        var devType = DevTypeRegistrar.BuildDevTypeRegInfo (host, typeGuid, ModelNamesByGuid [typeGuid], BrandName);

        // The parameterless anonymous delegate ignores any arguments and builds a new kit on each
        // call: a regex finder on IxxxxRegex, then an ONVIF finder paired with a verifier built
        // from BrandRegex and IxxxxRegex with default flags.
        devType.GetDiscoveryKit = delegate {
            var discoveryKit = new SingleFinderDiscoveryKit (new RegexDeviceFinder (IxxxxRegex)) { AuthInformation = new NetworkCredential ("root", "root") };
            discoveryKit.AddTools (new OnvifDeviceFinder (), new OnvifDeviceVerificator (BrandRegex, IxxxxRegex, default (RegexVerificationFlags)));
            return discoveryKit;
        };
    }

    /// <summary>
    /// Instance method, because its discovery-kit factory is the instance method
    /// CreateLSeriesDiscoveryKit, which reads the lSeriesVerificator field.
    /// </summary>
    void RegisterLSeries (IPluginHost host) {

        var devType = new DevType_RegInfo { DeviceTypeGuid = new Guid (LSeriesGuid) };
        devType.GetDiscoveryKit = CreateLSeriesDiscoveryKit;
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        devType.DevTypeModelName = ModelNamesByGuid [devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.Can_SetNetParam | DevType_Capabilities.ControlableViaDevCon | DevType_Capabilities.Can_SetUserNameAndPass | DevType_Capabilities.ControlableViaDevCon | DevType_Capabilities.CapabilitySupportsMetadataStream;
        // Primary and PrimarySecondary always map to RtspMultiFormatSource. The two extra stream
        // kinds are mapped only when exactly two substream parameter sets are passed, so one set
        // or three sets both leave them unmapped.
        devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            var camServ = new CameraService (conParam, subParams);
            camServ.StreamSourceTypes [ChannelStreamTypes.Primary] = typeof (RtspMultiFormatSource);
            camServ.StreamSourceTypes [ChannelStreamTypes.PrimarySecondary] = typeof (RtspMultiFormatSource);
            if (subParams.Length == 2) {
                camServ.StreamSourceTypes [ChannelStreamTypes.ExtraStream] = typeof (RtspMultiFormatSource);
                camServ.StreamSourceTypes [ChannelStreamTypes.ExtraArchiveStream] = typeof (RtspMultiFormatSource);
            }
            return camServ;
        };

        host.RegisterDevType (devType);
        // Capabilities = { ... } is a nested object initializer: it sets properties on the
        // Capabilities object the new MediaStream_RegInfo already holds instead of assigning a new
        // one, so it throws NullReferenceException if that property starts as null. Both parameter
        // arrays have two elements left at their default values.
        var jpegStream = new MediaStream_RegInfo {
            DeviceTypeGuid = new Guid (LSeriesGuid),
            StreamFormat = Config.VideoStreamFormats.Jpeg,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities = { SupportedStreamTypes =
                ChannelStreamTypes.Primary |
                ChannelStreamTypes.PrimarySecondary |
                ChannelStreamTypes.ExtraStream |
                ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2] }
        };
        host.RegisterMediaStreamInfo (jpegStream);
        // Same as jpegStream apart from the format, so the type is offered as both JPEG and MPEG-4
        // over TCP.
        host.RegisterMediaStreamInfo (new MediaStream_RegInfo {
            DeviceTypeGuid = new Guid (LSeriesGuid),
            StreamFormat = Config.VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities = { SupportedStreamTypes =
                ChannelStreamTypes.Primary |
                ChannelStreamTypes.PrimarySecondary |
                ChannelStreamTypes.ExtraStream |
                ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2] }
        });
    }

    /// <summary>
    /// Sets no discovery-kit factory and uses RtspPortDescriptor as its only external port; streams
    /// map to ChannelRtspSource with the same two-substream rule as the L series.
    /// </summary>
    static void RegisterAh590 (IPluginHost host) {

        var devType = new DevType_RegInfo {
            DeviceTypeGuid = new Guid (Ah590Guid),
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { RtspPortDescriptor }
        };
        devType.DevTypeModelName = ModelNamesByGuid [devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.Can_SetNetParam | DevType_Capabilities.Archive;
        devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            var camServ = new CameraService (conParam, subParams);
            camServ.StreamSourceTypes [ChannelStreamTypes.Primary] = typeof (ChannelRtspSource);
            camServ.StreamSourceTypes [ChannelStreamTypes.PrimarySecondary] = typeof (ChannelRtspSource);
            if (subParams.Length == 2) {
                camServ.StreamSourceTypes [ChannelStreamTypes.ExtraStream] = typeof (ChannelRtspSource);
                camServ.StreamSourceTypes [ChannelStreamTypes.ExtraArchiveStream] = typeof (ChannelRtspSource);
            }
            return camServ;
        };

        host.RegisterDevType (devType);
        var mpeg4Stream = new MediaStream_RegInfo {
            DeviceTypeGuid = devType.DeviceTypeGuid,
            StreamFormat = Config.VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Tcp
        };
        // Only the stream kinds are set on Capabilities. Unlike the L and N entries, no parameter
        // arrays are assigned, and MPEG-4 is the only format registered.
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
        host.RegisterMediaStreamInfo (mpeg4Stream);
    }

    void RegisterAh4000 (IPluginHost host) {
        var typeGuid = new Guid (Ah4000Guid);
        var devType = new DevType_RegInfo {
            DeviceTypeGuid = typeGuid,
            DevTypeModelName = ModelNamesByGuid [typeGuid],
            DevTypeBrandName = BrandName
        };
        devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        devType.Capabilities = DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.Can_SetNetParam | DevType_Capabilities.Archive | DevType_Capabilities.CapabilitySupportsMetadataStream;
        devType.StorageType = DeviceStorageType.OnDevice;
        // Live streams come from NvrLiveSubStream and PrimaryArchive from
        // RtspArchiveFrameProvider. Each camera service gets its own NvrArchiveService, the alias
        // for MideDorArchiveSourceProvider, built from the same connection parameters.
        devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            var camServ = new CameraService (conParam, subParams);
            camServ.StreamSourceTypes [ChannelStreamTypes.Primary] = typeof (NvrLiveSubStream);
            if (subParams.Length == 2) {
                camServ.StreamSourceTypes [ChannelStreamTypes.ExtraStream] = typeof (NvrLiveSubStream);
            }
            camServ.StreamSourceTypes [ChannelStreamTypes.PrimaryArchive] = typeof (RtspArchiveFrameProvider);
            camServ.ArchiveService = new NvrArchiveService (conParam);
            return camServ;
        };

        host.RegisterDevType (devType);
        var mpeg4Stream = new MediaStream_RegInfo {
            DeviceTypeGuid = typeGuid,
            StreamFormat = Config.VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Tcp
        };
        // PrimarySecondary is left out, which matches the camera service above: it never maps that
        // kind for this type.
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo (mpeg4Stream);
    }

    /// <summary>
    /// The registrar here receives a single ready-built kit rather than a factory, so one instance
    /// is made per call of this method instead of one per discovery request.
    /// </summary>
    static void RegisterMSeries (IPluginHost host) {
        var typeGuid = new Guid (MSeriesGuid);
        // One kit carries three finder and verifier pairs. regexVerificator is reused by both
        // broadcast finders, and the ONVIF finder gets its own ONVIF-specific verifier built from
        // the same patterns.
        var discoveryKit = new DiscoveryKit {
            AuthInformation = new NetworkCredential ("root", "root")
        };
        var upnpFinder = new UpnpFinder ();
        var regexVerificator = new RegexVerificator (BrandRegex, MSeriesRegex, default (RegexVerificationFlags));

        var onvifFinder = new OnvifDeviceFinder ();
        var onvifVerificator = new OnvifDeviceVerificator (BrandRegex, MSeriesRegex, default (RegexVerificationFlags));

        var bonjourFinder = new BonjourFinder ();

        discoveryKit.AddTools (upnpFinder, regexVerificator);
        discoveryKit.AddTools (onvifFinder, onvifVerificator);
        discoveryKit.AddTools (bonjourFinder, regexVerificator);

        // The same GUID serves as the type id and as the key for the model name, which keeps this
        // entry consistent with DeviceTypeRegistry.
        UniviewDeviceRegistrar.RegisterUniviewCamera (host, typeGuid, BrandName, ModelNamesByGuid [typeGuid], discoveryKit);
    }

    /// <summary>
    /// Uses no instance state. The kit gets its credentials through the SingleFinderDiscoveryKit
    /// constructor rather than AuthInformation, and it has only the regex finder on NSeriesRegex,
    /// with no ONVIF pair.
    /// </summary>
    void RegisterNSeries (IPluginHost host) {
        var devType = new DevType_RegInfo {
            DeviceTypeGuid = new Guid (NSeriesGuid),
            GetDiscoveryKit = () => new SingleFinderDiscoveryKit (new RegexDeviceFinder (NSeriesRegex), new NetworkCredential ("root", "root")),
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.CheckMediaConnection | DevType_Capabilities.Can_SetNetParam | DevType_Capabilities.CapabilitySupportsMetadataStream,
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor }
        };
        devType.DevTypeModelName = ModelNamesByGuid [devType.DeviceTypeGuid];
        // Same mapping rule as the L series, but with RtspStandardSource for every mapped kind.
        devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) {
            var camServ = new CameraService (conParam, subParams);
            camServ.StreamSourceTypes [ChannelStreamTypes.Primary] = typeof (RtspStandardSource);
            camServ.StreamSourceTypes [ChannelStreamTypes.PrimarySecondary] = typeof (RtspStandardSource);
            if (subParams.Length == 2) {
                camServ.StreamSourceTypes [ChannelStreamTypes.ExtraStream] = typeof (RtspStandardSource);
                camServ.StreamSourceTypes [ChannelStreamTypes.ExtraArchiveStream] = typeof (RtspStandardSource);
            }
            return camServ;
        };

        host.RegisterDevType (devType);
        // Two entries, JPEG then MPEG-4, that match the L series entries apart from the GUID.
        host.RegisterMediaStreamInfo (new MediaStream_RegInfo {
            DeviceTypeGuid = new Guid (NSeriesGuid),
            StreamFormat = Config.VideoStreamFormats.Jpeg,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities = { SupportedStreamTypes =
                ChannelStreamTypes.Primary |
                ChannelStreamTypes.PrimarySecondary |
                ChannelStreamTypes.ExtraStream |
                ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2] }
        });

        host.RegisterMediaStreamInfo (new MediaStream_RegInfo {
            DeviceTypeGuid = new Guid (NSeriesGuid),
            StreamFormat = Config.VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.Tcp,
            Capabilities = { SupportedStreamTypes =
                ChannelStreamTypes.Primary |
                ChannelStreamTypes.PrimarySecondary |
                ChannelStreamTypes.ExtraStream |
                ChannelStreamTypes.ExtraArchiveStream,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[2] }
        });
    }

    /// <summary>
    /// Each call returns a new kit with a single ONVIF finder, but all of these kits share the one
    /// lSeriesVerificator instance, so any state that verifier keeps is shared across them.
    /// </summary>
    DiscoveryKit CreateLSeriesDiscoveryKit () {
        var discoveryKit = new DiscoveryKit ();

        discoveryKit.AddTools (new OnvifDeviceFinder (), lSeriesVerificator);
        discoveryKit.AuthInformation = new NetworkCredential ("root", "root");
        return discoveryKit;
    }
}
