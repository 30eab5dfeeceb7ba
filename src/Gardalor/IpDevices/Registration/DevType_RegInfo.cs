using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.Registration
{
    /// <summary>Builds the camera service of one channel of a registered device type.</summary>
    public delegate ICameraServiceProvider GetCameraServiceDelegate(ConnectionParameters conParams, SubStreamParameters[] subParams);

    /// <summary>Gives the kit that finds devices of a registered type on the network.</summary>
    public delegate global::Gardalor.IpDevices.Discovery.DiscoveryKit GetDiscoveryKitDelegate();

    /// <summary>Pushes a channel's stream settings to the device; true when they were applied.</summary>
    public delegate bool SetDeviceParametersDelegate(ConnectionParameters conParams, SubStreamParameters subParams);

    /// <summary>
    /// A device type a plug-in registers with the host (IPluginHost.RegisterDevType): its identity (type Guid, the
    /// Guids it also answers to, brand and model), what it can do, the network ports it needs and how the server
    /// builds the camera service of a channel of this type.
    /// </summary>
    public class DevType_RegInfo
    {
        public Guid DeviceTypeGuid;

        public Guid[] DeviceAlternativeGuids;

        public string DevTypeBrandName;

        public string DevTypeModelName;

        public DevType_Capabilities Capabilities;

        public List<ExternalNetworkPortDescriptor> ExternalNetworkPortDescriptors;

        public GetCameraServiceDelegate GetCameraService;

        public GetDiscoveryKitDelegate GetDiscoveryKit;

        public SetDeviceParametersDelegate SetDeviceParameters;

        /// <summary>The codec sound sent to the device takes; GetOutputSoundCodec asks the device when it is dynamic.</summary>
        public OutputSoundCodec SupportedOutputSoundCodec;

        public GetOutputSoundCodec GetOutputSoundCodec;

        public DeviceStorageType StorageType;

        public double[] ArchivePlaybackSpeeds;

        public CameraBuiltInAnalystDescription[] CameraBuiltInAnalystDescriptions;

        public PanoramicMode[] PanoramicModes;

        /// <summary>What a camera of the type offers beyond its registration, asked of the device (006 OnvifPlugin: the
        /// ONVIF probe's encoders, channels, sound and PTZ).</summary>
        public Func<ConnectionParameters, OnvifDeviceCapabilities> GetAdditionalCapabilities;

        /// <summary>Gives a device of the type a new address (006 AxisDevicePlugin: AxisIpChanger.ChangeIpAddress), and
        /// what the change needs; nothing in the server calls it yet.</summary>
        public Action<ConnectionParameters, global::Gardalor.IpDevices.IP.IpChangeRequiredInfo> ChangeIpAddress;

        public ChangeIpAddressRequirements ChangeIpAddressRequirements;

        /// <summary>The frame sizes a camera of the type offers, largest first (006 QborCameraPlugin); nothing reads them.</summary>
        public List<Gardalor.IpDevices.Util.Resolution> AvailableResolutions;
    }

    /// <summary>What a device type's address change needs (006 AxisDevicePlugin: the camera's login); None for the types
    /// that set nothing.</summary>
    public enum ChangeIpAddressRequirements
    {
        None = 0,
        CredentialsRequired,
    }

    /// <summary>
    /// One video format a registered device type streams (IPluginHost.RegisterMediaStreamInfo): over which connection
    /// and with which streams and parameters.
    /// </summary>
    public class MediaStream_RegInfo
    {
        public Guid DeviceTypeGuid;

        public VideoStreamFormats StreamFormat;

        public NetworkConnectionTypes ConnectionType;

        public MediaStream_Capabilities Capabilities = new MediaStream_Capabilities();
    }

    /// <summary>The streams of a channel a registered format offers and the parameters the device takes for it.</summary>
    public class MediaStream_Capabilities
    {
        private ChannelStreamTypes _supportedStreamTypes;

        /// <summary>The streams as the plug-in names them; the video, sound and motion streams among them also answer
        /// under the server channel's names (SubStreamA/B/C, SoundMainStream, SoundAltStream, MdStream), which
        /// RealTimeChannelManager, 065's VideoStreamCatalog, 078's ArchiveSupportChecker and 081's motion settings test,
        /// as CameraService maps the one to the other.</summary>
        public ChannelStreamTypes SupportedStreamTypes
        {
            get { return CameraService.WithServerStreamTypes(_supportedStreamTypes); }
            set { _supportedStreamTypes = value; }
        }

        public DeviceParameters[] SupportedExtraParameters;

        public DeviceParameters[] SupportedDeviceParameters;
    }

    /// <summary>What a registered device type can do.</summary>
    [Flags]
    public enum DevType_Capabilities : long
    {
        None = 0,
        // The names the plug-ins of 006's top level (G to O) give their types; nothing reads them or fixes their
        // bits, so each takes a bit of its own (bits 45 to 60).
        /// <summary>The device streams media (006 NessPlugin, NessPlugin.cs).</summary>
        HasMediaStreams = 1L << 45,
        /// <summary>The device turns its camera (006 NessPlugin).</summary>
        HasAxis = 1L << 46,
        /// <summary>The device zooms its camera (006 NessPlugin).</summary>
        HasZoom = 1L << 47,
        /// <summary>The device gives an instance of its configurator (006 MacroscopPlugin28, the HTTP (MJPEG) device).</summary>
        CanProvideConfiguratorIstance = 1L << 48,
        /// <summary>The device gives a plain JPEG pictures stream (006 FoscamPlugin).</summary>
        HasNormalJpgStream = 1L << 49,
        /// <summary>The device's HTTP port is found out (006 MacroscopPlugin37).</summary>
        HttpPortDetection = 1L << 50,
        /// <summary>The device gives its media streams over HTTP (006 MacroscopPlugin37).</summary>
        MediaStreamsInHttpFormat = 1L << 51,
        /// <summary>The device gives an event stream; its media connection is checked (006 MacroscopPlugin4.2.cs, Proto-X;
        /// bits 45 to 60 being taken, the second takes bit 6, which no name held).</summary>
        EventStreamSupported = 1L << 56,
        CheckMediaConnection = 1L << 6,
        // JassunPlugin: the device answers HTTP; it can tell its local channel numbers.
        HttpAddressable = 1L << 1,
        LocalChannelNumbersQueryable = 1L << 2,
        /// <summary>HeivisionPlugin's only capability (its one stream is the vendor TCP CameraStreamProvider6).</summary>
        Discreteness = 1L << 3,
        /// <summary>GRUNDIG_PLUGIN's (and ExpertPlugin's, DallmeierPlugin's) device of several channels whose parameters and
        /// stream parameters are set (the configurable parameters being DeviceParamsSupport).</summary>
        DevType_DoHaveMultipleChannels = 1L << 4,
        DevType_DoHaveConfigurableStreamApplyingParameters = 1L << 5,
        DevType_DoHaveConfigurableParameters = DeviceParamsSupport,
        /// <summary>MbkLightPlugin's name of the device's (ONVIF) event stream.</summary>
        OnvifDevEvents = EventStreamSupported,
        // The names the plug-ins of 006's top level (P to Z) give their types (nothing reads them; bits 52 on).
        /// <summary>A reserved bit the Qihan type sets (006 QihanPlugin).</summary>
        RESERVED = 1L << 52,
        /// <summary>The device is controlled with external events (006 QuidoEthPlugin).</summary>
        SupportsExternalEvents = 1L << 53,
        /// <summary>The device reports changes of its capabilities (the channel updates them).</summary>
        AgeCommand = 1L << 8,

        /// <summary>The device applies a partial subscription (065's DevTypeCapabilityChecker.HasCapability128).</summary>
        CapabilityAppliesPartialSubscription = 128,

        /// <summary>The device takes VPMD-specific parameters (065's DevTypeCapabilityChecker.HasCapability1048576).</summary>
        CapabilitySupportsVpmdSpecificParams = 1048576,

        /// <summary>The device gives supplemental snapshots (065's DevTypeCapabilityChecker.HasCapability2097152).</summary>
        CapabilitySupportsSupplementalSnapshots = 2097152,

        /// <summary>065's VideoStreamCatalog's names: the sub stream, and the metadata/event streams (one flag).</summary>
        CapabilitySupportsSubStream = SupportsSubStream,
        CapabilitySupportsMetadataStream = EventStreamSupported,

        // The names 006's Colin plug-in (MacroscopPlugin.2.cs) gives its device type; nothing reads them or fixes
        // their bits, so each takes a bit of its own.
        Emitter = 1L << 32,
        WriteRTSPServerB = 1L << 33,
        NetCameraHost = 1L << 34,

        // The names the device plug-ins below give their types; nothing reads them or fixes
        // their bits, so each takes a bit of its own.
        /// <summary>The device is an input/output module (006 IcpDasPlugin).</summary>
        IODevice = 1L << 35,
        /// <summary>The device type stands for several brands' devices (006 ValnovanPlugin).</summary>
        MULTIPLE_BRAND_NAMES = 1L << 62,
        /// <summary>A device of the type is added without a hardware id (006 ValnovanPlugin).</summary>
        NO_HW_ID_REQIRED = 1L << 61,
        /// <summary>The type's video goes through the server's RTSP server (006 RtspRtpPlugin).</summary>
        VSThroughTRSUp = 1L << 60,
        /// <summary>The device has PTZ, answers ONVIF and gives its camera parameters (006 IpCamPlugin).</summary>
        HasPtzDevice = 1L << 59,
        HasOnvifService = 1L << 58,
        GetCameraParamsMethodImplemented = 1L << 57,
        /// <summary>The device's network settings can be set (006 RaySharpDevicePlugin, XviDevicePlugin).</summary>
        Can_SetNetParam = 1L << 0,
        /// <summary>Only the user name and password of the device can be set (006 XiDevicePlugin).</summary>
        Can_SetUserNameAndPass = 1L << 36,

        // The capabilities most 006 plug-ins name, each under its spellings (nothing reads them or fixes a bit).
        /// <summary>The device turns and zooms its camera.</summary>
        Ptz = 1L << 37,
        PTZ = Ptz,
        SupportsPTZ = Ptz,
        /// <summary>The device sends sound.</summary>
        Audio = 1L << 38,
        Sound = Audio,
        SupportsAudio = Audio,
        AudioIn = Audio,
        SoundIn = Audio,
        /// <summary>The device plays sound sent to it.</summary>
        OutputSound = 1L << 39,
        OutputAudio = OutputSound,
        /// <summary>The device sends video.</summary>
        Video = 1L << 40,
        /// <summary>The device is reached on network ports of its own (its type's port descriptors).</summary>
        ExternalNetworkPorts = 1L << 41,
        DTC_HasExternalNetworkPorts = ExternalNetworkPorts,
        /// <summary>The device is found by its type's discovery kit.</summary>
        Discovery = 1L << 42,
        /// <summary>The device keeps an archive the server plays back.</summary>
        Archive = 1L << 43,
        /// <summary>The device detects motion itself.</summary>
        MotionDetection = 1L << 44,

        // The names the plug-ins of 006's top level (digits and A-F) give their types; nothing reads them or
        // fixes their bits, so each takes a bit of its own (bits 9 to 19, then 22 to 31).
        /// <summary>The device takes extended parameters (006 CamerasPlugin).</summary>
        ExtendedParameters = 1L << 9,
        /// <summary>The device's contrast can be set (006 CamerasPlugin).</summary>
        SupportContrast = 1L << 10,
        /// <summary>The device's brightness can be set (006 CamerasPlugin).</summary>
        SupportBrightness = 1L << 11,
        /// <summary>The device is of the cameras' first generation (006 AkTechnologyPlugin).</summary>
        V1 = 1L << 12,
        /// <summary>The device is powered by direct current (006 AkTechnologyPlugin).</summary>
        DcPower = 1L << 13,
        /// <summary>The device has contacts (006 AkTechnologyPlugin's models with contacts).</summary>
        Contacts = 1L << 14,
        /// <summary>The device is controlled through the device connection (006 AvigilonPlugin).</summary>
        ControlableViaDevCon = 1L << 15,
        /// <summary>The device has two video channels, the main and the alternative one (006 AvigilonPlugin).</summary>
        ChannelQuantity_2 = 1L << 16,
        /// <summary>The device is a camera (006 FoscamDevicePlugin).</summary>
        IsCamera = 1L << 17,
        /// <summary>The device has a main stream (006 CctvDiscoverPlugin).</summary>
        SupportsMainStream = 1L << 18,
        /// <summary>The device has an alternative stream (006 CctvDiscoverPlugin).</summary>
        SupportsSubStream = 1L << 19,
        /// <summary>The device gives two media streams (006 ApproPlugin's LC type).</summary>
        DualMediaStream = 1L << 22,
        /// <summary>The device records both of its streams (006 ApproPlugin's LC type).</summary>
        DualArchive = 1L << 23,
        /// <summary>The device is found by its brand's own discovery utility (006 AlteronPlugin).</summary>
        NetCamSpecificDiscoveryUtility = 1L << 24,
        /// <summary>The device gives several streams (006 BcseePlugin).</summary>
        MultiStream = 1L << 25,
        /// <summary>The device's focus can be set by hand (006 BcseePlugin).</summary>
        ManualFocus = 1L << 26,
        /// <summary>BcseePlugin's names of the alternative stream and the zoom above.</summary>
        SubStream = SupportsSubStream,
        // Grandstream's (DevTypePlugin.cs): bits 27 to 30, and its names of two above.
        MultiformatStreamSupport = 1L << 27,
        PresetsSupport = 1L << 28,
        DeviceParamsSupport = 1L << 29,
        RelaysPollingSupport = 1L << 30,
        /// <summary>Has digital inputs and outputs the server reads and sets (006 NetPingPlugin).</summary>
        DigitalInputs = 1L << 31,
        DigitalOutputs = 1L << 63,
        ExternalNetworkPortSupport = ExternalNetworkPorts,
        MotionSupport = MotionDetection,
        Zoom = HasZoom,
        /// <summary>Has a web interface; with its credentials (006 MacroscopPlugin29).</summary>
        WebInterfaceSupported = 1L << 54,
        WebCredentialsSupported = 1L << 55,
        SoundOutputSupported = OutputSound,
        /// <summary>The device's reboot and power-off functions are offered even where not found (006 MacroscopPlugin21,
        /// Y-Cam; nothing reads it, and every bit is taken: it shares bit 20).</summary>
        ForceEnablingOfRebootPowerOffDeviceFunctions = 1L << 20,
        // The IPEYE plug-in's names (006 MideDor/IpeyePlugin.cs); nothing reads them and every bit is taken, so each
        // shares a bit already held.
        MainStreamDecodingSupported = SupportsMainStream,
        VideoWallRotationSupported = 1L << 22,
        NetworkStreamingLoadDetectable = 1L << 23,
        /// <summary>Micronet's (006 MicronetPlugin) name of the sub-stream capability.</summary>
        Substreams = SupportsSubStream,
        /// <summary>The sample reader's (006 MacroscopPlugin8) name of a video-only source.</summary>
        IPVideoOnly = Video,
        /// <summary>IQinVision's (006 IQinVisionPlugin) name of the plain JPEG pictures stream.</summary>
        MJPEG = HasNormalJpgStream,
        // The Acumen types' names (006 CameraDevicePlugin2.cs): live video, sound from the camera, sound both ways, the archive.
        RealTimeDataSupport = Video,
        OneWayAudioSupport = Audio,
        TwoWayAudioSupport = Audio | OutputSound,
        ArchiveFrameByFrameLegacyAccess = Archive,
        // 006's CaldaBex plug-in's names (CaldabexPlugin.cs); nothing reads them and every bit is taken, so each shares
        // the bit of its meaning: the camera's own (integrated) detection, its several streams, its video (YUV 4:2:0),
        // its archive (stored on it, in files, played from it).
        DetectionType_IntergatedTech = MotionDetection,
        VideoSupport_MultiStream = MultiStream,
        VideoSupport_Yuv420Support = Video,
        ArchiveStoaged = Archive,
        StorageSupport_FileStorage = Archive,
        StorageSupport_ArchivePlayer = Archive,
        // 006's older GeoVision plug-in's names (GeoVisionPlugin.cs; its .2 names the same bits DigitalInputs/DigitalOutputs/
        // HasMediaStreams); every bit is taken, so each shares the bit of its meaning: the VS21600's channels and its sound out.
        Inputs = DigitalInputs,
        Outputs = DigitalOutputs,
        MediaStreams = HasMediaStreams,
        MultipleChannels = DevType_DoHaveMultipleChannels,
        ActiveAudioOut = OutputSound,
        PassiveAudioOut = OutputSound,
    }

    /// <summary>How the server connects to a device for a registered format.</summary>
    [Flags]
    public enum NetworkConnectionTypes
    {
        None = 0,
        // The connections the plug-ins of 006's top level (G to O) name; nothing reads them or fixes a bit (bits
        // 16 to 23).
        /// <summary>Over both of the device's connections (006 NessPlugin).</summary>
        Both = 1 << 16,
        /// <summary>Over a VPN (006 MacroscopPlugin4.2.cs, Proto-X).</summary>
        VPN = 1 << 17,
        // The connections 006's Colin plug-in (MacroscopPlugin.2.cs) registers its MPEG-4 stream over; nothing reads
        // them or fixes their bits.
        Unicast = 1,
        ConnectionType1 = 2,
        /// <summary>Over UDP (006 IcpDasPlugin).</summary>
        UDP = 4,
        /// <summary>RTSP with its media interleaved over the TCP connection (006 XiDevicePlugin).</summary>
        RTSP_over_TCP = 8,
        // The connections most 006 plug-ins name, each under its spellings (nothing reads them or fixes a bit).
        Udp = UDP,
        Http = 16,
        HTTP = Http,
        http = Http,
        Tcp = 32,
        TCP = Tcp,
        Rtsp = 64,
        RTSP = Rtsp,
        // The connections the plug-ins of 006's top level (digits and A-F) name; nothing reads them or fixes a
        // bit (bits 24 to 31).
        /// <summary>Over secure HTTP (006 AlteronPlugin).</summary>
        SecureHTTP = 1 << 24,
        /// <summary>Over the device's network file (006 BcseePlugin).</summary>
        NetworkFile = 1 << 25,
        /// <summary>Over the device's codec stream (006 MacroscopPlugin29).</summary>
        Codec = 1 << 26,
        /// <summary>The connections Cisco's CIVS types register their streams over (006 CiscoCameraPlugin: the 2935's
        /// over the receiver, the others' and IDIS's formats accessible as they are; nothing reads them: bits 27, 31).</summary>
        ClrReceiver = 1 << 27,
        Accessible = 1 << 31,
        /// <summary>The connection Dallmeier's types (006 DallmeierPlugin) register their formats over; nothing reads it: bit 12.</summary>
        MASK = 1 << 12,
        /// <summary>Over the device's IP network (006 RtspRtpPlugin; the plug-ins of 006's top level, P to Z, take bits from the top down).</summary>
        IP = 1 << 30,
        /// <summary>Over the device's external port (006 IpCamPlugin).</summary>
        ExternalPort = 1 << 29,
        /// <summary>The stream's sound and video over one connection (006 MacroscopPlugin10).</summary>
        AudioAndVideo = 1 << 28,
        /// <summary>The sample reader's (006 MacroscopPlugin8) name of its TCP connection.</summary>
        TCP_IP = Tcp,
        /// <summary>Over RTP (006 ProfVideoPlugin's H.264 stream; nothing reads it or fixes a bit: bit 7).</summary>
        RTP = 1 << 7,
        /// <summary>RTSP with multicast media (006 Dynacolor_DevType_Plugin.cs; nothing reads it or fixes a bit: bit 8).</summary>
        RtspMulticast = 1 << 8,
        /// <summary>RTSP tunnelled over HTTP (006 SeeCom's SeeComPlugin.cs; nothing reads it or fixes a bit: bit 9).</summary>
        StandardRtspOverHttp = 1 << 9,
        /// <summary>Over the camera's HTTP API (006 PsiaCameraPlugin's media streams; nothing reads it or fixes a bit: bit 10).</summary>
        Axis = 1 << 10,
        /// <summary>Found through WS-Discovery (006 PsiaCameraPlugin's media streams; nothing reads it or fixes a bit: bit 11).</summary>
        DiscoveryWS = 1 << 11,
        /// <summary>Over the camera's ONVIF services (006 OnvifPlugin's formats; nothing reads it or fixes a bit: bit 13).</summary>
        Onvif = 1 << 13,
        /// <summary>HTTP with RTSP (006 MacroscopPlugin19's Satvision format; nothing reads it or fixes a bit: bit 14).</summary>
        HttpWithRtsp = 1 << 14,
        /// <summary>The device connects to the server, which listens for it (006 ElexPlugin); nothing reads it: bit 15.</summary>
        ControlListenPassive = 1 << 15,
        /// <summary>Over the device's Omny web interface, its PHPSESSID login (006 PelcoSpectraPlugin); nothing reads it: bit 18.</summary>
        Omny = 1 << 18,
        /// <summary>Over the device's own TCP connection (006 GallaDorPlugin's SimpleIP streams; nothing reads it or fixes a bit: bit 23).</summary>
        CustomTCP = 1 << 23,
        /// <summary>The device's own connection (006 PelcoPlugin's media streams; nothing reads it or fixes a bit: bit 19).</summary>
        Native = 1 << 19,
        /// <summary>RTSP with its media over RTP/UDP (006 DevTypeRegistrar.cs, the Sigma type's formats; nothing reads it or fixes a bit: bit 20).</summary>
        RtspRtpUdp = 1 << 20,
        /// <summary>The connection of the device's primary stream (006 ALinkingPlugin.cs's two formats; nothing reads it or fixes a bit: bit 21).</summary>
        PrimaryStream = 1 << 21,
        // Every connection (006 MilesightPlugin.cs registers its streams over all); nothing reads it.
        All = ~0,
        /// <summary>Over the device's cellular internet access (006 CameraDevicePlugin.cs, the BELRAVIO CI-Dv2's Veldedor format); nothing reads it: bit 22.</summary>
        CellularInternetAccess = 1 << 22,
        // The Acumen types' (006 CameraDevicePlugin2.cs) names of any IP / any transport connection: every connection.
        IpAny = All,
        TransportLayerAny = All,
        /// <summary>Over the vendor's own connection (006 CaldabexPlugin.cs: its RTSP and 34567 streams), the device's own.</summary>
        Veldedor = Native,
        // The GarvoLix types' (006 CameraDevicePlugin3.cs) names of the device's IP network and of its own connection.
        Internet = IP,
        Intranet = IP,
        Local = IP,
        Direct = Native,
    }

    /// <summary>The parameters of a stream a device takes from the server.</summary>
    public enum DeviceParameters : long
    {
        None = 0,
        // The IPEYE plug-in's (006 MideDor/IpeyePlugin.cs): the motion detector's area, the sound, the detection zones.
        MotionDetAreaWidth = 1,
        MotionDetAreaHeight = 2,
        Sound = 3,
        DetectionRects = 4,
        /// <summary>The frame rate, resolution and compression of an MPEG-4 stream set through the camera's settings page
        /// (006 MicronetPlugin, OR'ed together: each its own bit).</summary>
        MacroscopMpeg4_FrameRate = 1L << 8,
        MacroscopMpeg4_Resolution = 1L << 9,
        MacroscopMpeg4_CompressionRate = 1L << 10,
        // The Hanwha WiseNet type's (006 HanwhaWiseNetPlugin.cs) extra parameter, twice a stream; nothing reads it.
        Mode = 5,
        // The Hillo type's (006 PluginRegistrar.cs) extra parameter, twice a stream; nothing reads it: the next free value.
        Resolution = 6,
        // The ONVIF type's (006 OnvifPlugin.cs) extra parameter, twice a stream; nothing reads it: the next free value.
        DataLost = 7,
        // The Corum type's (006 CorumPlugin.cs) settable bitrate and quality of each stream, OR'ed together (each its
        // own bit, the next free ones after the MPEG-4 settings'); nothing reads them.
        Bitrate = 1L << 11,
        QualityParameter = 1L << 12,
        /// <summary>The picture's brightness, contrast and saturation a stream takes (006 MacroscopPlugin43, OinOne's camera,
        /// OR'ed together: each its own bit, the next free ones; nothing reads them).</summary>
        Brightness = 1L << 13,
        Contrast = 1L << 14,
        Saturation = 1L << 15,
        // The Easyn types' (006 EasynDevicePlugin.cs) autofocus modes a stream takes, full range and one push (each its own
        // bit, the next free ones); nothing reads them.
        AF_FullRange = 1L << 16,
        AF_OnePush = 1L << 17,
        // The QBOR types' (006 QborCameraPlugin.cs) extra parameter, twice a stream (the picture flipped horizontally);
        // nothing reads it: the next free value.
        FlipH = 8,
        // The encoder profile a TrendNet TV-IP301W stream takes (006 TrendNetPlugin.cs, beside Mode); nothing
        // reads it: the next free bit.
        VideoEncoderProfile = 1L << 18,
        // The frame rate a TVT TD-9322's MJPEG stream takes (006 MacroscopPlugin13.cs); nothing reads it: the next free value.
        Get_MJPEG_FPS = 9,
        // The ABUS TVIP type's (006 AbusTvipPlugin.cs) extra parameter, twice a stream (the camera's text overlay);
        // nothing reads it: the next free value.
        OverlaySupported = 10,
        // The AlfaVision AV-IPWxxx(2014) type's (006 AlfaVisionPlugin.cs) iris and exposure control a stream takes, OR'ed
        // together (each its own bit, the next free ones); nothing reads them.
        Iris = 1L << 19,
        Exposure = 1L << 20,
        // The Arecont Vision type's (006 ArecontVisionPlugin.cs) extra parameter, twice a format (the stream's codec
        // settings); nothing reads it: the next free value.
        CodecParameters = 11,
        // The Melradex types' (006 MelradexPlugin.cs) settable camera settings (resolution, compression, frame rate, sent
        // through SetDeviceParameters) and the Neyro series' technological ports, twice a format; nothing reads them: the
        // next free values.
        CameraSettings = 12,
        TechnologicalPorts = 13,
        // The Uniview camera type's (006 UniviewDeviceRegistrar.cs) extra parameter of each of its four streams (the
        // channel's number); nothing reads it: the next free value.
        ChannelNumber = 14,
        // The Vivotek types' (006 VivotekPlugin.cs) settable JPEG resolution/rate, mirror and flip of a stream, OR'ed
        // together (each its own bit, the next free ones); nothing reads them.
        cmd_jpg_ResIndex_ConstantRate = 1L << 21,
        cmd_JPEG_MirrorDisplayParameter = 1L << 22,
        cmd_JPEG_FlipDisplayParameter = 1L << 23,
        // The AVTech type's (006 AvtechDevicePlugin.cs) extra parameter of each stream (motion detection through the
        // inputs), twice a format; nothing reads it: the next free value.
        AVTECH_MotionDetectDI = 15,
        // The Ganz types' (006 IpDevicePlugin3.cs) parameter groups of a stream's settings: the connection, the
        // sub-streams, the video, and the general group; nothing reads them: the next free bits.
        ConnCfg = 1L << 24,
        SubStreams = 1L << 25,
        Video = 1L << 26,
        General = 1L << 27,
        // The CamTech camera type's (006 CamTechPlugin.cs) extra parameter of each stream (the GOP size), twice a format;
        // nothing reads it: the next free value.
        GopSize = 16,
        // The GarvoLix IPC12's (006 CameraDevicePlugin3.cs) extra parameter, twice a format (the camera's video source);
        // nothing reads it: the next free value.
        VideoSource = 17,
    }

    /// <summary>Where a device keeps its own recording.</summary>
    public enum DeviceStorageType
    {
        None = 0,
        /// <summary>The device records on its own disk (006 ScsiPlugin); nothing fixes the number.</summary>
        OnDevice = 1,
        /// <summary>The device is a recorder keeping the archive (006 CameraRegistrar.2.cs, the ISAPI registrar; its sister
        /// DeviceTypeRegistration.2.cs gives the same registration as (DeviceStorageType)2).</summary>
        DVR = 2,
        /// <summary>The recorder keeps the archive and its cameras record on their own (006 DevicePlugin.cs's Melnonex Video
        /// Recorder): both of the above.</summary>
        Both = 3,
        /// <summary>The CaldaBex Tanto types' archive (006 CaldabexPlugin.cs), stored with its frame map; nothing reads it.</summary>
        TwoStorageType_FrameMap = 4,
        /// <summary>The GarvoLix 1NC/IPC12/IPC1xS types' (006 CameraDevicePlugin3.cs) cloud recording; nothing reads it.</summary>
        Cloud = 5,
        /// <summary>The GarvoLix recorders' (006 CameraDevicePlugin3.cs) own disk.</summary>
        Local = OnDevice,
    }
}
