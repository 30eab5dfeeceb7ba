/*
 * Registers two camera device types with the plugin host and tells it how to build their camera
 * services. The static constructor fills DeviceModelNames and registers each model with
 * DeviceTypeRegistry before any instance is used. Initialize then registers the series type,
 * served by OnvifFrameProvider, and the second type, served by CameraService. Each registration
 * supplies a device type description whose GetCameraService factory maps channel stream types to
 * provider classes. It then adds media stream descriptions listing the stream types the host may
 * request.
 */
using DefaultSubStreamProvider = ArchiveSubStreamProvider2;
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using MideDor.DevCon.PSIA.IO;


public class MacroscopPlugin35 : IPlugin
{
    public const string SeriesDeviceTypeGuid = "C691B04B-91C2-452E-A5BD-EF807BABD3D1";           //ST-series
    public const string St711DeviceTypeGuid = "E734227D-E53C-4467-B358-1A65D44D1B42";    //ST-711 IP PRO
    public const string BRAND_NAME = "ST";
    /// <summary>
    /// Public, static and mutable. Both registration methods look up model names here by device
    /// Guid, so both Guid constants must be keys.
    /// </summary>
    public static Dictionary<Guid, string> DeviceModelNames;                      

    static MacroscopPlugin35 ()
	{
        DeviceModelNames = new Dictionary<Guid, string>();
        // Dictionary.Add throws ArgumentException on a duplicate key, so the two Guid constants
        // must differ.
        DeviceModelNames.Add(new Guid(SeriesDeviceTypeGuid), "ST-series");
        DeviceModelNames.Add(new Guid(St711DeviceTypeGuid), "ST-711 IP PRO");
        foreach (var key in DeviceModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, DeviceModelNames[key]);
        }
    }

    public Guid Id
    {
        // Builds a new Guid on each read, always with the same value.
        get { return new Guid("06AD2EAC-6FAF-402A-8420-A1F6B2F7BC32"); }
    }

    public string Name
    {
        get { return BRAND_NAME; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }


    /// <summary>
    /// The series type is registered before the second device type.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterNormalDevice(host);
        RegisterXbeDevice(host);
    }

    private void RegisterNormalDevice(IPluginHost host)
    {
        var dti = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(SeriesDeviceTypeGuid),
            GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new StDeviceFinder(), new System.Net.NetworkCredential("admin", "12345")),
        };

        // The indexer throws KeyNotFoundException if this Guid was not added in the static
        // constructor.
        dti.DevTypeModelName = DeviceModelNames[dti.DeviceTypeGuid];
        dti.DevTypeBrandName = this.Name;
        dti.Capabilities = DevType_Capabilities.HasZoom | DevType_Capabilities.Ptz | DevType_Capabilities.Discovery;
        dti.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { 
            new ExternalNetworkPortDescriptor(80, 8000, "OnvifPort", "OnvifPortComment", NetworkPortType.Tcp, System.Net.Sockets.ProtocolType.Tcp), 
            NetworkPortCatalog.DefaultPortDescriptor};

        // Runs once for each camera connection. Each call builds a new OnvifFrameProvider and
        // binds its stream classes.
        dti.GetCameraService = (conParams, subParams) =>
        {
            var cameraService = new OnvifFrameProvider(conParams, subParams);
            // These three stream types always go to AlternativeStreamProvider, whatever the
            // substream count.
            cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(AlternativeStreamProvider);
            cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(AlternativeStreamProvider);
            cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(AlternativeStreamProvider);

            // Primary and ExtraStream get the alternative provider only when exactly two substreams
            // are configured; with any other count the service's own defaults for them stay in
            // place.
            if (subParams.Length == 2)
            {
                cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(AlternativeStreamProvider);
                cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AlternativeStreamProvider);
            }

            return cameraService;
        };

        // Passed as a method group, so the host runs the probe itself when it needs the extra
        // capabilities.
        dti.GetAdditionalCapabilities = OnvifCapabilityProbe.Get;
        host.RegisterDevType(dti);


        //Регистрируем медиапотоки Основной поток:
        var msi = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(SeriesDeviceTypeGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Tcp,
        };
        // These five stream types are exactly the ones the factory above can bind to
        // AlternativeStreamProvider.
        msi.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
        // Declares a two-element array of extra parameters without filling its entries.
        msi.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(msi);
    }

    private void RegisterXbeDevice(IPluginHost host)
    {
        var dti = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(St711DeviceTypeGuid),
        };

        // Same lookup as for the series type, here keyed by the second Guid constant.
        dti.DevTypeModelName = DeviceModelNames[dti.DeviceTypeGuid];
        dti.DevTypeBrandName = this.Name;
        // Playback speed steps are taken from the PsiaArchiveStream class.
        dti.ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps;
        dti.Capabilities = 
            DevType_Capabilities.HasZoom |
            DevType_Capabilities.Ptz | 
            DevType_Capabilities.Discovery | 
            DevType_Capabilities.DeviceParamsSupport |
            DevType_Capabilities.DeviceParamsSupport | 
            DevType_Capabilities.Ptz |
            DevType_Capabilities.Ptz;

        dti.StorageType = DeviceStorageType.DVR;
        dti.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        // Creates a new IsapiTwoWayAudioChannel on each call and returns only its output sound
        // codec.
        dti.GetOutputSoundCodec = conParam =>
            {
                return new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
            };

        dti.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { 
            NetworkPortCatalog.DefaultPortDescriptor };
        dti.GetCameraService = (conParams, subParams) =>
        {
            // Each camera service gets its own PsiaIoPortControl built from the same connection
            // parameters as the service.
            var cameraService = new CameraService(conParams, subParams) { AlarmSource = new PsiaIoPortControl(conParams) };
            cameraService.StreamClasses[ChannelStreamTypes.IO] = typeof(Psia_AlarmSubStream);
            cameraService.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(VeldedorAudioSubStream);
            cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);

            // The archive provider is built from the connection parameters alone, with its other
            // two arguments null.
            cameraService.ArchiveProvider = new ArchiveFragmentProvider3(conParams, null, null);

            // PrimaryArchive is set before the per-substream loop, so a substream mapping to the
            // same type overwrites it.
            cameraService.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(DefaultSubStreamProvider);

            // Each substream binds both its primary and its secondary channel type to
            // SoundSubStreamProvider. With two substreams, up to four entries are written, fewer
            // when the converted types coincide.
            foreach (var stype in subParams)
            {
                ChannelStreamTypes preview = StreamTypeExtensions.ToPrimaryChannelType(stype.StreamType);
                ChannelStreamTypes subStream = StreamTypeExtensions.ToSecondaryChannelType(stype.StreamType);
                cameraService.StreamClasses[preview] = typeof(SoundSubStreamProvider);
                cameraService.StreamClasses[subStream] = typeof(SoundSubStreamProvider);
            }

            return cameraService;
        };

        // As with the series type, the device type is registered before its media stream
        // descriptions.
        host.RegisterDevType(dti);


        //Регистрируем медиапотоки Основной поток:
        var msi = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(St711DeviceTypeGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Tcp,
        };
        // Compared with the series type, this H.264 list adds the audio, I/O, archive and Extra2
        // stream types.
        msi.Capabilities.SupportedStreamTypes = 
                ChannelStreamTypes.Primary 
                | ChannelStreamTypes.MdStream 
                | ChannelStreamTypes.PrimarySecondary 
                | ChannelStreamTypes.ExtraArchiveStream
                | ChannelStreamTypes.ExtraStream
                | ChannelStreamTypes.AudioDirect
                | ChannelStreamTypes.IO
                | ChannelStreamTypes.PrimaryArchive 
                | ChannelStreamTypes.Extra2Stream
                | ChannelStreamTypes.Extra2ArchiveStream
                | ChannelStreamTypes.SecondaryArchive;
        // The H.264 and MJPEG descriptions share the same device Guid, so the host sees two stream
        // formats for one device type.
        host.RegisterMediaStreamInfo(msi);

        //Регистрируем медиапотоки MJPEG:
        var msiMjpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(St711DeviceTypeGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
        };
        // MJPEG omits PrimarySecondary and ExtraArchiveStream, so those stream types are offered only in
        // H.264.
        msiMjpeg.Capabilities.SupportedStreamTypes = 
            ChannelStreamTypes.Primary 
            | ChannelStreamTypes.MdStream 
            | ChannelStreamTypes.ExtraStream
            | ChannelStreamTypes.AudioDirect
            | ChannelStreamTypes.IO
            | ChannelStreamTypes.PrimaryArchive
            | ChannelStreamTypes.Extra2Stream
            | ChannelStreamTypes.Extra2ArchiveStream
            | ChannelStreamTypes.SecondaryArchive;
        host.RegisterMediaStreamInfo(msiMjpeg);
    }
}
