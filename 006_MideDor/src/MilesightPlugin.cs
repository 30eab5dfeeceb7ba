/// <summary>
/// Registers two device types under one brand: a camera with archive playback and a camera with
/// built-in analytics and sound output.
/// </summary>
class MilesightPlugin : Gardalor.IPlugin
{
    private const string BrandName = "Milesight";
    private const string MilesightCamGuid = "C01888E7-C8A5-48F2-80AC-2C4BFD8E6DDC";
    private const string MilesightCamOpenMultiScreenGuid = "14E34DDD-BB07-4BBB-9C2C-E513EB42B45F";

    private static readonly System.Collections.Generic.Dictionary<System.Guid, string> Models;

    /// <summary>
    /// Runs once, before first use. Each Register method looks up its model name here, so both
    /// GUIDs must be added. A duplicate key makes Add throw and the type fail to load.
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

        // Takes the model name from Models so it matches the name given to DeviceTypeRegistry.
        regInfo.DevTypeModelName = Models[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.PtzCameraControl |
            Gardalor.IpDevices.Registration.DevType_Capabilities.ZoomControl |
            Gardalor.IpDevices.Registration.DevType_Capabilities.BuiltInMotionDetector |
            Gardalor.IpDevices.Registration.DevType_Capabilities.AudioInput;

        regInfo.StorageType = DeviceStorageType.StoreInFileAndCache;

        // Primary is served by ArchivePlaybackStream3, so its speed list is used here as well.
        regInfo.ArchivePlaybackSpeeds = ArchivePlaybackStream3.PlaybackSpeeds;

        regInfo.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
        {
            NetworkPortDescriptors.HttpPortDescriptor
        };
        // The host calls this factory for each connection, and every call builds a new provider
        // with its own CGI executor.
        regInfo.GetCameraService = (connectionParameters, subStreamParameters) =>
        {
            var provider = new CameraServiceProvider(connectionParameters, subStreamParameters);

            provider.CgiCommandExecutor = new MilesightCameraCgiCommandExecutor(connectionParameters);
            provider.StreamTypesMap[Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg1] = typeof(StreamTypePathProvider);
            provider.StreamTypesMap[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(ArchivePlaybackStream3);
            provider.StreamTypesMap[Gardalor.IpDevices.ChannelStreamTypes.Substream] = typeof(StreamTypePathProvider);

            // Substream2 and Substream3 are mapped only when exactly two sub-stream parameters are
            // passed.
            if (subStreamParameters.Length == 2)
            {
                provider.StreamTypesMap[Gardalor.IpDevices.ChannelStreamTypes.Substream2] = typeof(StreamTypePathProvider);
                provider.StreamTypesMap[Gardalor.IpDevices.ChannelStreamTypes.Substream3] = typeof(StreamTypePathProvider);
            }
              
            return provider;
        };

        host.RegisterDevType(regInfo);

        // Advertises H.264, H.265 and JPEG over every connection type, for primary, MJPEG and all
        // three substreams.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, devId, new Gardalor.Config.VideoStreamFormats[]{ Gardalor.Config.VideoStreamFormats.VFmt_Mpeg4Video_H264,
                Gardalor.Config.VideoStreamFormats.VFmt_Mpeg4Video_H265, Gardalor.Config.VideoStreamFormats.VFmt_Jpeg_JFIF, }, Gardalor.IpDevices.Registration.NetworkConnectionTypes.All,
                new Gardalor.IpDevices.Registration.MediaStream_Capabilities()
                { SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.Substream
                | Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg1 | Gardalor.IpDevices.ChannelStreamTypes.Substream2
                | Gardalor.IpDevices.ChannelStreamTypes.Substream3 });
    }

    /// <summary>
    /// The analytics model sets no storage type or playback speeds, and its media streams below
    /// leave out Primary.
    /// </summary>
    private void RegisterMilesightCamOpenMultiScreen(Gardalor.IPluginHost host)
    {
        var devId = new System.Guid(MilesightCamOpenMultiScreenGuid);

        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();

        regInfo.DeviceTypeGuid = devId;
        regInfo.DevTypeBrandName = BrandName;
        regInfo.DevTypeModelName = Models[regInfo.DeviceTypeGuid];
        regInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.PtzCameraControl | Gardalor.IpDevices.Registration.DevType_Capabilities.ZoomControl
            | Gardalor.IpDevices.Registration.DevType_Capabilities.AudioInput | Gardalor.IpDevices.Registration.DevType_Capabilities.AudioOutput
            | Gardalor.IpDevices.Registration.DevType_Capabilities.CameraBuiltInAnalysts;

        
        regInfo.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
        {               
            NetworkPortDescriptors.HttpPortDescriptor
        };

        // Sound sent to the camera is encoded as G.711 µ-law.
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

        // Each description listed here needs a matching AnalystsMap entry in the factory below;
        // all eight are mapped.
        regInfo.CameraBuiltInAnalystDescriptions = new Gardalor.IpDevices.Registration.CameraBuiltInAnalystDescription[]
        {
           motion, lineCrossing, cameraAnalystTwo, regionAnalyst, intrusion
           , builtInAnalyst, peopleCounting, objectAnalyst
        };

        #endregion

        regInfo.GetCameraService = (connectionParameters, subStreamParameters) =>
        {
            var provider = new CameraServiceProvider(connectionParameters, subStreamParameters);

            provider.IoDevice = new MilesightIoDevice(connectionParameters);
            provider.AlarmConnection = new OnvifEventConnection(connectionParameters);
            // MotionJpeg2 and MotionJpeg3 carry alarm data through the alarm substream type, not
            // video.
            provider.StreamTypesMap[Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg4] = typeof(MilesightMotionJpegStream);
            provider.StreamTypesMap[Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg2] = typeof(MideDor.DevCon.Milesight.Models.MilesightCam.Alarms.MilesightCamAlarmSubStream);
            provider.StreamTypesMap[Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg3] = typeof(MideDor.DevCon.Milesight.Models.MilesightCam.Alarms.MilesightCamAlarmSubStream);

            // Runs after the fixed entries, so if the mapper returns MotionJpeg2 to MotionJpeg4
            // for a sub-stream, the path provider overwrites those entries.
            foreach (var subParam in subStreamParameters)
            {
                var jpeg = StreamTypeMapper.GetAssociatedMotionJpegStreamType(subParam.StreamType);
                var rtp = StreamTypeMapper.GetAssignedRtspRtpStreamType(subParam.StreamType);
               provider.StreamTypesMap[jpeg] = typeof(StreamTypePathProvider);
                provider.StreamTypesMap[rtp] = typeof(StreamTypePathProvider);
            }
            provider.AnalystsMap[motion.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystsMap[lineCrossing.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystsMap[objectAnalyst.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystsMap[cameraAnalystTwo.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystsMap[regionAnalyst.Id] = typeof(CameraBuiltInAnalystSubStream);
            provider.AnalystsMap[intrusion.Id] = typeof(CameraBuiltInAnalystSubStream);
            // The general built-in analyst and people counting have their own stream types. The
            // rest share one.
            provider.AnalystsMap[builtInAnalyst.Id] = typeof(BuiltInAnalystStream);
            provider.AnalystsMap[peopleCounting.Id] = typeof(AreaPeopleCountingSubStream);

            return provider;
        };

        host.RegisterDevType(regInfo);

        // Besides the substreams, this model advertises MotionJpeg1 to MotionJpeg4 and RtspRtp1 to
        // RtspRtp4.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, devId, new Gardalor.Config.VideoStreamFormats[]{ Gardalor.Config.VideoStreamFormats.VFmt_Mpeg4Video_H264,
                            Gardalor.Config.VideoStreamFormats.VFmt_Mpeg4Video_H265, Gardalor.Config.VideoStreamFormats.VFmt_Jpeg_JFIF, }, Gardalor.IpDevices.Registration.NetworkConnectionTypes.All,
                            new Gardalor.IpDevices.Registration.MediaStream_Capabilities() { SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg1 |
                            Gardalor.IpDevices.ChannelStreamTypes.Substream | Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg2
                            | Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg3 | Gardalor.IpDevices.ChannelStreamTypes.Substream2| Gardalor.IpDevices.ChannelStreamTypes.Substream3
                            | Gardalor.IpDevices.ChannelStreamTypes.MotionJpeg4 | Gardalor.IpDevices.ChannelStreamTypes.RtspRtp1 | Gardalor.IpDevices.ChannelStreamTypes.RtspRtp2
                            | Gardalor.IpDevices.ChannelStreamTypes.RtspRtp3 | Gardalor.IpDevices.ChannelStreamTypes.RtspRtp4 });
    }
}
