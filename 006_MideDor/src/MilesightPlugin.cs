/*
 * Registers two camera device types with the plugin host. The static constructor fills a
 * GUID-to-model-name table and registers each model with DeviceTypeRegistry. Initialize then
 * builds one registration record per type, holding capabilities, ports and a GetCameraService
 * factory. That factory wires stream and analyst classes onto a fresh CameraService for given
 * connection and sub-stream parameters. The second type also declares eight built-in analyst
 * descriptions, whose Ids key its analyst type map. Media stream formats are registered right
 * after each device type.
 */
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;
using MotionAnalystDescription = TamperingAnalystDescription;
using CameraAnalystTwo = AudioDetectionAnalystDescription;
using RegionAnalystDescription = AreaMonitoringAnalystDescription;
using IntrusionAnalystDescription = AreaMonitoringAnalystDescription;
using BuiltInAnalystDescription = CameraBuiltInObjectDetectionAnalystDescription;
using ObjectAnalystDescription = LeftAndRemovedObjectsAnalystDescription;

class MilesightPlugin : Gardalor.IPlugin
{
    private const string BrandName = "Milesight";
    private const string MilesightCamGuid = "C01888E7-C8A5-48F2-80AC-2C4BFD8E6DDC";
    private const string MilesightCamOpenMultiScreenGuid = "14E34DDD-BB07-4BBB-9C2C-E513EB42B45F";

    /// <summary>
    /// Both Register methods index this table by their GUID. Any GUID they use must be added here
    /// first, or the lookup throws KeyNotFoundException.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<System.Guid, string> Models;

    /// <summary>
    /// Runs once, before the type is first used. Dictionary.Add throws on a duplicate key, so the
    /// two GUID constants must stay distinct.
    /// </summary>
    static MilesightPlugin()
    {
        Models = new System.Collections.Generic.Dictionary<System.Guid, string>();
        Models.Add(new System.Guid(MilesightCamGuid), "MS-C2972-xxx");
        Models.Add(new System.Guid(MilesightCamOpenMultiScreenGuid), "Milesight Cam");

        foreach (var guid in Models.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, Models[guid]);
        }
    }

    public System.Guid Id => new System.Guid("8253451A-78CF-4833-B4C3-267ED5F10958");


    public string Name => BrandName;


    public string Description => string.Empty;


    /// <summary>
    /// The two registrations do not depend on each other. Each one calls RegisterDevType before
    /// RegisterMediaStreams for the same device id.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        RegisterMilesightCam(host);
        RegisterMilesightCamOpenMultiScreen(host);
    }

    private void RegisterMilesightCam(Gardalor.IPluginHost host)
    {
        var devId = new System.Guid(MilesightCamGuid);

        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo()
        {
            DeviceTypeGuid = devId
        };

        regInfo.DevTypeModelName = Models[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz |
            Gardalor.IpDevices.Registration.DevType_Capabilities.HasZoom |
            Gardalor.IpDevices.Registration.DevType_Capabilities.MotionDetection |
            Gardalor.IpDevices.Registration.DevType_Capabilities.Audio;

        regInfo.StorageType = Gardalor.IpDevices.Registration.DeviceStorageType.OnDevice;

        // Taken from ArchivePlaybackStream3, the same class the factory below maps to the Primary
        // stream.
        regInfo.ArchivePlaybackSpeeds = ArchivePlaybackStream3.PlaybackSpeeds;

        regInfo.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        // Each call builds a new provider with its own CGI command executor.
        regInfo.GetCameraService = (connectionParameters, subStreamParameters) =>
        {
            var provider = new CameraServiceProvider(connectionParameters, subStreamParameters);

            provider.CgiCommandExecutor = CgiCommandExecutorFactory.Create();
            provider.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Mjpeg] = typeof(StreamTypePathProvider);
            provider.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(ArchivePlaybackStream3);
            provider.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(StreamTypePathProvider);

            // Only when exactly two sub-stream parameter sets are passed do Extra2 and Extra3 get
            // a handler. Otherwise those keys stay unmapped, although both are listed in the
            // capabilities below.
            if (subStreamParameters.Length == 2)
            {
                provider.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream] = typeof(StreamTypePathProvider);
                provider.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream] = typeof(StreamTypePathProvider);
            }
              
            return provider;
        };

        host.RegisterDevType(regInfo);

        // Registers H.264, H.265 and JPEG over all connection types. The supported stream types
        // are the five kinds mapped by the factory.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, devId, new Gardalor.Config.VideoStreamFormats[]{ Gardalor.Config.VideoStreamFormats.H264,
                Gardalor.Config.VideoStreamFormats.H265, Gardalor.Config.VideoStreamFormats.JPEG, }, Gardalor.IpDevices.Registration.NetworkConnectionTypes.All,
                new Gardalor.IpDevices.Registration.MediaStream_Capabilities()
                { SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream
                | Gardalor.IpDevices.ChannelStreamTypes.Mjpeg | Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream
                | Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream });
    }

    private void RegisterMilesightCamOpenMultiScreen(Gardalor.IPluginHost host)
    {
        var devId = new System.Guid(MilesightCamOpenMultiScreenGuid);

        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();

        regInfo.DeviceTypeGuid = devId;
        regInfo.DevTypeBrandName = BrandName;
        regInfo.DevTypeModelName = Models[regInfo.DeviceTypeGuid];
        // Unlike the first type, this one has no MotionDetection flag but adds OutputSound and
        // EventStreamSupported. StorageType and ArchivePlaybackSpeeds are not set here.
        regInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz | Gardalor.IpDevices.Registration.DevType_Capabilities.HasZoom
            | Gardalor.IpDevices.Registration.DevType_Capabilities.Audio | Gardalor.IpDevices.Registration.DevType_Capabilities.OutputSound
            | Gardalor.IpDevices.Registration.DevType_Capabilities.EventStreamSupported;

        
        regInfo.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
        {               
            NetworkPortCatalog.DefaultPortDescriptor
        };

        regInfo.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(320);
        
        #region Camera Built-In Analysts
        var motion = new MotionAnalystDescription();
        var lineCrossing = new LineCrossingAnalystDescription();
        var cameraAnalystTwo = new CameraAnalystTwo();
        var regionAnalyst = new RegionAnalystDescription();
        var intrusion = new IntrusionAnalystDescription();
        var builtInAnalyst = new BuiltInAnalystDescription();
        var peopleCounting = new PeopleCountingAnalystDescription();
        var objectAnalyst = new ObjectAnalystDescription();

        // The same instances must be used here and in AnalystTypes below, because their Id values
        // are the map keys. The region and intrusion instances both map to
        // CameraBuiltInAnalystSubStream, so the result is the same whether or not their Ids
        // coincide.
        regInfo.CameraBuiltInAnalystDescriptions = new Gardalor.IpDevices.Registration.CameraBuiltInAnalystDescription[]
        {
           motion, lineCrossing, cameraAnalystTwo, regionAnalyst, intrusion
           , builtInAnalyst, peopleCounting, objectAnalyst
        };

        #endregion

        regInfo.GetCameraService = (connectionParameters, subStreamParameters) =>
        {
            var provider = new CameraServiceProvider(connectionParameters, subStreamParameters);

            // Digital outputs go through the Milesight IO device, and alarms come over an ONVIF
            // event connection, both built from the same connection parameters.
            provider.DigitalOutputsController = new MilesightIoDevice(connectionParameters);
            provider.AlarmConnection = new OnvifEventConnection(connectionParameters);
            provider.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtendedMjpegSecondary] = typeof(MilesightMotionJpegStream);
            provider.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.DevCon.Milesight.Models.MilesightCam.Alarms.MilesightCamAlarmSubStream);
            provider.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtendedMjpeg] = typeof(MideDor.DevCon.Milesight.Models.MilesightCam.Alarms.MilesightCamAlarmSubStream);

            // This loop runs after the fixed entries above. If a sub-stream maps to one of those
            // keys, for example ExtendedMjpeg, its StreamTypePathProvider entry replaces the fixed
            // class.
            foreach (var subParam in subStreamParameters)
            {
                var jpeg = StreamTypeMapper.GetAssociatedMotionJpegStreamType(subParam.StreamType);
                var rtp = StreamTypeExtensions.ToPrimaryChannelType(subParam.StreamType);
               provider.StreamClasses[jpeg] = typeof(StreamTypePathProvider);
                provider.StreamClasses[rtp] = typeof(StreamTypePathProvider);
            }
            // Six analysts share the generic built-in sub-stream. The built-in object detection
            // analyst and people counting each get their own stream class.
            provider.AnalystTypes[motion.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystTypes[lineCrossing.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystTypes[objectAnalyst.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystTypes[cameraAnalystTwo.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystTypes[regionAnalyst.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystTypes[intrusion.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystTypes[builtInAnalyst.Id] = typeof(BuiltInAnalystStream);
            provider.AnalystTypes[peopleCounting.Id] = typeof(AreaPeopleCountingSubStream);

            return provider;
        };

        host.RegisterDevType(regInfo);

        // ExtraStream, Extra2Stream and Extra3Stream each appear twice in this flag union.
        // Repeating a flag under bitwise OR has no effect.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, devId, new Gardalor.Config.VideoStreamFormats[]{ Gardalor.Config.VideoStreamFormats.H264,
                            Gardalor.Config.VideoStreamFormats.H265, Gardalor.Config.VideoStreamFormats.JPEG, }, Gardalor.IpDevices.Registration.NetworkConnectionTypes.All,
                            new Gardalor.IpDevices.Registration.MediaStream_Capabilities() { SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Mjpeg |
                            Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.MjpegSecondary
                            | Gardalor.IpDevices.ChannelStreamTypes.ExtendedMjpeg | Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream| Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream
                            | Gardalor.IpDevices.ChannelStreamTypes.ExtendedMjpegSecondary | Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream
                            | Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream | Gardalor.IpDevices.ChannelStreamTypes.Extra3Stream });
    }
}
