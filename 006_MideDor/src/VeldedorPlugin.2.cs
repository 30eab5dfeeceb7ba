/*
 * Registers a set of device types with the plugin host when the host calls Initialize. Each
 * Register method supplies the type's GUID, the brand string and a model label, and most also
 * supply discovery tools and a camera-service factory. Each one then declares which video formats
 * and stream slots the type offers. The static constructor fills ModelNames once and hands every
 * entry to DeviceTypeRegistry before any instance exists, so each Register method can look up its
 * label by GUID. Discovery kits pair network finders with verificators that test a device's
 * reported text against a broad and a narrow regular expression. The camera-service lambdas choose
 * a stream provider type for each slot, and add the second-substream slots only when exactly two
 * substream parameter sets arrive.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.VeldeDor.IO;
using MideDor.DevCon.VeldeDor.Discovery;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device;

/// <summary>
/// Plugin entry point: the host creates it and calls Initialize once, and everything it registers
/// comes from the constants and regexes declared below.
/// </summary>
public class VeldedorPlugin : IPlugin
{
    /// <summary>
    /// A new Guid is parsed on each call, but always from the same literal, so the host sees one
    /// stable identity for the plugin.
    /// </summary>
    public Guid Id { get { return new Guid("FE571283-E97F-4E3A-81A2-FF61F5BB54BB"); } }
    public string Name { get { return BrandName; } }
    /// <summary>
    /// Returns an empty description, not null.
    /// </summary>
    public string Description { get { return string.Empty; } }

    /// <summary>
    /// Sets the host's log manager first, so anything logged while types are registered goes
    /// through the host; then runs the seven registrations in a fixed order.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        // init logger
        LogFacade.LogManager = host.GetCamerasLogManager();

        // Each Register call reads ModelNames by GUID, which works because the static constructor
        // has already filled the map by the time an instance method runs.
        RegisterDs2Series(host);
        RegisterSpeedDome(host);
        RegisterVideoServer(host);
        RegisterPanoramicCamera(host);
        RegisterDvr(host);
        RegisterDsSeries(host);
        RegisterCameraSeries(host);
    }

    /// <summary>
    /// Narrow test for the iDS-TCM kit. It is not anchored, so it matches inside longer text, and
    /// it ignores case. Example: "iDS-TCM203-A" matches with the optional digit empty, "2" for
    /// \w{1,2}, "03" for \d{2,4}, then "-" and "A".
    /// </summary>
    private readonly Regex _idsTcmModelRegex = new Regex(@"iDS-TCM\d?\w{1,2}\d{2,4}\w{0,3}-?\w{0,2}\D{0,1}", RegexOptions.IgnoreCase);
    /// <summary>
    /// Matches either the vendor name, written with optional spaces or a hyphen ("VeldeDor",
    /// "veldedor", "VeldeDor"), or a DS model number. Verificators get this as the broad vendor
    /// test and a model regex as the narrow test.
    /// </summary>
    private readonly Regex _vendorOrModelRegex = new Regex(@"Hik\s*-?\s*Vision|DS-\d?\w{1,2}\d{2,4}\w{0,3}-?\w{0,2}\D{0,1}", RegexOptions.IgnoreCase);
    /// <summary>
    /// Same pattern as the model half of _vendorOrModelRegex, so any text that passes this narrow
    /// test also passes the broad one. Example: "DS-2CD2032-I" matches with "2", "CD", "2032", an
    /// empty suffix, "-" and "I". Like the others, it is unanchored and ignores case.
    /// </summary>
    private readonly Regex _dsModelRegex = new Regex(@"DS-\d?\w{1,2}\d{2,4}\w{0,3}-?\w{0,2}\D{0,1}", RegexOptions.IgnoreCase);
    /// <summary>
    /// Static because the static RegisterDsSeries uses it. It matches the brand word anywhere in
    /// the text, in any case.
    /// </summary>
    private static readonly Regex VendorRegex = new Regex("VELDEDOR", RegexOptions.IgnoreCase);
    /// <summary>
    /// Narrow test for the DS series ONVIF kit. A literal model string, matched anywhere in the
    /// text and ignoring case.
    /// </summary>
    private static readonly Regex NvrModelRegex = new Regex("DS-N104P", RegexOptions.IgnoreCase);

    /// <summary>
    /// Shared by every kit built in RegisterDsSeries. The other kits create their own
    /// NetworkCredential objects with the same user name and password values.
    /// </summary>
    private static readonly NetworkCredential DefaultCredential = new NetworkCredential("admin", "12345");

    /// <summary>
    /// Type GUIDs are kept as strings and parsed where needed. They must stay distinct:
    /// Dictionary.Add throws on a duplicate key, which would fail the static constructor and leave
    /// the whole class unusable.
    /// </summary>
    private const string Ds2SeriesTypeId = "D2FF6DE8-2F64-412C-AEDB-A058F1A47BB5";
    private const string SpeedDomeTypeId = "218278B9-E015-44E0-B795-DF43ABF61D96";
    private const string VideoServerTypeId = "C8D61545-C1EA-4699-A2E2-B1ECB4757FC7";
    private const string NvrTypeId = "8509D0DB-88A4-4856-BD0F-99F2DD5CA1D8";
    private const string PanoramicCameraTypeId = "F88478AA-1558-46BF-9A9C-0147E5DD3702";
    private const string DvrTypeId = "FC795691-9846-4E37-AFE2-7430C2480430";
    private const string DsSeriesTypeId = "16B84238-E9EB-4A7E-BB21-BDEE7D819DDC";
    private const string IdsTcmTypeId = "E9B8F84D-1289-473F-8FC8-DCFEE4E29DA1";

    /// <summary>
    /// Used both as the plugin Name and as the brand of every registered type.
    /// </summary>
    private const string BrandName = "VeldeDor";

    /// <summary>
    /// Maps each type GUID to its model label. It is filled only by the static constructor and read
    /// by every Register method, whose indexer throws KeyNotFoundException for a GUID that was
    /// never added.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Runs once, before the first instance or static access, so the global model registration does
    /// not repeat when Initialize is called again.
    /// </summary>
    static VeldedorPlugin()
    {
        ModelNames.Add(new Guid(Ds2SeriesTypeId), "DS-2xxxxxx, DS-N2xx");
        ModelNames.Add(new Guid(SpeedDomeTypeId), "DS-2DF5284-A, DS-2DF1-514,572");
        ModelNames.Add(new Guid(VideoServerTypeId), "DS-6701HWI");
        ModelNames.Add(new Guid(NvrTypeId), "DS-N104P");
        ModelNames.Add(new Guid(PanoramicCameraTypeId), "DS-2CD636F-IVS");
        ModelNames.Add(new Guid(DvrTypeId), "HTVR-xxxxLT");
        ModelNames.Add(new Guid(DsSeriesTypeId), "DS-Series");
        ModelNames.Add(new Guid(IdsTcmTypeId), "iDS-TCMxxx");
        
        // Dictionary enumeration order is not guaranteed, so the order in which models reach
        // DeviceTypeRegistry should not be relied on.
        foreach (Guid typeId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(typeId, ModelNames[typeId]);
        }
    }

    /// <summary>
    /// Registers through CameraRegistrar rather than DevType_RegInfo: a discovery kit with three
    /// finders, plus six extra type GUIDs passed with the main one.
    /// </summary>
    private void RegisterDs2Series(IPluginHost host)
    {
        Guid typeId = new Guid(Ds2SeriesTypeId);

        DiscoveryKit discoveryKit = new DiscoveryKit();
        // Each finder gets its own verificator instance. All of them share the same two Regex
        // objects, the broad vendor-or-model test and the narrow DS model test.
        discoveryKit.AddTools(new UpnpFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, _vendorOrModelRegex, _dsModelRegex, RegexVerificationFlags.ExcludeFromInnerGroup));
        discoveryKit.AddTools(new BonjourFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, _vendorOrModelRegex, _dsModelRegex, RegexVerificationFlags.ExcludeFromInnerGroup));
        discoveryKit.AddTools(new OnvifDeviceFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, _vendorOrModelRegex, _dsModelRegex, RegexVerificationFlags.ExcludeFromInnerGroup));

        // Credential the discovery kit carries for authenticating to devices it finds.
        discoveryKit.AuthInformation = new NetworkCredential("admin", "12345");

        // Six further GUIDs handed to CameraRegistrar together with typeId. None of them appears
        // in ModelNames.
        Guid[] alternativeTypeIds = new Guid[]
        {
            Guid.Parse("F1B8B1F3-CD9C-41F4-8653-36E009C913C6"),
            Guid.Parse("6CCA814B-4DF3-48A8-9EB6-964F43E2061D"),
            Guid.Parse("87B5805E-F5DD-4C78-BFF5-AAABD79295D8"),
            Guid.Parse("E5B9916C-1BA9-4AB7-8434-B9AAD7F2FC8A"),
            Guid.Parse("F10234BA-02F1-408B-B1AF-A7D81EB2BA05"),
            Guid.Parse("A9FBCE63-9B3E-4E32-8A26-150CCB08494B")
        };

        CameraRegistrar.RegisterCameraDevice(
            host, 
            typeId, 
            BrandName,
            ModelNames[typeId],
            discoveryKit, 
            alternativeTypeIds
        );
    }

    /// <summary>
    /// Builds a new kit on every call and serves as the GetDiscoveryKit delegate for the iDS-TCM
    /// type. It has the same three finders as CreateDsDiscoveryKit, but the narrow test is the
    /// iDS-TCM regex.
    /// </summary>
    private DiscoveryKit CreateIdsTcmDiscoveryKit()
    {
        DiscoveryKit discoveryKit = new DiscoveryKit();
        discoveryKit.AddTools(
            new UpnpFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, 
                _vendorOrModelRegex, 
                _idsTcmModelRegex,
                RegexVerificationFlags.ExcludeFromInnerGroup)
        );
        discoveryKit.AddTools(
            new BonjourFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, 
                _vendorOrModelRegex, 
                _idsTcmModelRegex,
                RegexVerificationFlags.ExcludeFromInnerGroup)
        );
        discoveryKit.AddTools(
            new OnvifDeviceFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, 
                _vendorOrModelRegex, 
                _idsTcmModelRegex,
                RegexVerificationFlags.ExcludeFromInnerGroup)
        );
        // Set after the tools are added, so the kit that comes back always carries the credential.
        discoveryKit.AuthInformation = new NetworkCredential("admin", "12345");

        return discoveryKit;
    }

    /// <summary>
    /// Builds a new kit on every call, used as the panoramic camera's GetDiscoveryKit. It has the
    /// same shape as the kit built inline in RegisterDs2Series.
    /// </summary>
    private DiscoveryKit CreateDsDiscoveryKit()
    {
        DiscoveryKit discoveryKit = new DiscoveryKit();
        discoveryKit.AddTools(
            new UpnpFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, 
                _vendorOrModelRegex, 
                _dsModelRegex, 
                RegexVerificationFlags.ExcludeFromInnerGroup)
        );
        discoveryKit.AddTools(
            new BonjourFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, 
                _vendorOrModelRegex, 
                _dsModelRegex, 
                RegexVerificationFlags.ExcludeFromInnerGroup)
        );
        discoveryKit.AddTools(
            new OnvifDeviceFinder(),
            new PriorityDeviceVerificator(
                VeldedorPriority.Genuine, 
                _vendorOrModelRegex, 
                _dsModelRegex, 
                RegexVerificationFlags.ExcludeFromInnerGroup)
            );
        discoveryKit.AuthInformation = new NetworkCredential("admin", "12345");

        return discoveryKit;
    }

    /// <summary>
    /// No GetDiscoveryKit is set for this type, so no discovery tools are supplied here.
    /// </summary>
    private void RegisterVideoServer(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(VideoServerTypeId)
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities =
            DevType_Capabilities.PTZ |
            DevType_Capabilities.RtspHttpStreams |
            DevType_Capabilities.HttpClient;
        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // Runs per connection. Example: with two substream parameter sets, slots A and B both use
        // VideoServerStreamProvider; with zero, one or three sets the equality test fails and only
        // A is filled.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            service.PtzController = new PsiaPtzController(conParam);

            service.StreamProviderTypes[ChannelStreamTypes.A] = typeof(VideoServerStreamProvider);
            if (subParams.Length == 2)
            {
                service.StreamProviderTypes[ChannelStreamTypes.B] = typeof(VideoServerStreamProvider);
            }

            return service;
        };
        host.RegisterDevType(regInfo);

        // Three formats are registered, each claiming slots A and B. Slot B only gets a provider
        // when the connection has two substream sets.
        MediaStream_RegInfo h264Stream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(VideoServerTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP_HTTP
        };
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.A | ChannelStreamTypes.B;
        host.RegisterMediaStreamInfo(h264Stream);

        MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(VideoServerTypeId),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.RTSP_HTTP
        };
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.A | ChannelStreamTypes.B;
        host.RegisterMediaStreamInfo(mpeg4Stream);

        MediaStream_RegInfo mjpegStream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(VideoServerTypeId),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.RTSP_HTTP
        };
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.A | ChannelStreamTypes.B;
        host.RegisterMediaStreamInfo(mjpegStream);
    }

    /// <summary>
    /// Static, and built on a single-finder OnvifDiscoveryKit with RegexVerificationFlags.None,
    /// unlike the three-finder kits that use ExcludeFromInnerGroup.
    /// </summary>
    private static void RegisterDsSeries(IPluginHost host)
    {
        var typeId = new Guid(DsSeriesTypeId);
        // The NVR GUID has its own ModelNames entry but no Register method of its own; it reaches
        // the host only as an alternative id of the DS series.
        Guid[] alternativeTypeIds = new[]
        {
            new Guid(NvrTypeId)
        };

        var discoveryKit = new OnvifDiscoveryKit(VendorRegex, NvrModelRegex, DefaultCredential, RegexVerificationFlags.None);
        DeviceTypeRegistration.RegisterDeviceType(
            host,
            typeId,
            BrandName,
            ModelNames[typeId],
            discoveryKit,
            alternativeTypeIds);
    }

    /// <summary>
    /// Static and without a discovery kit. Archive, multichannel and two-way sound capabilities are
    /// declared here, and the storage type is External.
    /// </summary>
    private static void RegisterDvr(IPluginHost host)
    {
        var typeId = new Guid(DvrTypeId);
        var regInfo = new DevType_RegInfo { DeviceTypeGuid = typeId };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities =
            DevType_Capabilities.UserAuthentication |
            DevType_Capabilities.ManageSoundInput |
            DevType_Capabilities.ManageSoundOutput |
            DevType_Capabilities.HwArchive |
            DevType_Capabilities.MultiChannel |
            DevType_Capabilities.ArchiveDownload |
            DevType_Capabilities.RtspHttpStreams;

        regInfo.StorageType = DeviceStorageType.External;
        regInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        // Each call builds a new TwoWayAudioChannel for the given connection and asks it for its
        // codec. SupportedOutputSoundCodec above stays a fixed DynamicOutputSoundCodec.
        regInfo.GetOutputSoundCodec = conParam => new TwoWayAudioChannel(conParam).GetOutputSoundCodec();

        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        // Slots H, F, G, A and C are always filled. B and D are added only when exactly two
        // substream sets are passed, mirroring the pairing of A with C.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams) {
                ArchiveProvider = new ArchiveFragmentProvider(conParam)
            };

            service.StreamProviderTypes[ChannelStreamTypes.H] = typeof(ForwardArchiveStream);
            service.StreamProviderTypes[ChannelStreamTypes.F] = typeof(AlertStreamFrameProvider);
            service.StreamProviderTypes[ChannelStreamTypes.G] = typeof(MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream);
            service.StreamProviderTypes[ChannelStreamTypes.A] = typeof(ChannelCountAwareProvider);
            service.StreamProviderTypes[ChannelStreamTypes.C] = typeof(ChannelCountAwareProvider);
            if (subParams.Length == 2)
            {
                service.StreamProviderTypes[ChannelStreamTypes.B] = typeof(ChannelCountAwareProvider);
                service.StreamProviderTypes[ChannelStreamTypes.D] = typeof(ChannelCountAwareProvider);
            }

            return service;
        };
        host.RegisterDevType(regInfo);

        // Registers H.264 and H.265 in one call. Both formats get one capabilities object listing
        // every slot that the lambda above can fill.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            host,
            typeId,
            new[] {
                    VideoStreamFormats.H264, VideoStreamFormats.H265
            },
            NetworkConnectionTypes.RTSP_HTTP,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.A | ChannelStreamTypes.B | ChannelStreamTypes.C |
                    ChannelStreamTypes.D | ChannelStreamTypes.F | ChannelStreamTypes.G | ChannelStreamTypes.H
            });
    }

    /// <summary>
    /// Discovery uses CreateDsDiscoveryKit through a method-group delegate, so each invocation
    /// yields a new kit.
    /// </summary>
    private void RegisterPanoramicCamera(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(PanoramicCameraTypeId),
            GetDiscoveryKit = CreateDsDiscoveryKit
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.ArchivePlaybackSpeeds = PsiaArchiveStream.DefaultSpeeds;
        regInfo.Capabilities =
            DevType_Capabilities.PTZ |
            DevType_Capabilities.UserAuthentication |
            DevType_Capabilities.HwArchive |
            DevType_Capabilities.ManageSoundInput |
            DevType_Capabilities.ManageSoundOutput |
            DevType_Capabilities.PlaybackScale |
            DevType_Capabilities.HttpClient;

        regInfo.StorageType = DeviceStorageType.Internal;
        // Declares a single panoramic mode, built with area number 1.
        regInfo.PanoramicModes = new PanoramicMode[] { new PanoramicModeAreaNumber(1) };
        regInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        regInfo.GetOutputSoundCodec = conParam => new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();

        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams)
            {
                PtzController = new VeldedorPtzController(conParam),
                AlarmSource = new PsiaIoPortControl(conParam)
            };
            
            service.StreamProviderTypes[ChannelStreamTypes.G] = typeof(MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream);
            service.StreamProviderTypes[ChannelStreamTypes.E] = typeof(VeldedorAudioSubStream);
            service.StreamProviderTypes[ChannelStreamTypes.F] = typeof(AlertStreamFrameProvider);
            service.StreamProviderTypes[ChannelStreamTypes.A] = typeof(VeldedorStreamProvider);
            service.StreamProviderTypes[ChannelStreamTypes.C] = typeof(VeldedorStreamProvider);
            // The archive provider is built with two null arguments. Archive playback goes through
            // slot H with VeldedorArchiveStream.
            service.ArchiveProvider = new ArchiveFragmentProvider3(conParam, null, null);
            service.StreamProviderTypes[ChannelStreamTypes.H] = typeof(VeldedorArchiveStream);

            return service;
        };
        host.RegisterDevType(regInfo);

        MediaStream_RegInfo h264Stream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PanoramicCameraTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP_HTTP
        };
        // Only H.264 is registered, with exactly the slots the lambda fills (A, C, E, F, G, H); B
        // and D are not offered for this type.
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.A | ChannelStreamTypes.C | ChannelStreamTypes.E | ChannelStreamTypes.F | ChannelStreamTypes.G | ChannelStreamTypes.H;
        host.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// The discovery kit is built inline on each GetDiscoveryKit call, with a new vendor regex and
    /// credential. Passing null as the narrow test leaves the model check to OnvifDiscoveryKit.
    /// </summary>
    private void RegisterSpeedDome(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(SpeedDomeTypeId),
            GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(@"Hik\s*-?\s*Vision", RegexOptions.IgnoreCase), null, new NetworkCredential("admin", "12345"), RegexVerificationFlags.None),
            DeviceAlternativeGuids = new Guid[] { Guid.Parse("EF947A15-7E65-487A-A84F-509106D82D83") }
        };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities =
            DevType_Capabilities.UserAuthentication |
            DevType_Capabilities.PTZ |
            DevType_Capabilities.RtspHttpStreams |
            DevType_Capabilities.HttpClient;
        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            service.PtzController = new PtzUrlTemplates(conParam);
            service.StreamProviderTypes[ChannelStreamTypes.A] = typeof(PsiaStreamProvider);
            service.StreamProviderTypes[ChannelStreamTypes.C] = typeof(PsiaStreamProvider);

            // Same rule as the other types: slots B and D get providers only when exactly two
            // substream sets are passed.
            if (subParams.Length == 2)
            {
                service.StreamProviderTypes[ChannelStreamTypes.B] = typeof(PsiaStreamProvider);
                service.StreamProviderTypes[ChannelStreamTypes.D] = typeof(PsiaStreamProvider);
            }

            return service;

        };
        host.RegisterDevType(regInfo);

        MediaStream_RegInfo mjpegStream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(SpeedDomeTypeId),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.RTSP_HTTP
        };
        // MJPEG claims only slots B and D, while MPEG-4 and H.264 below claim A to D.
        mjpegStream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.B | ChannelStreamTypes.D;
        mjpegStream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStream);

        MediaStream_RegInfo mpeg4Stream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(SpeedDomeTypeId),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.RTSP_HTTP
        };
        mpeg4Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.A | ChannelStreamTypes.B | ChannelStreamTypes.C | ChannelStreamTypes.D;
        mpeg4Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mpeg4Stream);

        MediaStream_RegInfo h264Stream = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(SpeedDomeTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP_HTTP
        };
        h264Stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.A | ChannelStreamTypes.B | ChannelStreamTypes.C | ChannelStreamTypes.D;
        h264Stream.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264Stream.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264Stream);
    }

    /// <summary>
    /// Builds one factory per call. The same AnalystDescriptor goes into
    /// CameraBuiltInAnalystDescriptions and is also used inside the factory, so the analyst Id in
    /// each service matches the registered description.
    /// </summary>
    public void RegisterCameraSeries(IPluginHost host)
    {
        var factory = new CameraServiceFactory();
        factory.AnalystDescription = new AnalystDescriptor();

        var typeId = new Guid(IdsTcmTypeId);
        // Built entirely in one initializer. GetDiscoveryKit and GetCameraService are method
        // groups, so each call creates a new kit or service.
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = typeId,
            GetDiscoveryKit = CreateIdsTcmDiscoveryKit,
            DevTypeModelName = ModelNames[typeId],
            DevTypeBrandName = BrandName,

            Capabilities = DevType_Capabilities.HttpClient | DevType_Capabilities.RtspHttpStreams | DevType_Capabilities.UserAuthentication,

            CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[] { factory.AnalystDescription },
            StorageType = DeviceStorageType.Internal,
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor },
            GetCameraService = factory.CreateCameraService
        };
        

        host.RegisterDevType(regInfo);

        // Registers MJPEG, H.264 and H.265 with one shared capabilities object covering slots A to
        // D.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(
            host,
            typeId,
            new[] {
                    VideoStreamFormats.MJpeg, VideoStreamFormats.H264, VideoStreamFormats.H265
            },
             NetworkConnectionTypes.RTSP_HTTP,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.A | ChannelStreamTypes.B | ChannelStreamTypes.C | ChannelStreamTypes.D
            });
    }

    /// <summary>
    /// Holds the analyst descriptor so that CreateCameraService, passed as the GetCameraService
    /// delegate, can key its analyst provider by the descriptor's Id.
    /// </summary>
    sealed class CameraServiceFactory
    {
        /// <summary>
        /// Must be assigned before CreateCameraService runs, because that method reads its Id.
        /// RegisterCameraSeries assigns it right after constructing the factory.
        /// </summary>
        public AnalystDescriptor AnalystDescription;

        /// <summary>
        /// Fills slots A and C, adds B and D when exactly two substream sets are given, then maps
        /// the analyst Id to PlateSubStreamProvider.
        /// </summary>
        internal ICameraServiceProvider CreateCameraService(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[ChannelStreamTypes.A] = typeof(SoundSubStreamProvider);
            service.StreamProviderTypes[ChannelStreamTypes.C] = typeof(SoundSubStreamProvider);

            if (subParams.Length == 2)
            {
                service.StreamProviderTypes[ChannelStreamTypes.B] = typeof(SoundSubStreamProvider);
                service.StreamProviderTypes[ChannelStreamTypes.D] = typeof(SoundSubStreamProvider);
            }

            // Keyed by the same descriptor instance that was registered with the host, so the host
            // can look up this provider type by the analyst Id.
            service.AnalystProviderTypes[AnalystDescription.Id] = typeof(PlateSubStreamProvider);

            return service;
        }
    }
}
