/*
 * Registers two HomeNet device models, K200 and 2300, with the plugin host. The static constructor
 * fills ModelNamesByGuid and registers each model name with DeviceTypeRegistry; Initialize then
 * points logging at the host's camera log manager and calls RegisterK200 and Register2300 in that
 * order. Each registration builds a DevType_RegInfo with brand, capabilities, archive speeds, port
 * descriptors and sound codec. It adds a GetCameraService factory that wires archive, alarm and
 * per-channel stream provider types for one connection, then registers the video formats the model
 * accepts over HTTP. The using aliases below give local names to the concrete provider types used
 * in these factories.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO;
using MideDor.DevCon.PSIA.IO;
using System;
using System.Collections.Generic;
using MelnonexArchiveFragmentProvider = MelnonexArchiveSearch;
using EventStreamProvider2 = DynacolorDigitalOutputs;
using MelnonexArchivePlaybackStream = MelnonexArchiveSubStream;
using Ipc2NcxxxxxSubStream = MelnonexArchiveSubStream;
using GenericSubStream = MideDor.DevCon.AxyCam.Models.Alarm.AxyCamAdSeriesAlarmSubStream;
using PsiaArchiveSource = PsiaPtzControl;
using PsiaArchivePlaybackStream = ArchiveSubStreamProvider2;

/// <summary>
/// All registration goes through the IPluginHost handed to Initialize; the other public members
/// only report fixed identity values.
/// </summary>
public class MacroscopPlugin6 : IPlugin
{
    /// <summary>
    /// Same GUID text as the literals in the static constructor and RegisterK200; a change must be
    /// made in every place, since ModelNamesByGuid lookups compare GUIDs by value.
    /// </summary>
    public const string K200DeviceGuid = "26062FE4-6E7C-4F42-98ED-9ECCBB9D144B";

    public const string Model2300DeviceGuid = "C6C97A19-A028-4E39-96FB-03F9E2FF709D";

    public const string BrandName = "HomeNet";

    /// <summary>
    /// The Register methods read it with the indexer, which throws KeyNotFoundException if a model
    /// GUID is absent.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;

    /// <summary>
    /// Registers the 2300 model with a fixed G711AOutputSoundCodec, Melnonex archive types and a
    /// single capability set shared by its MJPEG and H264 streams.
    /// </summary>
    private void Register2300(IPluginHost b)
    {
        DevType_RegInfo devType_RegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid("C6C97A19-A028-4E39-96FB-03F9E2FF709D")
        };
        // Safe to index here because the static constructor has already added this GUID; the
        // runtime runs it before any static member is used.
        devType_RegInfo.DevTypeModelName = ModelNamesByGuid[devType_RegInfo.DeviceTypeGuid];
        devType_RegInfo.DevTypeBrandName = "HomeNet";
        // Raw flag set cast to DevType_Capabilities; it differs from the K200 value, so the two
        // models advertise different capability combinations.
        devType_RegInfo.Capabilities = (DevType_Capabilities)4284437uL;
        devType_RegInfo.StorageType = DeviceStorageType.DVR;
        // Ipc2NcxxxxxSubStream and MelnonexArchivePlaybackStream both alias
        // MelnonexArchiveSubStream, so the advertised speeds come from the same type that plays
        // the primary archive below.
        devType_RegInfo.ArchivePlaybackSpeeds = Ipc2NcxxxxxSubStream.SpeedSteps;
        devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devType_RegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(8000, 640);
        // Called with a connection's parameters and sub-stream list; each call builds a new
        // CameraService with its own provider instances, so none are shared between connections.
        devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService cameraService_17 = new CameraService(conParam, subParams)
            {
                ArchiveFragmentProvider = new MelnonexArchiveFragmentProvider(conParam),
                AlarmSource = new EventStreamProvider2(conParam)
            };
            // Fixed channel assignments; IO and Event share BELRAVIO_DD3_AlarmSubStream, while
            // AlarmSource is a separate EventStreamProvider2 instance.
            cameraService_17.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(MelnonexArchivePlaybackStream);
            cameraService_17.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(BELRAVIO_DD3_AlarmSubStream);
            cameraService_17.StreamProviderTypes[ChannelStreamTypes.Event] = typeof(BELRAVIO_DD3_AlarmSubStream);
            cameraService_17.StreamProviderTypes[ChannelStreamTypes.Sound] = typeof(GenericSubStream);
            SubStreamParameters[] array = subParams;
            // Runs after the fixed assignments, so if a sub-stream's primary or secondary channel
            // type equals one of those keys, BersanMjpegStreamProvider replaces it; with an empty
            // subParams only the fixed entries remain.
            foreach (SubStreamParameters subStreamParameters in array)
            {
                ChannelStreamTypes cSClass = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
                ChannelStreamTypes cSClass2 = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
                cameraService_17.StreamProviderTypes[cSClass] = typeof(BersanMjpegStreamProvider);
                cameraService_17.StreamProviderTypes[cSClass2] = typeof(BersanMjpegStreamProvider);
            }
            return cameraService_17;
        };
        // The device type is registered before its media streams, which refer to it by
        // DeviceTypeGuid.
        b.RegisterDevType(devType_RegInfo);
        // One call registers MJPEG and H264 over HTTP with the same capability set, unlike
        // RegisterK200, which builds a MediaStream_RegInfo per format.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(b, devType_RegInfo.DeviceTypeGuid, new VideoStreamFormats[2]
        {
            VideoStreamFormats.MJPEG,
            VideoStreamFormats.H264
        }, NetworkConnectionTypes.Http, new MediaStream_Capabilities
        {
            SupportedStreamTypes = ChannelStreamTypes.MainStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Sound | ChannelStreamTypes.Event | ChannelStreamTypes.IO | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream
        });
    }

    /// <summary>
    /// Runs before the first use of any static member, so ModelNamesByGuid is complete before
    /// Initialize's registrations index it; Add throws ArgumentException if the same GUID is added
    /// twice.
    /// </summary>
    static MacroscopPlugin6()
    {
        ModelNamesByGuid = new Dictionary<Guid, string>();
        ModelNamesByGuid.Add(new Guid("26062FE4-6E7C-4F42-98ED-9ECCBB9D144B"), "K200");
        ModelNamesByGuid.Add(new Guid("C6C97A19-A028-4E39-96FB-03F9E2FF709D"), "2300");
        // The loop only reads the dictionary, so indexing it while enumerating Keys does not
        // invalidate the enumerator.
        foreach (Guid key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }
    /// <summary>
    /// Builds a new Guid from the same literal on each read, so every caller sees an equal value;
    /// the explicit IPlugin.Id returns it.
    /// </summary>
    public Guid PluginId
    {
        get
        {
            return new Guid("31618978-E62C-4932-9D76-1083E7E045B4");
        }
    }
    Guid IPlugin.Id
    {
        get
        {
            return PluginId;
        }
    }
    public string Name
    {
        get
        {
            return "HomeNet";
        }
    }
    public string VendorName
    {
        get
        {
            return "Macroscop";
        }
    }
    /// <summary>
    /// The log manager is set before either model is registered, and K200 is always registered
    /// before 2300.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterK200(host);
        Register2300(host);
    }

    /// <summary>
    /// Registers the K200 model: its output codec is resolved per connection, its archive uses the
    /// PSIA types, and each of four HTTP video formats gets its own MediaStream_RegInfo.
    /// </summary>
    private void RegisterK200(IPluginHost b)
    {
        DevType_RegInfo devType_RegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid("26062FE4-6E7C-4F42-98ED-9ECCBB9D144B")
        };
        devType_RegInfo.DevTypeModelName = ModelNamesByGuid[devType_RegInfo.DeviceTypeGuid];
        devType_RegInfo.DevTypeBrandName = "HomeNet";
        // Speeds come from PsiaArchiveStream, while the primary archive provider set in the
        // factory is PsiaArchivePlaybackStream, an alias of ArchiveSubStreamProvider2.
        devType_RegInfo.ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps;
        devType_RegInfo.Capabilities = (DevType_Capabilities)4808725uL;
        devType_RegInfo.StorageType = DeviceStorageType.DVR;
        devType_RegInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        // Each call constructs a new IsapiTwoWayAudioChannel from the connection's parameters and
        // returns the codec it reports, paired with the DynamicOutputSoundCodec set above.
        devType_RegInfo.GetOutputSoundCodec = (ConnectionParameters conParam) =>
        {
            return new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
        };
        devType_RegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        devType_RegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService cameraService_17 = new CameraService(conParam, subParams)
            {
                ArchiveSourceProvider = new PsiaArchiveSource(conParam),
                AlarmSource = new PsiaIoPortControl(conParam)
            };
            cameraService_17.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(Psia_AlarmSubStream);
            cameraService_17.StreamProviderTypes[ChannelStreamTypes.Sound] = typeof(VeldedorAudioSubStream);
            cameraService_17.StreamProviderTypes[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);
            // Unlike the 2300, the K200 service sets both ArchiveSourceProvider and
            // ArchiveFragmentProvider.
            cameraService_17.ArchiveFragmentProvider = new ArchiveFragmentProvider3(conParam, null, null);
            cameraService_17.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(PsiaArchivePlaybackStream);
            SubStreamParameters[] array = subParams;
            // As in Register2300, this loop overwrites any fixed entry whose key matches a
            // sub-stream's primary or secondary channel type, here with SoundSubStreamProvider.
            foreach (SubStreamParameters subStreamParameters in array)
            {
                ChannelStreamTypes cSClass = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
                ChannelStreamTypes cSClass2 = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);
                cameraService_17.StreamProviderTypes[cSClass] = typeof(SoundSubStreamProvider);
                cameraService_17.StreamProviderTypes[cSClass2] = typeof(SoundSubStreamProvider);
            }
            return cameraService_17;
        };
        b.RegisterDevType(devType_RegInfo);
        // MJPEG is registered without MainStream and Extra2Stream, which the MPEG4, H264 and H265
        // entries include.
        MediaStream_RegInfo mediaStream_RegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devType_RegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http
        };
        mediaStream_RegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Sound | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream;
        MediaStream_RegInfo mediaStream_Info = mediaStream_RegInfo;
        b.RegisterMediaStreamInfo(mediaStream_Info);
        MediaStream_RegInfo mediaStream_RegInfo2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devType_RegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Http
        };
        mediaStream_RegInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Sound | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream;
        MediaStream_RegInfo mediaStream_Info2 = mediaStream_RegInfo2;
        b.RegisterMediaStreamInfo(mediaStream_Info2);
        MediaStream_RegInfo mediaStream_RegInfo3 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devType_RegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http
        };
        mediaStream_RegInfo3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Sound | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream;
        MediaStream_RegInfo mediaStream_Info3 = mediaStream_RegInfo3;
        b.RegisterMediaStreamInfo(mediaStream_Info3);
        MediaStream_RegInfo mediaStream_RegInfo4 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devType_RegInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Http
        };
        mediaStream_RegInfo4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Sound | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.MainArchiveStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream;
        MediaStream_RegInfo mediaStream_Info4 = mediaStream_RegInfo4;
        // H265 alone is passed to MediaStreamRegistrar.RegisterIfKnownFormat rather than directly
        // to b.RegisterMediaStreamInfo like the other three formats.
        MediaStreamRegistrar.RegisterIfKnownFormat(b, mediaStream_Info4);
    }
}
