/*
 * Registers camera device types with a plugin host. The NoviCamPlugin static constructor fills the
 * shared SupportedModels table and the detection port descriptor before any instance exists.
 * Initialize then registers two NoviCAM types. For each it builds a DevType_RegInfo, hands it to
 * the host, and registers one or more media stream formats that point back to it through the same
 * GUID. Each registration supplies a GetCameraService factory that maps channel stream types to
 * stream classes. DeviceRegistrar runs the same sequence for any GUID, brand and model, using
 * ONVIF-based stream classes, a fixed resolution list and a device-parameter setter.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MideDor.DevCon.VeldeDor.Discovery;
using MideDor.DevCon.NoviCAM.Models.Detection;
using MideDor.DevCon.PSIA.IO;
using MideDor.DevCon.Uniview.Models.UniviewCam.Detection;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Util;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class NoviCamPlugin : IPlugin
{
    /// <summary>
    /// Case-insensitive and unanchored, so it matches "NCP" followed by at least one digit anywhere
    /// in the text. For example, "ncp1234" matches, and so does "XNCP12-A", but "NCP-12" does not.
    /// </summary>
    private readonly Regex _rxNcpPattern = new Regex(@"NCP\d+", RegexOptions.IgnoreCase);

    #region Constants
    public const string IpSeriesDevTypeGuid = "34EBCA38-B096-4539-91B6-EC05B9FB5733";
    public const string ProNxxxxDeviceTypeGuid = "8811E4C3-D76D-414C-AA92-19D0BD72AD3E";

    public const string BrandName = "NOVIcam";

    /// <summary>
    /// Public, static and mutable. It is keyed by the parsed GUID constants and filled only in the
    /// static constructor. Both registration methods index it, so each device type GUID they use
    /// needs an entry here.
    /// </summary>
    public static Dictionary<Guid, string> SupportedModels;
    #endregion
    /// <summary>
    /// Runs once, before Initialize and before any static member is read. That guarantees
    /// SupportedModels and Caldabex6xxxDetectionPort are filled when the registration methods index
    /// the dictionary and build their port lists. Dictionary.Add throws on a repeated key, so the
    /// two GUID constants must stay distinct.
    /// </summary>
    static NoviCamPlugin()
    {
        SupportedModels = new Dictionary<Guid, string>();

        // This is the only assignment to Caldabex6xxxDetectionPort. Only the IP-series
        // registration puts it in a port list.
        Caldabex6xxxDetectionPort = new ExternalNetworkPortDescriptor(34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.Input, ProtocolType.Tcp);

        SupportedModels.Add(new Guid(IpSeriesDevTypeGuid), "IP-series");
        SupportedModels.Add(new Guid(ProNxxxxDeviceTypeGuid), "Pro Nxxxx");

        // Passes each model to DeviceTypeRegistry with the same GUID and name that the
        // registration methods later copy into DevTypeModelName.
        foreach (var keyPair in SupportedModels)
        {
            DeviceTypeRegistry.RegisterModel(keyPair.Key, keyPair.Value);
        }
    }

    /// <summary>
    /// Builds a new Guid from the same literal on each read, so every read returns an equal value.
    /// </summary>
    public Guid PluginId => new Guid("832E1BEF-B86A-48AB-919E-895719CC64A1");
    /// <summary>
    /// The explicit interface member forwards to PluginId, so the host and direct callers see the
    /// same identifier.
    /// </summary>
    Guid IPlugin.Id => PluginId;
    public string Name => BrandName;
    public string VendorName => "LtvGorizont";

    /// <summary>
    /// Registers the IP-series type first and the Pro Nxxxx type second. Both read SupportedModels,
    /// which the static constructor has already filled.
    /// </summary>
    public void Initialize(IPluginHost host)
    { 
        #region IP-series
        RegisterDevTypeIpSeries(host);
        #endregion
        #region Pro Nxxxx
        RegisterDevTypeNvix(host);
        #endregion
    }

    /// <summary>
    /// Returns a new kit on each call: an ONVIF finder plus a regex verificator that uses
    /// _rxNcpPattern. The kit's AuthInformation is set to a fixed credential pair. Only the Pro
    /// Nxxxx registration refers to this method, so the IP-series type is registered without a
    /// discovery kit.
    /// </summary>
    private DiscoveryKit GetDiscoveryKit()
    {
        DiscoveryKit discoveryKit = new DiscoveryKit();
        discoveryKit.AddTools(new OnvifDeviceFinder(), new PriorityRegexVerificator(VeldedorPriority.LTVClone, null, _rxNcpPattern, RegexVerificationFlags.None));
        discoveryKit.AuthInformation = new NetworkCredential("admin", "12345");
        return discoveryKit;
    }

    #region IP-series

    public static ExternalNetworkPortDescriptor Caldabex6xxxDetectionPort;

    private void RegisterDevTypeIpSeries(IPluginHost host)
    {
        DevType_RegInfo devTypeReg = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(IpSeriesDevTypeGuid)
        };

        // The indexer throws KeyNotFoundException if the GUID has no entry in SupportedModels.
        // Changing a GUID constant therefore also needs the matching static-constructor Add.
        devTypeReg.DevTypeModelName = SupportedModels[devTypeReg.DeviceTypeGuid];     // IP-серия
        devTypeReg.DevTypeBrandName = BrandName;

        devTypeReg.Capabilities = DevType_Capabilities.HasWebPage |
                                  DevType_Capabilities.PTZFunctionality |
                                  DevType_Capabilities.OutSensors2 |
                                  DevType_Capabilities.RealDeviceArchive |
                                  DevType_Capabilities.OutputSound;

        // The codec constructor receives 20 * 16 = 320. This type uses one fixed codec, whereas
        // the Pro Nxxxx type picks its codec per connection.
        devTypeReg.SupportedOutputSoundCodec = new G711AOutputSoundCodec(20 * 16);

        // RTSP plus the detection port. Among the shown registrations, only this type declares the
        // detection port.
        devTypeReg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            CommonNetworkPorts.RtspPort,
            Caldabex6xxxDetectionPort
        };

        // Maps each channel stream type to a stream class. Detection and both IVA line types use
        // NoviCAM_DetectionSubStream, and the frame types use NoviCamDetectionStreamProvider.
        devTypeReg.GetCameraService = (conParam, subParams) =>
        {
            var camService = new CameraService(conParam, subParams);
            camService.StreamClasses[ChannelStreamTypes.DetectionSubStream] = typeof(NoviCAM_DetectionSubStream);
            camService.StreamClasses[ChannelStreamTypes.IVASubStreamLine] = typeof(NoviCAM_DetectionSubStream);
            camService.StreamClasses[ChannelStreamTypes.IVAOriginalSubStreamLine] = typeof(NoviCAM_DetectionSubStream);
            camService.StreamClasses[ChannelStreamTypes.MainSubStreamFrame] = typeof(NoviCamDetectionStreamProvider);
            camService.StreamClasses[ChannelStreamTypes.SecondarySubStreamFrame] = typeof(NoviCamDetectionStreamProvider);
            // The original-frame entries are added only when subParams has exactly two elements.
            // With one or three elements those stream types get no class. A null subParams would
            // throw at Length.
            if (subParams.Length == 2)
            {
                camService.StreamClasses[ChannelStreamTypes.MainSubStreamOriginalFrame] = typeof(NoviCamDetectionStreamProvider);
                camService.StreamClasses[ChannelStreamTypes.SecondarySubStreamOriginalFrame] = typeof(NoviCamDetectionStreamProvider);
            }

            return camService;
        };

        // Registered before its media stream entries, which refer to this type only through
        // DeviceTypeGuid.
        host.RegisterDevType(devTypeReg);

        // The only format registered for this type: RTSP H.264.
        MediaStream_RegInfo mediaReg2 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeReg.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.RtspH264,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };
        // Lists MainSubStreamOriginalFrame but not SecondarySubStreamOriginalFrame. The Pro Nxxxx
        // H.264 entry lists both.
        mediaReg2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainSubStreamFrame |
                                                  ChannelStreamTypes.MainSubStreamOriginalFrame |
                                                  ChannelStreamTypes.SecondarySubStreamFrame |
                                                  ChannelStreamTypes.IVASubStreamLine |
                                                  ChannelStreamTypes.IVAOriginalSubStreamLine |
                                                  ChannelStreamTypes.DetectionSubStream;

        host.RegisterMediaStreamInfo(mediaReg2);
    }

    #endregion
    #region Pro Nxxxx

    /// <summary>
    /// Registers the Pro Nxxxx type. It has a discovery kit, an SD-card archive, a per-connection
    /// sound codec, and three RTSP formats (JPEG, H.264, MPEG-4).
    /// </summary>
    private void RegisterDevTypeNvix(IPluginHost host)
    {
        DevType_RegInfo devTypeReg = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(ProNxxxxDeviceTypeGuid)
        };

        devTypeReg.DevTypeModelName = SupportedModels[devTypeReg.DeviceTypeGuid];
        devTypeReg.DevTypeBrandName = BrandName;
        // Assigned as a method group, so each time the host asks for a kit it gets a freshly built
        // DiscoveryKit.
        devTypeReg.GetDiscoveryKit = GetDiscoveryKit;
        devTypeReg.ArchivePlaybackSpeeds = ArchiveStreamBase.ArchivePlaybackSpeeds;

        devTypeReg.Capabilities = DevType_Capabilities.HasWebPage       |
                                  DevType_Capabilities.InSensors2       |
                                  DevType_Capabilities.OutSensors2      |
                                  DevType_Capabilities.HasSeparateVideoSubStreamsSetupPages |
                                  DevType_Capabilities.RealDeviceArchive |
                                  DevType_Capabilities.OutputSound      |
                                  DevType_Capabilities.HintFieldsOfViewAvailable;


        devTypeReg.StorageType = DeviceStorageType.SDCard;

        // DynamicOutputSoundCodec is set as the declared codec. The concrete codec is resolved per
        // connection by the next line, which builds a new SoundCodecFactory for each call.
        devTypeReg.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        devTypeReg.GetOutputSoundCodec = (conParam) => new SoundCodecFactory(conParam).GetOutputSoundCodec();

        devTypeReg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            CommonNetworkPorts.RtspPort
        };

        // Unlike the IP-series factory, this one also attaches a PTZ controller, an event provider
        // and an archive provider, each built from the same connection parameters.
        devTypeReg.GetCameraService = (conParam, subParams) =>
        {
            var camService = new CameraService(conParam, subParams)
            {
                PtzController = new PtzChannelController(conParam),
                EventProvider = new IsapiBase(conParam)
            };
            camService.StreamClasses[ChannelStreamTypes.DetectionSubStream] = typeof(Psia_AlarmSubStream);
            camService.StreamClasses[ChannelStreamTypes.IVASubStreamLine] = typeof(AlarmSubstream);
            camService.StreamClasses[ChannelStreamTypes.IVAOriginalSubStreamLine] = typeof(AlertStreamBase);
            camService.StreamClasses[ChannelStreamTypes.MainSubStreamFrame] = typeof(ElderSiblingMjpegSubStreamLine);
            camService.StreamClasses[ChannelStreamTypes.SecondarySubStreamFrame] = typeof(ElderSiblingMjpegSubStreamLine);
            // The archive provider is created once per camera service. ArchivePlaybackService is
            // registered as the class for ArchiveSubStream.
            camService.ArchiveProvider = new ArchiveFragmentProvider(conParam, null, null);
            camService.StreamClasses[ChannelStreamTypes.ArchiveSubStream] = typeof(ArchivePlaybackService);
            // The same two-element rule as in the IP-series factory: original-frame classes are
            // registered only when subParams has exactly two entries.
            if (subParams.Length == 2)
            {
                camService.StreamClasses[ChannelStreamTypes.MainSubStreamOriginalFrame] = typeof(ElderSiblingMjpegSubStreamLine);
                camService.StreamClasses[ChannelStreamTypes.SecondarySubStreamOriginalFrame] = typeof(ElderSiblingMjpegSubStreamLine);
            }

            return camService;
        };

        host.RegisterDevType(devTypeReg);

        // The JPEG format lists only the original-frame video types. MainSubStreamFrame and
        // SecondarySubStreamFrame are not part of it.
        MediaStream_RegInfo mediaReg1 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeReg.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.RtspJpeg,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };
        mediaReg1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainSubStreamOriginalFrame |
                                                      ChannelStreamTypes.SecondarySubStreamOriginalFrame |
                                                      ChannelStreamTypes.IVASubStreamLine |
                                                      ChannelStreamTypes.IVAOriginalSubStreamLine |
                                                      ChannelStreamTypes.DetectionSubStream;

        host.RegisterMediaStreamInfo(mediaReg1);

        // H.264 lists all four main and secondary frame types plus the IVA and detection types.
        MediaStream_RegInfo mediaReg2 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeReg.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.RtspH264,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };
        mediaReg2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainSubStreamFrame |
                                                      ChannelStreamTypes.MainSubStreamOriginalFrame |
                                                      ChannelStreamTypes.SecondarySubStreamFrame |
                                                      ChannelStreamTypes.SecondarySubStreamOriginalFrame |
                                                      ChannelStreamTypes.IVASubStreamLine |
                                                      ChannelStreamTypes.IVAOriginalSubStreamLine |
                                                      ChannelStreamTypes.DetectionSubStream;

        host.RegisterMediaStreamInfo(mediaReg2);

        MediaStream_RegInfo mediaReg3 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = devTypeReg.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.RtspMpeg4,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };
        mediaReg3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainSubStreamFrame |
                                                      ChannelStreamTypes.MainSubStreamOriginalFrame |
                                                      ChannelStreamTypes.SecondarySubStreamFrame |
                                                      ChannelStreamTypes.SecondarySubStreamOriginalFrame |
                                                      ChannelStreamTypes.IVASubStreamLine |
                                                      ChannelStreamTypes.IVAOriginalSubStreamLine |
                                                      ChannelStreamTypes.DetectionSubStream;

        // The MPEG-4 entry goes through MediaStreamRegistrar.RegisterIfKnownFormat rather than
        // host.RegisterMediaStreamInfo, unlike the two entries above it.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mediaReg3);
    }

    #endregion
}

/// <summary>
/// Registers one device type from caller-supplied identity values. It follows the same
/// DevType_RegInfo, then RegisterDevType, then media-stream sequence as NoviCamPlugin, but with
/// ONVIF-based services.
/// </summary>
public static class DeviceRegistrar
{
    /// <summary>
    /// typeGuid is used as given and also links the three media stream entries to the type. The
    /// discoveryKit parameter is optional.
    /// </summary>
    public static void RegisterDeviceType(IPluginHost host, Guid typeGuid, string brandName, string modelName, DiscoveryKit discoveryKit = null)
    {
        DevType_RegInfo devTypeReg = new DevType_RegInfo
        {
            DeviceTypeGuid = typeGuid
        };

        devTypeReg.DevTypeModelName = modelName;
        devTypeReg.DevTypeBrandName = brandName;

        // When no kit is passed, GetDiscoveryKit stays unset. When one is passed, the lambda
        // returns that same instance on every call, unlike NoviCamPlugin.GetDiscoveryKit, which
        // builds a new kit each time.
        if (discoveryKit != null)
        {
            devTypeReg.GetDiscoveryKit = () => discoveryKit;
        }

        // Combines PTZ, two input and two output sensors, and NormRecognition. Neither NoviCAM
        // type above sets NormRecognition, and neither sets both PTZFunctionality and InSensors2.
        devTypeReg.Capabilities = DevType_Capabilities.HasWebPage | // Веб страница доступна
                                  DevType_Capabilities.PTZFunctionality | // На устройство присутсвует ptz-управление
                                  DevType_Capabilities.InSensors2 | // На устройстве есть 2 внешних датчика
                                  DevType_Capabilities.OutSensors2 | // На устройстве есть 2 внешних атчика
                                  DevType_Capabilities.HasSeparateVideoSubStreamsSetupPages |
                                  DevType_Capabilities.NormRecognition | // На устройстве есть функционал распознования номеров автомобилей
                                  DevType_Capabilities.RealDeviceArchive | // На устройствовушествует архив записи
                                  DevType_Capabilities.OutputSound;

        devTypeReg.StorageType = DeviceStorageType.SDCard;

        devTypeReg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            ExternalPortCatalog.UniviewOnvifPort,
            CommonNetworkPorts.RtspPort,
        };

        devTypeReg.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        // Assigned as a method group, so codec selection per connection is delegated to
        // OutputSoundCodecResolver.
        devTypeReg.GetOutputSoundCodec = OutputSoundCodecResolver.GetOutputSoundCodec;

        // Each call builds a camera service with its own stream-id request, event provider, PTZ
        // controller and archive source. Both archive stream types map to RtspArchiveSource.
        devTypeReg.GetCameraService = (conParams, subParams) =>
        {
            var camService = new CameraService(conParams, subParams);

            camService.StreamIdsRequest = new AsyncStreamIdsRequest(conParams);
            camService.EventProvider = new OnvifEventFrameProvider(conParams);
            camService.PtzController = new OnvifPtzController(conParams);
            camService.ArchiveProvider = new TimeZoneArchiveSource(conParams);
            camService.StreamClasses[ChannelStreamTypes.DetectionSubStream] = typeof(OnvifFrameProvider);
            camService.StreamClasses[ChannelStreamTypes.IVASubStreamLine] = typeof(RtspBackchannelSoundStream);
            camService.StreamClasses[ChannelStreamTypes.IVAOriginalSubStreamLine] = typeof(Uniview_Cam_DetectionSubStream);
            camService.StreamClasses[ChannelStreamTypes.ArchiveSubStream] = typeof(RtspArchiveSource);
            camService.StreamClasses[ChannelStreamTypes.ArchiveOriginalSubStream] = typeof(RtspArchiveSource);
            camService.StreamClasses[ChannelStreamTypes.MainSubStreamFrame] = typeof(OnvifVideoSubStream);
            camService.StreamClasses[ChannelStreamTypes.SecondarySubStreamFrame] = typeof(OnvifVideoSubStream);
            // The original-frame video classes are registered only when exactly two sub-stream
            // parameter sets are supplied.
            if (subParams.Length == 2)
            {
                camService.StreamClasses[ChannelStreamTypes.MainSubStreamOriginalFrame] = typeof(OnvifVideoSubStream);
                camService.StreamClasses[ChannelStreamTypes.SecondarySubStreamOriginalFrame] = typeof(OnvifVideoSubStream);
            }

            return camService;
        };

        // Evaluated once at registration, so every device of this type shares this one list
        // instance.
        devTypeReg.AvailableResolutions = GetAvailableResolutions();

        // Returns true whenever SetSettingsOfCamera returns normally. An exception from it
        // propagates to the caller.
        devTypeReg.SetDeviceParameters = (conParams, subParams) =>
        {
            new DeviceParameterSetter(conParams, subParams).SetSettingsOfCamera();
            return true;
        };

        // The device type is registered before the three stream formats that reference its GUID.
        host.RegisterDevType(devTypeReg);

        MediaStream_RegInfo mediaReg1 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeReg.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.RtspH264,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };

        // All three formats (H.264, JPEG, MPEG-4) list the same seven stream types.
        mediaReg1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainSubStreamFrame |
                                                       ChannelStreamTypes.MainSubStreamOriginalFrame |
                                                       ChannelStreamTypes.SecondarySubStreamFrame |
                                                       ChannelStreamTypes.SecondarySubStreamOriginalFrame |
                                                       ChannelStreamTypes.IVASubStreamLine |
                                                       ChannelStreamTypes.IVAOriginalSubStreamLine |
                                                       ChannelStreamTypes.DetectionSubStream;

        // Each of the three format entries carries the same RtspPath and ExtraRtspPath parameter
        // arrays.
        mediaReg1.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.RtspPath, DeviceParameters.RtspPath };
        mediaReg1.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.ExtraRtspPath, DeviceParameters.ExtraRtspPath };
        host.RegisterMediaStreamInfo(mediaReg1);

        MediaStream_RegInfo mediaReg2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeReg.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.RtspJpeg,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };

        mediaReg2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainSubStreamFrame |
                                                       ChannelStreamTypes.MainSubStreamOriginalFrame |
                                                       ChannelStreamTypes.SecondarySubStreamFrame |
                                                       ChannelStreamTypes.SecondarySubStreamOriginalFrame |
                                                       ChannelStreamTypes.IVASubStreamLine |
                                                       ChannelStreamTypes.IVAOriginalSubStreamLine |
                                                       ChannelStreamTypes.DetectionSubStream;

        mediaReg2.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.RtspPath, DeviceParameters.RtspPath };
        mediaReg2.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.ExtraRtspPath, DeviceParameters.ExtraRtspPath };
        host.RegisterMediaStreamInfo(mediaReg2);

        MediaStream_RegInfo mediaReg3 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeReg.DeviceTypeGuid,
            StreamFormat = VideoStreamFormats.RtspMpeg4,
            ConnectionType = NetworkConnectionTypes.Rtsp
        };

        mediaReg3.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainSubStreamFrame |
                                                       ChannelStreamTypes.MainSubStreamOriginalFrame |
                                                       ChannelStreamTypes.SecondarySubStreamFrame |
                                                       ChannelStreamTypes.SecondarySubStreamOriginalFrame |
                                                       ChannelStreamTypes.IVASubStreamLine |
                                                       ChannelStreamTypes.IVAOriginalSubStreamLine |
                                                       ChannelStreamTypes.DetectionSubStream;

        mediaReg3.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.RtspPath, DeviceParameters.RtspPath };
        mediaReg3.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.ExtraRtspPath, DeviceParameters.ExtraRtspPath };
        // As in the Pro Nxxxx registration, only the MPEG-4 entry goes through
        // MediaStreamRegistrar.RegisterIfKnownFormat.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mediaReg3);
    }

    /// <summary>
    /// Returns a new list of nine sizes, ordered by width and by pixel count, both descending. For
    /// example, 2592×1520 gives 3,939,840 pixels, 2560×1440 gives 3,686,400, and 2048×1520 gives
    /// 3,112,960, down to 352×288 with 101,376.
    /// </summary>
    private static List<Resolution> GetAvailableResolutions()
    {
        List<Resolution> resolutions = new List<Resolution>
        {
            new Resolution(2592, 1520),
            new Resolution(2560, 1440),
            new Resolution(2048, 1520),
            new Resolution(1920, 1080),
            new Resolution(1280, 960),
            new Resolution(1280, 720),
            new Resolution(720, 576),
            new Resolution(704, 288),
            new Resolution(352, 288),
        };

        return resolutions;
    }
}
