/*
 * Registers a set of camera, NVR and DVR device types with the plugin host and keeps their display
 * names in one static GUID-to-name table. The static constructor fills that table and passes each
 * pair to DeviceTypeRegistry. Initialize then calls one Register method per type, and every one of
 * them reads its model name back from the table. Most of these methods fill a DevType_RegInfo,
 * attach a factory that builds a CameraService and maps channel stream kinds to provider types
 * from the sub-stream list, call host.RegisterDevType, then register one media-stream description
 * per video format. The using aliases above give several names to one class: PlaybackSubStream,
 * ArchivePlaybackProvider2, ArchiveFragmentReader4 and ArchiveSubStream all resolve to
 * IsapiArchiveStream. Changing an alias target therefore changes every registration that uses any
 * of its names.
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
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using UnicastRtspStream = RtspLiveStream3;
using LtvNvr6RtspStream = LtvStreamProvider;
using RtspStreamProvider = LtvHSeriesRtspStream;
using SSeriesRtspStream = SoundSubStreamProvider;
using LtvLSeriesStream = LtvStreamProvider;
using DvrRtspStream = SoundSubStreamProvider;
using DvrVideoStreamProvider = RtspLiveStream2;
using HardDiskStatusProvider = AlarmFrameProvider;
using Ltv_Nvr_Pro_Series_DetectionSubstream = AlarmFrameProvider;
using Ltv_Nvr_Pro_Series_IOSubstream = AlarmFrameProvider;
using Ltv_TSeries_DetectionSubStream = OnvifLiveStream;
using LtvLSeriesAlarmSubStream = OnvifAlarmStream;
using PlaybackSubStream = IsapiArchiveStream;
using ArchivePlaybackProvider2 = IsapiArchiveStream;
using ArchiveFragmentReader4 = IsapiArchiveStream;
using ArchiveSubStream = IsapiArchiveStream;
using ArchiveFragmentsProvider = ArchiveFragmentProvider3;
using PlaybackArchiveSource = ArchiveFragmentProvider3;
using ArchiveFragmentProvider9 = ArchiveFragmentProvider3;
using PsiaPtzController = PsiaPtzControl;
using NvrPtzController = PsiaPtzControl;
using VeldedorPtzController = PsiaPtzControl;
using IoPortController = AlarmPortDigitalOutputs;
using HttpDeviceFinder = LtvDeviceFinder;
using NvrPriorityVerificator = EnumPriorityVerificator;
using VerificationStrategyBase = EnumPriorityVerificator;
using UdpSoundStreamProvider = UdpAudioUplink;

public partial class LtvCameraPlugin : IPlugin
{
    /// <summary>
    /// Runs once, before the first instance is created or a static member is touched, so ModelNames
    /// is complete before Initialize reaches any Register method. A duplicate GUID passed to
    /// Dictionary.Add would throw ArgumentException, which surfaces as TypeInitializationException
    /// and leaves the whole plugin type unusable.
    /// </summary>
    static LtvCameraPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(NvrProSeriesTypeId), "LTV-NVR-Pro_Series");
        ModelNames.Add(new Guid(NvrBSeriesTypeId), "LTV-NVR-B_Series");
        ModelNames.Add(new Guid(NvrESeriesTypeId), "LTV-NVR-E_Series");
        ModelNames.Add(new Guid(NvrMSeriesTypeId), "LTV-NVR-M_Series");

        ModelNames.Add(new Guid(NvrRnmTypeId), "LTV-NVR-RNM-xxx");
        ModelNames.Add(new Guid(RneTypeId), "LTV-RNE-xxx-02");

        ModelNames.Add(new Guid(DvrHvV1TypeId), "LTV-DVR-HV(v.1)");
        ModelNames.Add(new Guid(DvrHvV2TypeId), "LTV-DVR-HV(v.2)");

        ModelNames.Add(new Guid(ProSeriesTypeId), "LTV-Pro_Series");
        ModelNames.Add(new Guid(BSeriesTypeId), "LTV-B_Series");
        ModelNames.Add(new Guid(ESeriesTypeId), "LTV-E_Series");
        ModelNames.Add(new Guid(TSeriesTypeId), "LTV-T_Series");
        ModelNames.Add(new Guid(SSeriesTypeId), "LTV-S_Series");
        ModelNames.Add(new Guid(MSeriesTypeId), "LTV-M_Series");

        ModelNames.Add(new Guid(Icdm2TypeId), "ICDM2-623L,723L-F4");

        ModelNames.Add(new Guid(LSeriesTypeId), "LTV-L_Series");
        ModelNames.Add(new Guid(RtmGtvrTypeId), "LTV-RTM/GTVR_Series, RTP xxx-02");

        ModelNames.Add(new Guid(Rtm082TypeId), "LTV-RTM-082-00");

        ModelNames.Add(new Guid(T2SeriesTypeId), "LTV-U_Series/T2_Series");

        ModelNames.Add(new Guid(Ltv1Rn3RnTypeId), "LTV-1RN/3RN");
        ModelNames.Add(new Guid(Ltv1Cn3CnTypeId), "LTV-1CN/3CN");

        // Each pair is also handed to DeviceTypeRegistry, so the names registered there are the
        // same strings later copied into each DevType_RegInfo. NvrH2TypeId and VzmTypeId are not
        // added here; they appear only as alternative GUIDs of the Pro series.
        foreach (Guid guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }


    /// <summary>
    /// Used as the brand name in every registration below and returned by the Name property.
    /// </summary>
    private const string BrandName = "LTV";
    /// <summary>
    /// Each type-id string is parsed with new Guid wherever it is needed, so a malformed constant
    /// throws FormatException at that point. The static constructor parses every constant it lists
    /// first, so an error in one of those shows up when the type is initialised.
    /// </summary>
    private const string DvrHvV1TypeId = "D134FB70-48C7-45E7-9C00-0C3F09D263E1";
    private const string DvrHvV2TypeId = "7115FB0D-95E1-41E4-A001-5B28E11CD7C4";
    private const string BSeriesTypeId = "975EB2D1-7310-40DA-9880-CC566292512E";
    private const string ProSeriesTypeId = "2E8EE912-12F6-4CF3-8145-1DCC47D78D38";
    /// <summary>
    /// This GUID has no model entry of its own in this class; it is used, together with VzmTypeId,
    /// only as an alternative GUID in RegisterProSeries.
    /// </summary>
    private const string NvrH2TypeId = "56FC4A73-18A6-4B28-B6F4-588EF963101C";
    private const string NvrProSeriesTypeId = "63CEC9A4-36F3-4FC2-9619-601A4B91CBEE";
    private const string NvrBSeriesTypeId = "35961E6C-FFEA-4AD8-93C5-00B7A378A262";

    private const string VzmTypeId = "E5C0D569-FEB9-4EF1-91FC-8E47F6145CB8";
    private const string Icdm2TypeId = "3174253F-C579-4B9D-A5BC-FE44D9D6EE06";

    private const string ESeriesTypeId = "702C805C-7202-45CB-9A9B-34D7D7C657EC";
    private const string TSeriesTypeId = "EE9B2020-0685-4EBF-A6F4-30E8129EF9D5";
    private const string SSeriesTypeId = "F3C9ECE5-43BF-4601-B294-948B811FC964";
    private const string NvrESeriesTypeId = "6AD9A618-FAF4-4E63-B55C-B03CDC1751DD";
    private const string MSeriesTypeId = "F186D3D5-56F1-4F44-A2A2-8D4A981394F2";

    private const string NvrRnmTypeId = "482BDAA5-5BEB-475D-ACEA-1A9F41BD2E04";
    private const string NvrMSeriesTypeId = "4AEA0EB1-7A39-4480-B0EE-019F571BE290";
    private const string LSeriesTypeId = "D2E39D86-E597-496F-A127-AB15D3CC91D0";
    private const string RtmGtvrTypeId = "56D85A85-6E77-41CF-B6DC-A2299EEBB5FC";
    private const string RneTypeId = "A7739FC3-E09C-497D-A1AF-75ECDC53DB6D";
    private const string Rtm082TypeId = "BD78B69E-CA2B-4D13-BCB3-46CAE29DABB8";
    private const string T2SeriesTypeId = "E5665E61-6CE2-461D-A47B-5883DA94004D";
    private const string Ltv1Rn3RnTypeId = "8ADA93DB-AE02-4969-A541-F50FBDA8CEF3";
    private const string Ltv1Cn3CnTypeId = "047E5B4C-F2C6-4E2B-852E-7EA807692F7F";

    /// <summary>
    /// Keyed by parsed GUID. Every Register method indexes it directly, so a GUID without an entry
    /// throws KeyNotFoundException; a new device type needs its pair added in the static
    /// constructor first.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Passed, together with SoundTimeOut, only to the G711U codec of the B series; 8000 is the
    /// standard G.711 sample rate.
    /// </summary>
    private const int SoundFrequency = 8000;
    private const int SoundTimeOut = 1000;
    /// <summary>
    /// Case-insensitive brand pattern used only by the L-series ONVIF verificator. The M series
    /// uses the culture-invariant twin declared below.
    /// </summary>
    private readonly Regex ltvTypeRegex = new Regex("LTV",
        RegexOptions.IgnoreCase);
    private readonly Regex ltvTypeRegexInvariant = new Regex("LTV",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Requires at least one whitespace character between the two words, so a model such as "LTV
    /// CNM-100" matches but "LTV-CNM-100" does not.
    /// </summary>
    private readonly Regex ltvCnmModelRegex = new Regex("LTV\\s+CNM",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// The dashes are literal and exactly four digits are required, so "LTV-IWCDM1-S1234L-F4"
    /// matches and "LTV-IWCDM1-S123L-F4" does not. The pattern has no anchors, so surrounding text
    /// does not prevent a match.
    /// </summary>
    private readonly Regex iwcdmModelRegex = new Regex("LTV-IWCDM1-S\\d{4}L-F4", RegexOptions.IgnoreCase);
    /// <summary>
    /// An unanchored alternation, so any text that contains one of the four words in any case
    /// matches; for example, a type string "Generic ONVIF Device" matches through "onvif". Both
    /// T-series verificators share this instance.
    /// </summary>
    private readonly Regex upnpTypeRegex = new Regex("luis|ltv|ipcam|onvif",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Trace with "LTV ICDM3-T123": "LTV" matches, the space matches (\s|\S), "ICDM3" matches the
    /// family group, "-" matches \S, the optional (T|TM) takes "T", and \d+ takes "123". The
    /// optional LH or H suffix would follow the digits. The lazy CNT.*? lets CNT models carry extra
    /// text before the separator.
    /// </summary>
    private readonly Regex ltvModelRegex = new Regex("LTV(\\s|\\S)(ICDM3|ISDN|CNT.*?)\\S(T|TM)?(\\d+(LH|H)?)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    #region Интерфейс IPlugin

    /// <summary>
    /// Parses the same constant on each read, so every call returns an equal Guid. IPlugin.Id
    /// forwards to this property.
    /// </summary>
    public Guid PluginId
    {
        get { return new Guid("E791A2EE-9B04-4793-BC40-C9547FF93FF8"); }
    }

    Guid IPlugin.Id
    {
        get { return this.PluginId; }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    /// <summary>
    /// The host's camera log manager is assigned before any registration runs. The Register calls
    /// below are independent of each other, and none reads another's result; their order only fixes
    /// the order in which the host receives the types.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDvrHvV1(host);
        RegisterBSeries(host);
        RegisterESeries(host);
        RegisterDvrHvV2(host);
        RegisterNvrProSeries(host);
        RegisterNvrBSeries(host);
        RegisterProSeries(host);
        RegisterIcdm2(host);
        RegisterSSeries(host);
        RegisterTSeries(host);
        RegisterNvrESeries(host);
        RegisterMSeries(host);
        RegisterNvrMSeries(host);
        RegisterNvrRnm(host);
        RegisterLSeries(host);
        RegisterRtmGtvr(host);
        RegisterRne(host);
        RegisterRtm082(host);
        RegisterT2Series(host);
        RegisterLtv1Rn3Rn(host);
        RegisterLtv1Cn3Cn(host);
    }

    #endregion Интерфейс IPlugin


    /// <summary>
    /// Hands the whole registration to a shared camera registrar with brand, model name and null as
    /// the last argument. RegisterT2Series makes the same call with its own GUID.
    /// </summary>
    private static void RegisterLtv1Cn3Cn(IPluginHost host)
    {
        Guid typeGuid = new Guid(Ltv1Cn3CnTypeId);
        string modelName = ModelNames[typeGuid];
        UniviewDeviceRegistrar.RegisterUniviewCamera(host, typeGuid, BrandName, modelName, null);
    }

    /// <summary>
    /// Hands the whole registration to the NVR registrar; no discovery kit, stream mapping or media
    /// description is set up here.
    /// </summary>
    private static void RegisterLtv1Rn3Rn(IPluginHost host)
    {
        Guid typeGuid = new Guid(Ltv1Rn3RnTypeId);
        string modelName = ModelNames[typeGuid];
        NvrDeviceRegistrar.RegisterNvrDevType(host, typeGuid, BrandName, modelName);
    }

    private void RegisterT2Series(IPluginHost host)
    {
        Guid typeGuid = new Guid(T2SeriesTypeId);
        UniviewDeviceRegistrar.RegisterUniviewCamera(host, typeGuid, BrandName, ModelNames[typeGuid], null);
    }

    /// <summary>
    /// Uses the same helper as RegisterESeries, whose call shows the last two arguments are the
    /// discovery kit and the alternative GUIDs; both are null here.
    /// </summary>
    private static void RegisterNvrRnm(IPluginHost host)
    {
        Guid typeGuid = new Guid(NvrRnmTypeId);
        DeviceTypeRegistration.Register(host, typeGuid, BrandName, ModelNames[typeGuid], null, null);
    }

    /// <summary>
    /// Built directly rather than through a helper: registration info, a camera-service factory
    /// that depends on the sub-stream count, and three media descriptions for H.264, MJPEG and
    /// H.265.
    /// </summary>
    private static void RegisterRtm082(IPluginHost host)
    {
        Guid typeGuid = new Guid(Rtm082TypeId);
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = typeGuid;
        reg.DevTypeBrandName = BrandName;
        reg.DevTypeModelName = ModelNames[typeGuid];
        // The capability set is a raw numeric value cast to the flags enum. RegisterRtmGtvr and
        // RegisterDvrHvV2 use the same value.
        reg.Capabilities = (DevType_Capabilities)90358L;
        reg.ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps;
        reg.StorageType = DeviceStorageType.DVR;
        // Each registration creates its own list, so adding a descriptor to it cannot affect
        // another type's port list.
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);

        // The host calls this with the connection parameters and the array of sub-stream
        // parameters. It returns a new CameraService whose SubStreamTypes map ties each channel
        // stream kind to the provider type used for it.
        reg.GetCameraService = (conParams, subParams) =>
        {
            CameraService cnv = new CameraService(conParams, subParams);
            cnv.PtzController = new StreamProviderFactory(conParams);
            cnv.DigitalOutputsController = new IsapiProtocolInfo(conParams);
            cnv.AnalystControllerSource = new ArchiveFragmentProvider3(conParams, null, null);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(UnicastRtspStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(UnicastRtspStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStreamProvider);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.IsapiAlarmSubstream);

            // Extra streams are mapped only when there are exactly two sub-streams. A single entry
            // leaves ExtraStream unmapped, and three or more also skip this branch, whereas
            // RegisterRtmGtvr tests Length > 1.
            if (subParams.Length == 2)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(UnicastRtspStream);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(UnicastRtspStream);
            }
            return cnv;
        };

        // The device type is registered first; the media descriptions that follow refer to it by
        // the same GUID.
        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = typeGuid;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.StreamFormat = VideoStreamFormats.H264;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = typeGuid;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.StreamFormat = VideoStreamFormats.MJPEG;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = typeGuid;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.StreamFormat = VideoStreamFormats.H265;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO;
        // The H.265 description goes through the registrar helper instead of
        // host.RegisterMediaStreamInfo, as in RegisterRne.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, info);
    }

    private void RegisterRtmGtvr(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        // A factory, so each call creates a new ONVIF kit. The type must contain LTV or ONVIF, and
        // the model pattern needs RTM or GTVR somewhere after LTV: "LTV GTVR-1" matches, "GTVR-1"
        // alone does not. The flag passed is BrandVerificationOnly.
        reg.GetDiscoveryKit = () =>
        {
            return new OnvifDiscoveryKit(new Regex("(LTV|ONVIF)", RegexOptions.IgnoreCase), new Regex("LTV.*(RTM|GTVR)", RegexOptions.IgnoreCase),
                new NetworkCredential("admin", "12345"), RegexVerificationFlags.BrandVerificationOnly);
        };
        reg.DeviceTypeGuid = new Guid(RtmGtvrTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.Capabilities = (DevType_Capabilities)90358L;
        reg.ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps;
        reg.StorageType = DeviceStorageType.DVR;
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);

        // Uses the same controllers and archive stream as RegisterDvrHvV2. The difference is that
        // live streams are mapped here without checking each sub-stream's format.
        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            cnv.AnalystControllerSource = new ArchiveFragmentProvider3(conParam);
            cnv.DigitalOutputsController = new RecordModeController(conParam);
            cnv.PtzController = new PsiaPtzController(conParam);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ForwardArchiveStream);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(UnicastRtspStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(UnicastRtspStream);

            // Any second or later sub-stream adds both extra mappings, and both use the same RTSP
            // provider as the primary stream.
            if (subParams.Length > 1)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(UnicastRtspStream);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(UnicastRtspStream);
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(RtmGtvrTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// A static method with no discovery kit. The speed list holds only 1.0, so archive playback is
    /// offered at normal speed only.
    /// </summary>
    private static void RegisterRne(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(RneTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.Capabilities = (DevType_Capabilities)65750L;
        reg.StorageType = DeviceStorageType.DVR;
        reg.ArchivePlaybackSpeeds = new double[] { 1.0 };
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            // The archive source here is ArchiveFragmentProxy. The live, preview and extra kinds
            // all use NvrLiveSubStream.
            cnv.AnalystControllerSource = new ArchiveFragmentProxy(conParam);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(NvrLiveSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(NvrLiveSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveMainStream);

            if (subParams.Length == 2)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(NvrLiveSubStream);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(NvrLiveSubStream);
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = reg.DeviceTypeGuid;
        info.StreamFormat = VideoStreamFormats.H264;
        // The connection type is a raw enum value. These two descriptions are the only ones in the
        // class that list PrimaryArchive among the supported stream types.
        info.ConnectionType = (NetworkConnectionTypes)2;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.PrimaryArchive;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = reg.DeviceTypeGuid;
        info.StreamFormat = VideoStreamFormats.H265;
        info.ConnectionType = (NetworkConnectionTypes)2;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.PrimaryArchive;
        MediaStreamRegistrar.RegisterIfKnownFormat(host, info);
    }

    /// <summary>
    /// Recorder registration with PTZ, digital outputs, alarm IO, motion events and a dynamic
    /// archive source. Only an H.264 description is registered.
    /// </summary>
    private void RegisterNvrMSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(NvrMSeriesTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps;
        reg.Capabilities = (DevType_Capabilities)606390L;
        reg.StorageType = DeviceStorageType.DVR;
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            // NvrPtzController is an alias for PsiaPtzControl, the same class that RegisterRtmGtvr
            // and RegisterDvrHvV2 reach through PsiaPtzController.
            cnv.PtzController = new NvrPtzController(conParam);
            cnv.DigitalOutputsController = new PsiaIoPortControl(conParam);
            cnv.AnalystControllerSource = new DynamicArchiveFragmentProvider(conParam);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(ChannelStreamProvider);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(ChannelStreamProvider);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveChannelStreamProvider);

            if (subParams.Length == 2)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(ChannelStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(ChannelStreamProvider);
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(NvrMSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// Capabilities are built from named flags rather than a raw value. No storage type or playback
    /// speeds are set, and the factory below maps no archive kind.
    /// </summary>
    private void RegisterLSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(LSeriesTypeId);
        // A method-group assignment binds the delegate to this instance, so the kit it builds uses
        // this plugin's ltvTypeRegex field.
        reg.GetDiscoveryKit = GetLSeriesDiscoveryKit;
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts;

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            // Motion events come from OnvifAlarmStream through the LtvLSeriesAlarmSubStream alias,
            // while every video kind uses LtvStreamProvider.
            cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(LtvLSeriesAlarmSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(LtvLSeriesStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(LtvLSeriesStream);

            if (subParams.Length == 2)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(LtvLSeriesStream);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(LtvLSeriesStream);
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        // Three formats are registered with identical stream lists, so the choice of provider does
        // not depend on the codec.
        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(LSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MJPEG;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(LSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MPEG4;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(LSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// This type supports two-way audio. SupportedOutputSoundCodec holds a DynamicOutputSoundCodec,
    /// and GetOutputSoundCodec builds a new IsapiTwoWayAudioChannel on each call and returns the
    /// codec that the channel reports for that connection.
    /// </summary>
    private void RegisterMSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(MSeriesTypeId);
        reg.GetDiscoveryKit = GetMSeriesDiscoveryKit;
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps;
        reg.Capabilities = (DevType_Capabilities)4808725L;
        // The storage type is a raw enum value here, not DeviceStorageType.DVR.
        reg.StorageType = (DeviceStorageType)1;
        reg.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        reg.GetOutputSoundCodec = (conParam) =>
        {
            return new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
        };
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            cnv.PtzController = new VeldedorPtzController(conParam);
            cnv.DigitalOutputsController = new PsiaIoPortControl(conParam);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(VeldedorAudioSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);
            cnv.AnalystControllerSource = new ArchiveFragmentProvider3(conParam, null, null);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(IsapiArchiveStream);

            // Unlike the other factories, this one builds its mappings from each sub-stream's own
            // StreamType: both its primary and its secondary channel kind point to
            // SoundSubStreamProvider. If two sub-streams share a StreamType, the same keys are
            // written twice with the same value. An empty array leaves only the fixed entries set
            // before the loop.
            foreach (SubStreamParameters subParam in subParams)
            {
                ChannelStreamTypes streamType = StreamTypeExtensions.ToPrimaryChannelType(subParam.StreamType);
                ChannelStreamTypes previewType = StreamTypeExtensions.ToSecondaryChannelType(subParam.StreamType);
                cnv.SubStreamTypes[streamType] = typeof(SoundSubStreamProvider);
                cnv.SubStreamTypes[previewType] = typeof(SoundSubStreamProvider);
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(MSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MJPEG;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        // The MJPEG description omits Primary and PrimarySecondary and lists nine kinds. The
        // MPEG-4 and H.264 descriptions list all eleven.
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(MSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MPEG4;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(MSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream;
        host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// Registered with one alternative GUID, a second external port descriptor besides the default
    /// one, and discovery through GetSSeriesDiscoveryKit.
    /// </summary>
    private void RegisterSSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.GetDiscoveryKit = GetSSeriesDiscoveryKit;
        reg.DeviceTypeGuid = new Guid(SSeriesTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.DeviceAlternativeGuids = new Guid[] { Guid.Parse("359948B4-BD96-4784-884C-96CBB5C86286") };
        reg.Capabilities = (DevType_Capabilities)5L;
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);
        // DataPortDescriptor is added after the default descriptor; RegisterTSeries adds the same
        // pair in the same order.
        reg.ExternalNetworkPortDescriptors.Add(DataPortDescriptor);

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            // SSeriesRtspStream is an alias for SoundSubStreamProvider, the same class the M
            // series maps inside its loop.
            cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(SSeriesRtspStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(SSeriesRtspStream);

            if (subParams.Length == 2)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(SSeriesRtspStream);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(SSeriesRtspStream);
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        // H.264 covers primary, extra and motion kinds. MJPEG covers only extra and motion, so an
        // MJPEG primary stream is not advertised.
        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(SSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(SSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MJPEG;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// Builds its discovery kit once, at registration time, rather than through a factory, and
    /// passes it to the NVR registration helper.
    /// </summary>
    private static void RegisterNvrESeries(IPluginHost host)
    {
        Guid typeGuid = new Guid(NvrESeriesTypeId);
        string modelName = ModelNames[typeGuid];

        DiscoveryKit kit = new DiscoveryKit();
        // LtvDeviceFinder and EnumPriorityVerificator (named here NvrPriorityVerificator) form the
        // same pair that RegisterESeries uses under other alias names. Only the priority value
        // differs: LtvNvrESeries here and LtvCamESeries there.
        kit.AddTools(new LtvDeviceFinder(), new NvrPriorityVerificator(MideDor.DevCon.CALLEVEL.Cameras.E_Series_ICDMx_Exxx.Discovery.LtvESeriesPriority.LtvNvrESeries));
        // The default login for discovery; RegisterESeries sets the same one.
        kit.AuthInformation = new NetworkCredential("admin", "123456");

        NvrTypeRegistration.RegisterNvrDevice(host, typeGuid, BrandName, modelName, kit, null);
    }

    private void RegisterTSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.GetDiscoveryKit = GetTSeriesDiscoveryKit;
        reg.DeviceTypeGuid = new Guid(TSeriesTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.ArchivePlaybackSpeeds = ArchiveSubStream.SpeedSteps;
        reg.Capabilities = (DevType_Capabilities)90133L;
        reg.StorageType = (DeviceStorageType)1;
        reg.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        // Looks up the output codec per connection in the same way as the M series.
        reg.GetOutputSoundCodec = (conParam) =>
        {
            return new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
        };
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);
        reg.ExternalNetworkPortDescriptors.Add(DataPortDescriptor);

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            cnv.PtzController = new LtvPtzController(conParam);
            // MdStream and IO both map to OnvifLiveStream through one alias, so motion events and
            // alarm inputs share one provider type.
            cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(Ltv_TSeries_DetectionSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(Ltv_TSeries_DetectionSubStream);
            // Talk-back audio goes through UdpAudioUplink via the UdpSoundStreamProvider alias.
            cnv.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(UdpSoundStreamProvider);
            cnv.AnalystControllerSource = new ArchiveFragmentsProvider3(conParam);
            // ArchiveSubStream resolves to IsapiArchiveStream, so the playback speed steps read
            // above and the archive stream mapped here come from the same class.
            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStream);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspStreamProvider);

            if (subParams.Length == 2)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspStreamProvider);
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(TSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(TSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MJPEG;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// Provider choice in this factory depends on the codec of each sub-stream, not only on how
    /// many there are.
    /// </summary>
    private void RegisterIcdm2(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(Icdm2TypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.GetDiscoveryKit = () =>
        {
            // A new ONVIF kit on each call. The type must contain ITX and the model must contain
            // F4, both case-insensitive, with the verification flag set to All and a default login
            // for probing.
            return new OnvifDiscoveryKit(new Regex("ITX", RegexOptions.IgnoreCase), new Regex("F4", RegexOptions.IgnoreCase),
                new NetworkCredential("ADMIN", "1234"), RegexVerificationFlags.All);
        };
        reg.Capabilities = (DevType_Capabilities)8197L;

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            cnv.PtzController = new BasicPtzController(conParam);

            // subParams[0] is read without a length check, so an empty array throws
            // IndexOutOfRangeException. A first sub-stream in any format other than H.264 or MJPEG
            // leaves Primary and MdStream unmapped. Trace [H.264, MJPEG]: Primary and MdStream get
            // CameraStreamProvider2, and ExtraStream gets BasicCameraStreamProvider.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider2);
                cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(CameraStreamProvider2);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BasicCameraStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(BasicCameraStreamProvider);
            }

            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(BasicCameraStreamProvider);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider2);
                }
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(Icdm2TypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        // No storage, archive or IO entries: both formats list only primary, extra and motion
        // kinds.
        info.ConnectionType = (NetworkConnectionTypes)4;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(Icdm2TypeId);
        info.StreamFormat = VideoStreamFormats.MJPEG;
        info.ConnectionType = (NetworkConnectionTypes)4;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream;
        host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// Two finder and verificator pairs: LtvDeviceFinder with a priority verificator, and a UPnP
    /// finder whose regex verificator needs "tvtupnp" for both type and model, with
    /// BrandVerificationOnly.
    /// </summary>
    private static void RegisterESeries(IPluginHost host)
    {
        Guid typeGuid = new Guid(ESeriesTypeId);
        string modelName = ModelNames[typeGuid];

        DiscoveryKit kit = new DiscoveryKit();
        kit.AddTools(new LtvDeviceFinder(), new VerificationStrategyBase(MideDor.DevCon.CALLEVEL.Cameras.E_Series_ICDMx_Exxx.Discovery.LtvESeriesPriority.LtvCamESeries));
        kit.AddTools(new UpnpFinder(), new RegexVerificator(new Regex("tvtupnp"), new Regex("tvtupnp"), RegexVerificationFlags.BrandVerificationOnly));
        kit.AuthInformation = new NetworkCredential("admin", "123456");

        // The single alternative GUID is passed to the helper along with the kit.
        Guid[] alternativeGuids = new Guid[] { Guid.Parse("A259E899-56F0-42AE-BBDC-00B94A8B8CCB") };
        DeviceTypeRegistration.Register(host, typeGuid, BrandName, modelName, kit, alternativeGuids);
    }

    private void RegisterNvrBSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(NvrBSeriesTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.Capabilities = (DevType_Capabilities)65782L;
        reg.StorageType = DeviceStorageType.DVR;
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(LtvNvr6RtspStream);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(LtvNvr6RtspStream);
            // ArchiveFragmentsProvider is an alias for ArchiveFragmentProvider3, the archive
            // source that RegisterRtmGtvr and RegisterDvrHvV2 use by its real name.
            cnv.AnalystControllerSource = new ArchiveFragmentsProvider(conParam);

            // Primary and preview are mapped only when the first sub-stream is H.264, which
            // matches the single H.264 description below. Any other format leaves them unmapped,
            // while MdStream, IO and PrimaryArchive stay set.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(LtvNvr6RtspStream);
                cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(LtvNvr6RtspStream);
            }

            // Length is tested first, so && short-circuits and subParams[1] is never read on a
            // one-element array.
            if (subParams.Length > 1 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(LtvNvr6RtspStream);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(LtvNvr6RtspStream);
            }

            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchivePlaybackProvider2);
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(NvrBSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = (NetworkConnectionTypes)4;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        // Both parameter arrays have two elements, and neither element is set explicitly.
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(info);
    }

    private void RegisterNvrProSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(NvrProSeriesTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.Capabilities = (DevType_Capabilities)24822L;
        reg.StorageType = DeviceStorageType.DVR;
        // The codec is created with its parameterless constructor, whereas the B series passes
        // SoundFrequency and SoundTimeOut.
        reg.SupportedOutputSoundCodec = new G711UOutputSoundCodec();

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            cnv.DigitalOutputsController = new LiveAlarmController(conParam);
            cnv.PtzController = new BasicPtzController(conParam);
            cnv.AnalystControllerSource = new PlaybackArchiveSource(conParam);
            cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(Ltv_Nvr_Pro_Series_DetectionSubstream);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(Ltv_Nvr_Pro_Series_IOSubstream);

            // AudioDirect is mapped inside the H.264 branch, so a first sub-stream in another
            // format leaves neither video nor audio mapped.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(RtspLiveStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspLiveStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(RtspLiveStreamProvider);
            }

            if (subParams.Length > 1 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspLiveStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspLiveStreamProvider);
            }

            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(PlaybackSubStream);
            return cnv;
        };

        // Settings are pushed only for H.264, through RtspLiveStream2 under the
        // DvrVideoStreamProvider alias. The method returns true for every format, including the
        // formats it skips.
        reg.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.H264)
                DvrVideoStreamProvider.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(NvrProSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(info);
    }

    private void RegisterDvrHvV2(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.GetDiscoveryKit = () =>
        {
            // Matches devices that report a VELDEDOR type with the "LTV-DVR-1671-HV" model, so
            // this clone is claimed by the LTV plugin.
            return new OnvifDiscoveryKit(new Regex("VELDEDOR", RegexOptions.IgnoreCase), new Regex("LTV-DVR-1671-HV", RegexOptions.IgnoreCase),
                new NetworkCredential("admin", "12345"), RegexVerificationFlags.BrandVerificationOnly);
        };
        // The capability value, speed steps, storage type and port list are the same as in
        // RegisterRtm082 and RegisterRtmGtvr.
        reg.DeviceTypeGuid = new Guid(DvrHvV2TypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.Capabilities = (DevType_Capabilities)90358L;
        reg.ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps;
        reg.StorageType = DeviceStorageType.DVR;
        reg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>();
        reg.ExternalNetworkPortDescriptors.Add(NetworkPortCatalog.DefaultPortDescriptor);

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream);
            cnv.AnalystControllerSource = new ArchiveFragmentProvider3(conParam);
            cnv.DigitalOutputsController = new RecordModeController(conParam);
            cnv.PtzController = new PsiaPtzController(conParam);

            // Format checks follow RegisterNvrBSeries: primary only for an H.264 first stream, and
            // extra only for an H.264 second stream. ForwardArchiveStream is mapped regardless of
            // format.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(DvrRtspStream);
                cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(DvrRtspStream);
            }

            if (subParams.Length > 1 && subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(DvrRtspStream);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(DvrRtspStream);
            }

            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ForwardArchiveStream);
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(DvrHvV2TypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.IO;
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(info);
    }

    private void RegisterProSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.GetDiscoveryKit = () =>
        {
            // A new ONVIF kit on each call. The model pattern accepts V3-9, ICDM1, ICDM2 or
            // NCD-2000 anywhere in the text, with BrandVerificationOnly and a default login.
            return new OnvifDiscoveryKit(new Regex("ITX*", RegexOptions.IgnoreCase), new Regex("(V3-9)|(ICDM(1|2))|(NCD-2000)", RegexOptions.IgnoreCase),
                new NetworkCredential("ADMIN", "1234"), RegexVerificationFlags.BrandVerificationOnly);
        };
        reg.DeviceTypeGuid = new Guid(ProSeriesTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.Capabilities = (DevType_Capabilities)24581L;
        reg.SupportedOutputSoundCodec = new G711UOutputSoundCodec();

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            // PTZ uses PtzController8, and digital outputs use AlarmPortDigitalOutputs through the
            // IoPortController alias. IO events use AlarmFrameProvider by its real name.
            cnv.PtzController = new PtzController8(conParam);
            cnv.DigitalOutputsController = new IoPortController(conParam);
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(AlarmFrameProvider);

            // The first sub-stream's codec selects one provider for primary, preview, motion and
            // audio together; only H.264 and MJPEG are handled.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider2);
                cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider2);
                cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(CameraStreamProvider2);
                cnv.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(CameraStreamProvider2);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(BasicCameraStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(BasicCameraStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(BasicCameraStreamProvider);
                cnv.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(BasicCameraStreamProvider);
            }

            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(BasicCameraStreamProvider);
                    cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(BasicCameraStreamProvider);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider2);
                    cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider2);
                }
            }
            return cnv;
        };

        // Calls the provider class that matches the format, the same split GetCameraService uses.
        // Other formats are skipped, and true is still returned.
        reg.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
                BasicCameraStreamProvider.SetCameraSettings(conParams, subParams);
            else if (subParams.StreamFormat == VideoStreamFormats.H264)
                CameraStreamProvider2.SetCameraSettings(conParams, subParams);

            return true;
        };

        // NvrH2TypeId and VzmTypeId are given as alternative GUIDs of this type; neither has an
        // entry of its own in ModelNames.
        reg.DeviceAlternativeGuids = new Guid[]
        {
            new Guid(NvrH2TypeId),
            new Guid(VzmTypeId)
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(ProSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MJPEG;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        // Device parameters hold an explicit raw value in both elements, while the extra-parameter
        // array stays at two unset elements.
        info.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { (DeviceParameters)7L, (DeviceParameters)7L };
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(ProSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = NetworkConnectionTypes.Http | NetworkConnectionTypes.Rtsp;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { (DeviceParameters)7L, (DeviceParameters)7L };
        host.RegisterMediaStreamInfo(info);
    }

    /// <summary>
    /// Only primary video, IO and archive are mapped, whatever the sub-stream count, which matches
    /// the single description below that lists only Primary and IO.
    /// </summary>
    private void RegisterDvrHvV1(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(DvrHvV1TypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.Capabilities = (DevType_Capabilities)210L;
        reg.StorageType = DeviceStorageType.DVR;

        reg.GetCameraService = (conParam, subParams) =>
        {
            CameraService cnv = new CameraService(conParam, subParams);
            cnv.AnalystControllerSource = new ArchiveFragmentProvider9(conParam);
            // IO comes from AlarmFrameProvider through the HardDiskStatusProvider alias, and
            // archive reading goes through IsapiArchiveStream as ArchiveFragmentReader4.
            cnv.SubStreamTypes[ChannelStreamTypes.IO] = typeof(HardDiskStatusProvider);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(DvrVideoStreamProvider);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveFragmentReader4);
            return cnv;
        };

        // Pushes settings only for H.264, through the same RtspLiveStream2 class as the NVR Pro
        // series.
        reg.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.H264)
                DvrVideoStreamProvider.SetCameraSettings(conParams, subParams);

            return true;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(DvrHvV1TypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = (NetworkConnectionTypes)2;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.IO;
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(info);
    }

    private void RegisterBSeries(IPluginHost host)
    {
        DevType_RegInfo reg = new DevType_RegInfo();
        reg.DeviceTypeGuid = new Guid(BSeriesTypeId);
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;
        reg.DevTypeModelName = ModelNames[reg.DeviceTypeGuid];
        reg.DevTypeBrandName = BrandName;

        // The codec is built with SoundFrequency and SoundTimeOut, 8000 and 1000.
        reg.SupportedOutputSoundCodec = new G711UOutputSoundCodec(SoundFrequency, SoundTimeOut);
        reg.Capabilities = (DevType_Capabilities)24837L;

        reg.GetCameraService = (conParams, subParams) =>
        {
            CameraService cnv = new CameraService(conParams, subParams);
            cnv.PtzController = new AvtechPtzController(conParams);
            // This is the only registration in the class that sets a CapabilitiesSource, built
            // from both the connection and the sub-stream parameters.
            cnv.CapabilitiesSource = new DeviceCapabilitiesProvider(conParams, subParams);
            cnv.DigitalOutputsController = new AvtechDigitalOutputs(conParams);
            cnv.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AvtechAudioOutput);
            cnv.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(AvtechRtspStream);
            cnv.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AvtechRtspStream);

            // MdStream is mapped when either sub-stream is MPEG-4 or H.264. [MJPEG, H.264] maps it
            // through the second test, and [MJPEG, MJPEG] leaves it unmapped, which agrees with
            // the MJPEG description below that omits MdStream. When both sub-streams qualify, the
            // second write stores the same type again.
            if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4 || subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(AvtechRtspStream);
            }

            if (subParams.Length == 2)
            {
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(AvtechRtspStream);
                cnv.SubStreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(AvtechRtspStream);

                if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4 || subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cnv.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(AvtechRtspStream);
                }
            }
            return cnv;
        };

        host.RegisterDevType(reg);

        MediaStream_RegInfo info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(BSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MJPEG;
        info.ConnectionType = (NetworkConnectionTypes)4;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream;
        // Each format's extra-parameter array repeats one raw value in both elements.
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[] { (DeviceParameters)8L, (DeviceParameters)8L };
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(BSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.H264;
        info.ConnectionType = (NetworkConnectionTypes)4;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[] { (DeviceParameters)8L, (DeviceParameters)8L };
        host.RegisterMediaStreamInfo(info);

        info = new MediaStream_RegInfo();
        info.DeviceTypeGuid = new Guid(BSeriesTypeId);
        info.StreamFormat = VideoStreamFormats.MPEG4;
        info.ConnectionType = (NetworkConnectionTypes)4;
        info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream;
        info.Capabilities.SupportedExtraParameters = new DeviceParameters[] { (DeviceParameters)8L, (DeviceParameters)8L };
        host.RegisterMediaStreamInfo(info);
    }


    #region Discovery Kits

    /// <summary>
    /// Возвращает ToolKit для обнаружения устройств 
    /// </summary>
    private DiscoveryKit GetLSeriesDiscoveryKit()
    {
        // A new kit on each call: the ONVIF finder paired with a brand-only verificator on
        // ltvTypeRegex and no model pattern, plus a default login.
        DiscoveryKit kit = new DiscoveryKit();
        kit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(ltvTypeRegex, null, RegexVerificationFlags.BrandVerificationOnly));
        kit.AuthInformation = new NetworkCredential("admin", "9999");

        return kit;
    }

    /// <summary>
    /// Возвращает ToolKit для обнаружения устройств 
    /// </summary>
    private DiscoveryKit GetMSeriesDiscoveryKit()
    {
        DiscoveryKit kit = new DiscoveryKit();
        // The HTTP finder and the UPnP finder get identical verificators: the type must contain
        // LTV, compared culture-invariantly, and the model must match the LTV-whitespace-CNM
        // pattern, checked with flag All. A model reported as "LTV-CNM-100" would not match that
        // pattern.
        kit.AddTools(new HttpDeviceFinder(),
            new RegexVerificator(ltvTypeRegexInvariant, ltvCnmModelRegex, RegexVerificationFlags.All));
        kit.AddTools(new UpnpFinder(),
            new RegexVerificator(ltvTypeRegexInvariant, ltvCnmModelRegex, RegexVerificationFlags.All));
        kit.AuthInformation = new NetworkCredential("admin", "12345");

        return kit;
    }

    /// <summary>
    /// Возвращает ToolKit для обнаружения устройств 
    /// </summary>
    private DiscoveryKit GetSSeriesDiscoveryKit()
    {
        // Each call returns a fresh kit, so finder and verificator objects are not shared between
        // calls.
        DiscoveryKit kit = new DiscoveryKit();
        // Three finders share one priority-based verificator setup. The type pattern is null and
        // the model must match the IWCDM pattern. The LTVClone priority comes from the Veldedor
        // discovery set, so these clones are weighed against plain Veldedor devices.
        kit.AddTools(new UpnpFinder(),
            new PriorityDeviceVerificator(MideDor.DevCon.VeldeDor.Discovery.VeldedorPriority.LTVClone, null, iwcdmModelRegex, RegexVerificationFlags.BrandVerificationOnly));
        kit.AddTools(new BonjourFinder(),
            new PriorityDeviceVerificator(MideDor.DevCon.VeldeDor.Discovery.VeldedorPriority.LTVClone, null, iwcdmModelRegex, RegexVerificationFlags.BrandVerificationOnly));
        kit.AddTools(new OnvifDeviceFinder(),
            new PriorityDeviceVerificator(MideDor.DevCon.VeldeDor.Discovery.VeldedorPriority.LTVClone, null, iwcdmModelRegex, RegexVerificationFlags.BrandVerificationOnly));
        // The same default login as the M-series kit.
        kit.AuthInformation = new NetworkCredential("admin", "12345");

        return kit;
    }

    /// <summary>
    /// Возвращает ToolKit для обнаружения устройств 
    /// </summary>
    private DiscoveryKit GetTSeriesDiscoveryKit()
    {
        DiscoveryKit kit = new DiscoveryKit();
        // The UPnP and ONVIF finders share upnpTypeRegex for the type and ltvModelRegex for the
        // model, with flag All. For example, type "IPCam" with model "LTV ICDM3-T123" matches both
        // patterns.
        kit.AddTools(new UpnpFinder(),
            new RegexVerificator(upnpTypeRegex, ltvModelRegex, RegexVerificationFlags.All));
        kit.AddTools(new OnvifDeviceFinder(),
            new RegexVerificator(upnpTypeRegex, ltvModelRegex, RegexVerificationFlags.All));
        kit.AuthInformation = new NetworkCredential("admin", "123456");

        return kit;
    }

    #endregion Discovery Kits
}
