/*
 * Registers four Melradex device types with the host. The static constructor first puts each GUID
 * and model name from ModelNames into DeviceTypeRegistry. Initialize then registers the STC,
 * Neyro, Opti and IPM3095A types in that order. Three of them are built by hand as a
 * DevType_RegInfo: its GetCameraService delegate maps channel stream types to stream classes, and
 * one MediaStream_RegInfo is registered per video format. The Opti type goes through
 * DiscoveryRegistrar with a discovery kit instead. Every register method looks its model name up
 * in ModelNames, so each GUID it uses must be a key there.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_Neyro.IO;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;
using System.Net;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.Config;
using CameraSettingsStream = CameraSubStream;
using NeyroArchiveSource = NvcPtzController;
using ConnectionInfoProvider = DynacolorDigitalOutputs;
using DefaultDeviceVerificator = MatchingVerificator;

/// <summary>
/// Registers the Melradex camera models: four device types keyed by the GUIDs below, each with its
/// stream handlers and the video formats it offers.
/// </summary>
public class MelradexPlugin : IPlugin
{
    #region Макроскоп IDs, GUIDs

    /// <summary>
    /// Kept as strings and parsed with new Guid at each use, so each text must stay a valid GUID
    /// and match its ModelNames key.
    /// </summary>
    public const string NeyroSeriesGuid = "2CAB7E77-6D03-4A8E-BAD6-7C7C52D79BCB";
    public const string StcIpcTypeGuid = "7930FC94-FF28-4248-8738-0576CF22C722";
    public const string OptiSeriesGuid = "953CEB98-53AF-47CE-9B53-13B7469D12AC";
    public const string Ipm3095aGuid = "52EE0B05-38EB-418D-8331-7CC7B2BF8991";

    #endregion

    public const string DEVICE_BRAND_TITLE = "Melradex";

    /// <summary>
    /// Keyed by parsed Guid values, so lookups compare by value and the letter case of the hex
    /// digits does not matter.
    /// </summary>
    public static Dictionary<Guid, String> ModelNames = new Dictionary<Guid, string>()
    {
        { new Guid(StcIpcTypeGuid), "STC-(IPC, IPM, IPX)" },
        { new Guid(Ipm3095aGuid), "STC-IPM3095A" },
        { new Guid(NeyroSeriesGuid), "Neyro series" },
        { new Guid(OptiSeriesGuid), "Opti series" },
    };

    /// <summary>
    /// Runs once, before the class is first used, so every model name is already in
    /// DeviceTypeRegistry before Initialize registers any device type.
    /// </summary>
    static MelradexPlugin()
    {
        foreach (Guid typeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(typeGuid, ModelNames[typeGuid]);
        }
    }

    /// <summary>
    /// A new Guid is built on every get, always from the same text, so callers must compare it by
    /// value.
    /// </summary>
    public Guid Id { get { return new Guid("CDF17E5D-11ED-4fb2-80A3-2DEFDF0642FA"); } }
    public string Name { get { return DEVICE_BRAND_TITLE; } }
    public string Vendor { get { return "Macroscop"; } }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterSimpleMelradex(host);
        RegisterMelradex(host);
        RegisterOptiSeries(host);
        RegisterMelradexIP(host);
    }


    /// <summary>
    /// Builds the IPM3095A type by hand. It has video only and no discovery kit, and VideoSubStream
    /// serves the primary channel and, with two sub-stream parameter sets, the extra channel.
    /// </summary>
    private void RegisterMelradexIP(IPluginHost host)
    {
        var deviceType = new DevType_RegInfo();
        deviceType.DeviceTypeGuid = new Guid(Ipm3095aGuid);
        deviceType.DevTypeModelName = ModelNames[deviceType.DeviceTypeGuid];
        deviceType.DevTypeBrandName = DEVICE_BRAND_TITLE;
        deviceType.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.MultiformatStreamSupport;

        // Each call builds a new CameraService from the parameters it is given; a parameter array
        // of any length other than 2, such as 1 or 3, leaves only Primary mapped.
        deviceType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams);
            service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(VideoSubStream);
            service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(VideoSubStream);
            if (subParams.Length == 2) //дополнительный поток если есть.
            {
                service.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoSubStream);
                service.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(VideoSubStream);
            }
            return service;
        };

        host.RegisterDevType(deviceType);

        // MPEG-4 and MJPEG are each registered over plain TCP, and each declares both the primary
        // and the extra stream.
        var streamInfoMpeg4 = new MediaStream_RegInfo();
        streamInfoMpeg4.DeviceTypeGuid = new Guid(Ipm3095aGuid);
        streamInfoMpeg4.StreamFormat = VideoStreamFormats.Mpeg4;
        streamInfoMpeg4.ConnectionType = NetworkConnectionTypes.TCP;
        streamInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraStream;

        host.RegisterMediaStreamInfo(streamInfoMpeg4);

        var streamInfoMjpeg = new MediaStream_RegInfo();
        streamInfoMjpeg.DeviceTypeGuid = new Guid(Ipm3095aGuid);
        streamInfoMjpeg.StreamFormat = VideoStreamFormats.MJpeg;
        streamInfoMjpeg.ConnectionType = NetworkConnectionTypes.TCP;
        streamInfoMjpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;

        host.RegisterMediaStreamInfo(streamInfoMjpeg);
    }

    /// <summary>
    /// Registers the STC-(IPC, IPM, IPX) type. It is found by ONVIF discovery and served over RTSP
    /// in MJPEG or MPEG-4, with a different stream class for each format.
    /// </summary>
    private void RegisterSimpleMelradex(IPluginHost host)
    {
        var deviceType = new DevType_RegInfo();
        deviceType.GetDiscoveryKit = () =>
        {
            // The brand title serves as a case-insensitive regex pattern, and the two nulls are
            // passed for the remaining pattern arguments.
            var discKit = new OnvifDiscoveryKit(
                  new System.Text.RegularExpressions.Regex(DEVICE_BRAND_TITLE, RegexOptions.IgnoreCase), null, null,
                  RegexVerificationFlags.None);
            return discKit;
        }; 
        deviceType.DeviceTypeGuid = new Guid(StcIpcTypeGuid);
        deviceType.DevTypeModelName = ModelNames[deviceType.DeviceTypeGuid];
        deviceType.DevTypeBrandName = DEVICE_BRAND_TITLE;
        deviceType.Capabilities = DevType_Capabilities.Video;

        deviceType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            CameraService service = new CameraService(conParam, subParams);
            // Only the first sub-stream parameter set is read. An empty array throws
            // IndexOutOfRangeException, and a format other than MJPEG or MPEG-4 leaves no type
            // mapped here, so at most the Primary channel is set up.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJpeg)
            {
                service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MelradexCameraStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.Mpeg4)
            {
                service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider7);
            }
            return service;
        };
        // Dispatches on format the same way as GetCameraService. It returns true for every format,
        // including formats for which nothing is sent.
        deviceType.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) => 
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJpeg)
            {
                MelradexCameraStream.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                CameraStreamProvider7.SetCameraSettings(conParams, subParams);
            }
            return true;
        };
        host.RegisterDevType(deviceType);

        // Both STC formats declare only the Primary stream. The extra-parameter array holds two
        // default values, and the device-parameter array names CameraSettings followed by a
        // default value.
        var streamInfoMJpeg = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(StcIpcTypeGuid),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.RTSP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.CameraSettings, default(DeviceParameters) },
            }
        };

        host.RegisterMediaStreamInfo(streamInfoMJpeg);

        var streamInfoMpeg4 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(StcIpcTypeGuid),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.RTSP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.CameraSettings, default(DeviceParameters) },
            }
        };

        host.RegisterMediaStreamInfo(streamInfoMpeg4);
    }
    

    /// <summary>
    /// Registers the Neyro series. Discovery is ONVIF, as for STC, and the type adds alarms,
    /// archive, I/O, motion detection and output sound, with MJPEG, MPEG-4 and H.264 over RTSP over
    /// TCP.
    /// </summary>
    private void RegisterMelradex(IPluginHost host)
    {
        var deviceType = new DevType_RegInfo();
        deviceType.GetDiscoveryKit = () =>
        {
            var discKit = new OnvifDiscoveryKit(
                    new System.Text.RegularExpressions.Regex(DEVICE_BRAND_TITLE, RegexOptions.IgnoreCase), null, null,
                    RegexVerificationFlags.None);
            return discKit;
        };
        deviceType.DeviceTypeGuid = new Guid(NeyroSeriesGuid);
        deviceType.DevTypeModelName = ModelNames[deviceType.DeviceTypeGuid];
        deviceType.DevTypeBrandName = DEVICE_BRAND_TITLE;

        deviceType.Capabilities = DevType_Capabilities.MJPEG | DevType_Capabilities.MultiformatStreamSupport | DevType_Capabilities.CapabilitySupportsMetadataStream | DevType_Capabilities.OutputSound;

        // The type's sound codec is a DynamicOutputSoundCodec, and the per-device codec is
        // resolved through the SoundCodecProvider.GetOutputSoundCodec method group.
        deviceType.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
        deviceType.GetOutputSoundCodec = SoundCodecProvider.GetOutputSoundCodec;

        deviceType.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
        {
            // Each service gets its own alarm source and archive source, both built from that
            // service's connection parameters.
            CameraService service = new CameraService(conParam, subParams)
            {
                AlarmSource = new ConnectionInfoProvider(conParam),
                ArchiveSourceProvider = new NeyroArchiveSource(conParam)
            };
            // SoundCodecProvider is both the sound sub-stream type and the codec source set above.
            // CameraSettingsStream serves the primary channel and, with two parameter sets, the
            // extra channel.
            service.SubStreamTypes[ChannelStreamTypes.IO] = typeof(MelradexNeyroIoSubStream);
            service.SubStreamTypes[ChannelStreamTypes.MotionDetection] = typeof(MotionDetectionStream2);
            service.SubStreamTypes[ChannelStreamTypes.Sound] = typeof(SoundCodecProvider);
            service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(CameraSettingsStream);
            service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(CameraSettingsStream);
            if (subParams.Length == 2) //дополнительный поток если есть.
            {
                service.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(CameraSettingsStream);
                service.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(CameraSettingsStream);
            }

            return service;
        };
        // Unlike the STC type, this sends settings through CameraSettingsStream for every format
        // and always returns true.
        deviceType.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
        {
            CameraSettingsStream.SetCameraSettings(conParams, subParams);
            return true;
        };
        host.RegisterDevType(deviceType);

        // The three format registrations differ only in format and device parameters: MJPEG lists
        // CameraSettings twice, while MPEG-4 and H.264 list TechnologicalPorts twice.
        var streamInfoMJpeg = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(NeyroSeriesGuid),
            StreamFormat = VideoStreamFormats.MJpeg,
            ConnectionType = NetworkConnectionTypes.RTSP_over_TCP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Sound | ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.CameraSettings, DeviceParameters.CameraSettings },
            },
        };
        host.RegisterMediaStreamInfo(streamInfoMJpeg);

        var streamInfoMpeg4 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(NeyroSeriesGuid),
            StreamFormat = VideoStreamFormats.Mpeg4,
            ConnectionType = NetworkConnectionTypes.RTSP_over_TCP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Sound | ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.TechnologicalPorts, DeviceParameters.TechnologicalPorts },
            },
        };
        host.RegisterMediaStreamInfo(streamInfoMpeg4);

        var streamInfoH264 = new MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(NeyroSeriesGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.RTSP_over_TCP,
            Capabilities =
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Sound | ChannelStreamTypes.MotionDetection | ChannelStreamTypes.IO,
                SupportedExtraParameters = new DeviceParameters[2],
                SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.TechnologicalPorts, DeviceParameters.TechnologicalPorts },
            },
        };
        host.RegisterMediaStreamInfo(streamInfoH264);

    }
    /// <summary>
    /// Registered through DiscoveryRegistrar rather than the host directly, with a kit that
    /// combines a broadcast search and the Melradex finder.
    /// </summary>
    private void RegisterOptiSeries(IPluginHost host)
    {
        // The title comes from ModelNames, so OptiSeriesGuid must be a key there or the lookup
        // throws KeyNotFoundException.
        var cameraGuid = new Guid(OptiSeriesGuid);
        var cameraTitle = ModelNames[cameraGuid];

        var kit = new DiscoveryKit();
        // First tool pair: results from the UPnP finder are checked against two case-insensitive
        // patterns, "ARMO" and "IPM" followed by digits; for example, "IPM3095" matches the second
        // pattern.
        kit.AddTools(new UpnpFinder(), new RegexVerificator(
            new Regex("ARMO", RegexOptions.IgnoreCase),
            new Regex("IPM\\d+", RegexOptions.IgnoreCase),
            RegexVerificationFlags.None));
        // Second tool pair: the Melradex finder is paired with a DefaultDeviceVerificator instead
        // of a regex check.
        kit.AddTools(new MelradexDeviceFinder(), new DefaultDeviceVerificator());
        // The kit carries a fixed built-in credential.
        kit.AuthInformation = new NetworkCredential("admin", "9999");

        // Brand, title and kit go to DiscoveryRegistrar together with the host, instead of a
        // DevType_RegInfo and media streams being built here as for the other types.
        DiscoveryRegistrar.RegType(host, cameraGuid, DEVICE_BRAND_TITLE, cameraTitle, kit);
    }
    
}
