/// <summary>
/// Registers one camera device type with the plugin host. Initialize hands the host a record with
/// the model name, capabilities, port descriptors, an output sound codec, a discovery-kit factory
/// and a camera-service factory, then declares H.264 and MJPEG media streams for the same device
/// GUID. The static constructor fills DeviceModelNames before any instance exists, and Initialize
/// relies on that for its model-name lookup. The host later calls the two factories:
/// CreateDiscoveryKit pairs finders with regex verificators built on the instance's regex fields,
/// and the camera-service lambda maps each stream type to the channel class that serves it.
/// </summary>
public class DeviceTypePlugin : Gardalor.IPlugin {
    public static int PtzPort;
    /// <summary>
    /// Packet size passed to the G.711 μ-law output codec that Initialize registers.
    /// </summary>
    private const int SoundPacketSize = 800;
    public static Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor PtzPortDescriptor;
    /// <summary>
    /// Given to the host in Initialize as the main type's only DeviceAlternativeGuids entry.
    /// </summary>
    public const string AlternativeDeviceGuid = "3689A466-C0A1-4F1E-AF34-8EDACABEA210";
    public const string DeviceTypeGuid = "AE1D742A-35D8-4C34-90BF-BEADAD1B6184";
    public const string BrandName = "IDIS";
    /// <summary>
    /// Model name for each device-type GUID, filled once by the static constructor. Initialize
    /// reads it with the indexer, which throws KeyNotFoundException if DeviceTypeGuid has no entry.
    /// </summary>
    public static System.Collections.Generic.Dictionary<System.Guid, string> DeviceModelNames;
    public static int VideoPort;
    public static Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor VideoPortDescriptor;
    /// <summary>
    /// Each read parses a new Guid from the same literal, so every caller gets an equal value.
    /// </summary>
    public System.Guid Id {
        get {
            return new System.Guid("71C7F288-6BA9-4BD3-B45F-FEAA23B256DB");
        }
    }
    public string Name {
        get {
            return BrandName;
        }
    }
    public string PluginCategory {
        get {
            return "Macroscop";
        }
    }
    public void Initialize(Gardalor.IPluginHost host) {
        // Flag set that is cast to DevType_Capabilities below; change it only with reference to
        // that enum's members.
        const int cCapabilities = 0x16005;
        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo {
            DeviceTypeGuid = new System.Guid(DeviceTypeGuid),
            GetDiscoveryKit = CreateDiscoveryKit,
            SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(SoundPacketSize)
        };
        // Needs the entry the static constructor adds for DeviceTypeGuid. The static constructor
        // always runs before this instance method, so the lookup finds that single entry.
        devType.DevTypeModelName = DeviceModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)(cCapabilities);
        devType.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> {
            PortDescriptors.PortDescriptor,
            VideoPortDescriptor
        };
        // Factory the host calls for each camera; it maps every stream type the camera may be
        // asked for to a channel class. Only the combined image stream gets DeviceChannel, which
        // adds PTZ and digital-output controllers; the others use VideoStreamChannel.
        devType.GetCameraService = (conParam, subParams) => {
            var cam = new CameraService(conParam, subParams);
            cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.CombinedImgStream] = typeof(DeviceChannel);
            cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.LowLatancyMinorStream] = typeof(VideoStreamChannel);
            cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.JpegPreview] = typeof(VideoStreamChannel);
            cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MinorLowLatancyStream] = typeof(VideoStreamChannel);
            // Major-stream classes are added only when exactly two sub-stream parameter sets are
            // passed. With one, or any other count, only the combined, minor and preview streams
            // get a class.
            if (subParams.Length == 2) {
                cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MajorLowLatancyStream] = typeof(VideoStreamChannel);
                cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MajorStaticSnapshotStream] = typeof(VideoStreamChannel);
            }
            return cam;
        };
        var devAlterGuids = new[] {
            new System.Guid(AlternativeDeviceGuid)
        };
        devType.DeviceAlternativeGuids = devAlterGuids;
        // Registers the device type before the media stream records, which name it by the same
        // DeviceTypeGuid.
        host.RegisterDevType(devType);
        // The first of two media stream records. The H.264 and MJPEG records share the same
        // connection types and stream types and differ only in StreamFormat.
        host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
            DeviceTypeGuid = new System.Guid(DeviceTypeGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264_1,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.JPEG_RtspRtpUdpPlus | Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSPoverHTTP | Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSPoverHTTP_69,
            Capabilities = {
                SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.CombinedImgStream | Gardalor.IpDevices.ChannelStreamTypes.LowLatancyMinorStream | Gardalor.IpDevices.ChannelStreamTypes.MinorLowLatancyStream | Gardalor.IpDevices.ChannelStreamTypes.JpegPreview | Gardalor.IpDevices.ChannelStreamTypes.MajorLowLatancyStream | Gardalor.IpDevices.ChannelStreamTypes.MajorStaticSnapshotStream | Gardalor.IpDevices.ChannelStreamTypes.MajorLatencyStream
            }
        });
        host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
            DeviceTypeGuid = new System.Guid(DeviceTypeGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.JPEG_RtspRtpUdpPlus | Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSPoverHTTP | Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSPoverHTTP_69,
            Capabilities = {
                SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.CombinedImgStream | Gardalor.IpDevices.ChannelStreamTypes.LowLatancyMinorStream | Gardalor.IpDevices.ChannelStreamTypes.MinorLowLatancyStream | Gardalor.IpDevices.ChannelStreamTypes.JpegPreview | Gardalor.IpDevices.ChannelStreamTypes.MajorLowLatancyStream | Gardalor.IpDevices.ChannelStreamTypes.MajorStaticSnapshotStream | Gardalor.IpDevices.ChannelStreamTypes.MajorLatencyStream
            }
        });
    }
    [System.Obsolete("Камеры IDIS объеденены в одну модель, оставлено на случай если найдутся баги. 2.0. 09.09.2015")]
    private void RegisterLegacyCameras(Gardalor.IPluginHost host) {
        const int cCapabilities = 0x12005;
        var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo {
            DeviceTypeGuid = new System.Guid(AlternativeDeviceGuid),
            GetDiscoveryKit = CreateLegacyDiscoveryKit,
        };
        devType.DevTypeModelName = DeviceModelNames[devType.DeviceTypeGuid];
        devType.DevTypeBrandName = BrandName;
        devType.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)(cCapabilities);
        devType.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor> {
            PortDescriptors.PortDescriptor,
            VideoPortDescriptor
        };
        devType.GetCameraService = (conParam, subParams) => {
            var cam = new CameraService(conParam, subParams);
            cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MajorLatencyStream] = typeof(ChannelBase);
            cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.LowLatancyMinorStream] = typeof(VideoStreamChannel);
            cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.JpegPreview] = typeof(VideoStreamChannel);
            if (subParams.Length == 2) {
                cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MajorLowLatancyStream] = typeof(VideoStreamChannel);
                cam.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MajorStaticSnapshotStream] = typeof(VideoStreamChannel);
            }
            return cam;
        };
        host.RegisterDevType(devType);
        host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
            DeviceTypeGuid = new System.Guid(AlternativeDeviceGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264_1,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.JPEG_RtspRtpUdpPlus | Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSPoverHTTP | Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSPoverHTTP_69,
            Capabilities = {
                SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.LowLatancyMinorStream | Gardalor.IpDevices.ChannelStreamTypes.MajorLowLatancyStream | Gardalor.IpDevices.ChannelStreamTypes.JpegPreview | Gardalor.IpDevices.ChannelStreamTypes.MajorStaticSnapshotStream
            }
        });
        host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo {
            DeviceTypeGuid = new System.Guid(AlternativeDeviceGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.JPEG_RtspRtpUdpPlus | Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSPoverHTTP | Gardalor.IpDevices.Registration.NetworkConnectionTypes.RTSPoverHTTP_69,
            Capabilities = {
                SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.LowLatancyMinorStream | Gardalor.IpDevices.ChannelStreamTypes.MajorLowLatancyStream | Gardalor.IpDevices.ChannelStreamTypes.JpegPreview | Gardalor.IpDevices.ChannelStreamTypes.MajorStaticSnapshotStream
            }
        });
    }
    /// <summary>
    /// Runs once before the type is first used, so both port descriptors and the model-name table
    /// exist before any Initialize call. Both ports get the same number, so the two descriptors
    /// carry identical ports, names and port type.
    /// </summary>
    static DeviceTypePlugin() {
        PtzPort = 8016;
        PtzPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(PtzPort, PtzPort, "PtzPortName", "PtzPortComment", Gardalor.IpDevices.NetworkPorts.NetworkPortType.PTZ_Port, System.Net.Sockets.ProtocolType.Tcp);
        DeviceModelNames = new System.Collections.Generic.Dictionary<System.Guid, string>();
        VideoPort = 8016;
        VideoPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(VideoPort, VideoPort, "PtzPortName", "PtzPortComment", Gardalor.IpDevices.NetworkPorts.NetworkPortType.PTZ_Port, System.Net.Sockets.ProtocolType.Tcp);
        // The only entry, keyed by the main device GUID; the alternative GUID gets no model name
        // here.
        DeviceModelNames.Add(new System.Guid(DeviceTypeGuid), "DC-XXXXX");
        // Every model name is also passed to DeviceTypeRegistry.AddAllowedType, so an entry added
        // above is covered here with no other change.
        foreach (var id in DeviceModelNames.Keys) {
            DeviceTypeRegistry.AddAllowedType(id, DeviceModelNames[id]);
        }
    }
    /// <summary>
    /// Finder and response patterns for the verificators; both match the literal DC- anywhere in
    /// the text, ignoring case. They are instance fields, so every kit this plugin's
    /// CreateDiscoveryKit builds shares these two Regex objects.
    /// </summary>
    private System.Text.RegularExpressions.Regex finderRegex = new System.Text.RegularExpressions.Regex("DC-", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private System.Text.RegularExpressions.Regex responseRegex = new System.Text.RegularExpressions.Regex("DC-", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private readonly System.Text.RegularExpressions.Regex legacyFinderRegex = new System.Text.RegularExpressions.Regex("DC-", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private readonly System.Text.RegularExpressions.Regex legacyResponseRegex = new System.Text.RegularExpressions.Regex("DC-", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    public DeviceTypePlugin() {
    }
    /// <summary>
    /// The host calls this through GetDiscoveryKit. The ONVIF and IGMP finders each get a
    /// verificator over the same two patterns. They differ only in the flag: ContainsBurst for
    /// ONVIF, DefaultNormal for IGMP.
    /// </summary>
    private Gardalor.IpDevices.Discovery.DiscoveryKit CreateDiscoveryKit() {
        var discoveryKit = new Gardalor.IpDevices.Discovery.DiscoveryKit();
        discoveryKit.AddTools(new OnvifDeviceFinder(), new RegexVerificator(finderRegex, responseRegex, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.ContainsBurst));
        discoveryKit.AddTools(new IgmpDeviceFinder(), new RegexVerificator(finderRegex, responseRegex, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.DefaultNormal));
        // Every kit this method returns carries this credential.
        discoveryKit.AuthInformation = new System.Net.NetworkCredential("admin", "");
        return discoveryKit;
    }
    private Gardalor.IpDevices.Discovery.DiscoveryKit CreateLegacyDiscoveryKit() {
        var discoveryKit = new Gardalor.IpDevices.Discovery.DiscoveryKit();
        discoveryKit.AddTools(new OnvifDeviceFinder(), new RegexVerificator(legacyFinderRegex, legacyResponseRegex, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.DefaultNormal));
        discoveryKit.AddTools(new IgmpDeviceFinder(), new RegexVerificator(legacyFinderRegex, legacyResponseRegex, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.DefaultNormal));
        discoveryKit.AuthInformation = new System.Net.NetworkCredential("admin", "");
        return discoveryKit;
    }
}
