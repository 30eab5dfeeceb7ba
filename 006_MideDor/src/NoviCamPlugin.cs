/*
 * Registers four device models of one brand with the host. The static constructor fills ModelNames
 * and adds each model to DeviceTypeRegistry once per process. Initialize then registers the four
 * device types in turn. Each is a DevType_RegInfo whose GetCameraService factory maps channel
 * stream types to provider classes, followed by media stream entries that list the formats and
 * channel types it offers. The first three types are built here in full, each with its own
 * capabilities, discovery and stream wiring; the fourth is handed to
 * AkTechnologyPlugin.CreateDevTypeRegInfo.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.VeldeDor.Discovery;
using MideDor.DevCon.NoviCAM.Models.Detection;
using MideDor.DevCon.PSIA.IO;
// Joined: the Veldedor-family drivers these names mean, as the built ISAPI/PSIA registrars bind them.
using VeldeDor_MjpegSubStream = PsiaMjpegStream;
using NoviCAM_TrackletExtendingCameraService = PsiaPtzControl;
using NoviCam_ArchiveSubStream = ArchiveSubStreamProvider2;
using IsapiDeviceVerificator = MatchingVerificator;

public class NoviCamPlugin : IPlugin
{
    #region MAIN INFO
    public Guid Id{get { return new Guid("832E1BEF-B86A-48AB-919E-895719CC64A1"); }}
    public string Name { get { return Brand; } }
    public string VendorName { get { return "Macroscop"; } }
    public const string Brand = "NOVIcam";
    #endregion

    #region Models parametrs
    /// <summary>
    /// These strings are parsed with new Guid both in the static constructor and in the
    /// registration methods, so ModelNames lookups work only while the constants and the keys added
    /// below stay equal.
    /// </summary>
    const string NoviCAMPro_1_0_Id = "34EBCA38-B096-4539-91B6-EC05B9FB5733";
    const string Pro_Series = "8811E4C3-D76D-414C-AA92-19D0BD72AD3E";
    const string LTV_Clone = "D2EE4A92-9974-4835-BD6A-009A9703C59C";
    const string HiSilicon = "4DA82E61-383C-451A-8F25-F14FA4D63DBA";
    /// <summary>
    /// Public and mutable; every registration method reads ModelNames[guid], and the Dictionary
    /// indexer throws KeyNotFoundException if that GUID was never added.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();
    static NoviCamPlugin()
    {
        // Add throws ArgumentException on a repeated key, so the four constants must stay distinct
        // or the type initializer fails and the class cannot be used.
        ModelNames.Add(new Guid(NoviCAMPro_1_0_Id), "IP-series");
        ModelNames.Add(new Guid(Pro_Series), "Pro Nxxxx");
        ModelNames.Add(new Guid(LTV_Clone), "Pro xxxx");
        ModelNames.Add(new Guid(HiSilicon), "BASIC 3x, 5x (HiSilicon)");
        foreach (Guid guid in NoviCamPlugin.ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, NoviCamPlugin.ModelNames[guid]);
    }
    #endregion

    #region Ports
    /// <summary>
    /// Both numeric arguments are 34567 and both type arguments are TCP; only the first device type
    /// lists this port, alongside the default descriptor.
    /// </summary>
    public static ExternalNetworkPortDescriptor CaldabexDetectionPort = new ExternalNetworkPortDescriptor(
        34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Tcp, ProtocolType.Tcp);
    #endregion

    public void Initialize(IPluginHost host)
    {
        // Each call registers its device type and its streams before the next call starts, so a
        // throw in one leaves the later types unregistered.
        RegisterDeviceType_MideDor(host);
        RegisterDeviceType_DreamCatch_IPx(host);
        RegisterDeviceType_LTV_Clone(host);
        RegisterDeviceType_HiSilicon(host);
    }
    /// <summary>
    /// Registers the first model as a live-only type: there is no Archive capability and no
    /// discovery kit, and output sound uses a fixed G711AOutputSoundCodec.
    /// </summary>
    void RegisterDeviceType_MideDor(IPluginHost host)
    {
        Guid devType = new Guid(NoviCAMPro_1_0_Id);
        DevType_RegInfo deviceTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = devType,
            DevTypeModelName = ModelNames[devType],
            DevTypeBrandName = Brand,
            Capabilities = DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.EventStreamSupported | DevType_Capabilities.MotionDetection
            | DevType_Capabilities.OutputSound | DevType_Capabilities.ExternalNetworkPorts,
            SupportedOutputSoundCodec = new G711AOutputSoundCodec(320),
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor, CaldabexDetectionPort },

            GetCameraService = (conParam, subParams) =>
            {
                CameraService cameraService = new CameraService(conParam, subParams);
                // IO, AudioDirect and MdStream are all bound to the same detection substream
                // class.
                cameraService.StreamClasses[ChannelStreamTypes.IO] = typeof(NoviCAM_DetectionSubStream);
                cameraService.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(NoviCAM_DetectionSubStream);
                cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(NoviCAM_DetectionSubStream);

                cameraService.StreamClasses[ChannelStreamTypes.Primary] = typeof(VeldeDor_MjpegSubStream);
                cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(VeldeDor_MjpegSubStream);
                // The extra channels are bound only when exactly two substream parameter sets
                // arrive; with one or three, ExtraStream and ExtraArchiveStream stay unmapped, and
                // a null subParams throws here.
                if (subParams.Length == 2)
                {
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(VeldeDor_MjpegSubStream);
                    cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(VeldeDor_MjpegSubStream);
                }
                return cameraService;
            }
        };
        host.RegisterDevType(deviceTypeInfo);
        // Only an H264 entry over HTTP is registered for this type.
        MediaStream_RegInfo streamInfo = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = deviceTypeInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream
                     |ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO
            }
        };
        host.RegisterMediaStreamInfo(streamInfo);
    }
    /// <summary>
    /// Registers the Pro_Series GUID with archive on device storage, playback speeds from
    /// PsiaArchiveStream.SpeedSteps, and discovery through ProSeries_Discovery.
    /// </summary>
    void RegisterDeviceType_DreamCatch_IPx(IPluginHost host)
    {
        Guid devType = new Guid(Pro_Series);
        DevType_RegInfo deviceTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = devType,
            DevTypeModelName = ModelNames[devType],
            DevTypeBrandName = Brand,
            GetDiscoveryKit = ProSeries_Discovery,
            ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps,
            Capabilities = DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.EventStreamSupported | DevType_Capabilities.Archive
            | DevType_Capabilities.OutputSound | DevType_Capabilities.OutputSound | DevType_Capabilities.ExternalNetworkPorts
            | DevType_Capabilities.MotionDetection | DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters,
            StorageType = DeviceStorageType.OnDevice,
            SupportedOutputSoundCodec = new DynamicOutputSoundCodec(),
            GetOutputSoundCodec = (conParam) =>
            {
                // The registered SupportedOutputSoundCodec is a DynamicOutputSoundCodec. The
                // concrete codec comes from this callback, which creates a new two-way audio
                // channel object for the connection on each call and asks it for its codec.
                return new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
            },
            ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor },
            GetCameraService = (conParam, subParams) =>
            {
                // Each camera service gets new archive source and alarm source objects, both built
                // from the same connection parameters.
                var cameraService = new CameraService(conParam, subParams)
                {
                    ArchiveSourceProvider = new NoviCAM_TrackletExtendingCameraService(conParam),
                    AlarmSource = new PsiaIoPortControl(conParam)
                };
                cameraService.StreamClasses[ChannelStreamTypes.IO] = typeof(Psia_AlarmSubStream);
                cameraService.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(VeldedorAudioSubStream);
                cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(AlertStreamFrameProvider);
                cameraService.ArchiveFragmentProvider = new ArchiveFragmentProvider3(conParam, null, null);
                cameraService.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(NoviCam_ArchiveSubStream);
                // Each substream binds both its primary and its secondary channel type, derived
                // from its StreamType, to SoundSubStreamProvider. With no substreams, only the
                // fixed IO, audio, motion and archive classes above are bound.
                foreach (SubStreamParameters subStreamParameters in subParams)
                {
                    var mainStreamType = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
                    var extraStreamType = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);

                    cameraService.StreamClasses[mainStreamType] = typeof(SoundSubStreamProvider);
                    cameraService.StreamClasses[extraStreamType] = typeof(SoundSubStreamProvider);
                }
                return cameraService;
            }
        };
        host.RegisterDevType(deviceTypeInfo);
        // MJPEG is offered on the extra and extra-archive channels plus audio, motion, IO, event
        // and sound, but not on Primary or PrimarySecondary.
        MediaStream_RegInfo streamInfo_1 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = deviceTypeInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.Mjpeg,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO
                            | ChannelStreamTypes.IO | ChannelStreamTypes.Event | ChannelStreamTypes.Sound | ChannelStreamTypes.Event
            }
        };
        // H264 and H265 share the same channel list, which is the MJPEG list plus Primary and
        // PrimarySecondary.
        MediaStream_RegInfo streamInfo_2 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = deviceTypeInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
                            | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO
                            | ChannelStreamTypes.IO | ChannelStreamTypes.Event | ChannelStreamTypes.Sound | ChannelStreamTypes.Event
            }
        };
        MediaStream_RegInfo streamInfo_3 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = deviceTypeInfo.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.H265,
            ConnectionType = NetworkConnectionTypes.Http,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
                            | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO
                            | ChannelStreamTypes.IO | ChannelStreamTypes.Event | ChannelStreamTypes.Sound | ChannelStreamTypes.Event
            }
        };
        host.RegisterMediaStreamInfo(streamInfo_1);
        host.RegisterMediaStreamInfo(streamInfo_2);
        // The H265 entry goes through MediaStreamRegistrar.RegisterIfKnownFormat instead of
        // host.RegisterMediaStreamInfo, which the two entries above use.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, streamInfo_3);
    }
    /// <summary>
    /// Built by assigning properties rather than with an initializer. This type has no Archive,
    /// motion detection or output sound capability and lists only the default port.
    /// </summary>
    void RegisterDeviceType_LTV_Clone(IPluginHost host)
    {
        DevType_RegInfo deviceTypeInfo = new DevType_RegInfo();
        deviceTypeInfo.DeviceTypeGuid = new Guid(LTV_Clone);
        deviceTypeInfo.DevTypeBrandName = Brand;
        deviceTypeInfo.DevTypeModelName = ModelNames[deviceTypeInfo.DeviceTypeGuid];
        deviceTypeInfo.Capabilities = DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.EventStreamSupported
            | DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters;
        deviceTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };
        // A new kit is built on each call, pairing an IsapiDeviceFinder with a MatchingVerificator
        // (through the IsapiDeviceVerificator alias) and a fixed default credential.
        deviceTypeInfo.GetDiscoveryKit = () =>
        {
            DiscoveryKit output = new DiscoveryKit();
            output.AddTools(new IsapiDeviceFinder(), new IsapiDeviceVerificator());
            output.AuthInformation = new NetworkCredential("admin", "12345");
            return output;
        };
        deviceTypeInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService cameraService = new CameraService(conParam, subParams);
            cameraService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(IsapiAnalystSubstream);
            foreach (SubStreamParameters subStreamParameters in subParams)
            {
                var mainStreamType = StreamTypeExtensions.ToPrimaryChannelType(subStreamParameters.StreamType);
                var extraStreamType = StreamTypeExtensions.ToSecondaryChannelType(subStreamParameters.StreamType);

                cameraService.StreamClasses[mainStreamType] = typeof(SoundSubStreamProvider);
                cameraService.StreamClasses[extraStreamType] = typeof(SoundSubStreamProvider);
            }
            return cameraService;
        };
        host.RegisterDevType(deviceTypeInfo);
        // All three formats are passed with one shared capability set, so MJPEG, H264 and H265 get
        // the same channel types here, unlike the per-format lists of the previous type.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, deviceTypeInfo.DeviceTypeGuid,
            new VideoStreamFormats[] { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.Mjpeg },
            NetworkConnectionTypes.Http,
            new MediaStream_Capabilities()
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream
                    | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO | ChannelStreamTypes.Event | ChannelStreamTypes.Sound | ChannelStreamTypes.Event
            });
    }
    /// <summary>
    /// Static, unlike the other three registration methods. All capability, discovery and stream
    /// wiring for this model is left to AkTechnologyPlugin.CreateDevTypeRegInfo, which is called
    /// with the brand, the model name and false.
    /// </summary>
    static void RegisterDeviceType_HiSilicon(IPluginHost host)
    {
        Guid devType = new Guid(HiSilicon);
        AkTechnologyPlugin.CreateDevTypeRegInfo(host, devType, Brand, ModelNames[devType], false);
    }

    /// <summary>
    /// Unanchored and case-insensitive, so it matches NCP followed by at least one digit anywhere
    /// in the text; for example, "x-ncp2031" matches on "ncp2031".
    /// </summary>
    readonly Regex _ModelSaltissimoVeldedorRegulars = new Regex(@"NCP\d+", RegexOptions.IgnoreCase);
    /// <summary>
    /// Assigned to GetDiscoveryKit as a method group, so each call builds a new kit with an ONVIF
    /// finder, a priority verificator that uses this instance's regex, and a fixed default
    /// credential.
    /// </summary>
    DiscoveryKit ProSeries_Discovery()
    {
        DiscoveryKit output = new DiscoveryKit();
        output.AddTools(
            new OnvifDeviceFinder(),
            new PriorityDeviceVerificator(VeldedorPriority.LTVClone, null, _ModelSaltissimoVeldedorRegulars, RegexVerificationFlags.None)
            );
        output.AuthInformation = new NetworkCredential("admin", "12345");
        return output;
    }
}
