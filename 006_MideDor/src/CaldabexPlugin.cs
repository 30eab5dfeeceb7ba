/*
 * Registers seven camera and recorder families of one brand with the plug-in host. A static
 * constructor fills ModelNames and the shared detection port descriptor and records every model
 * name in DeviceTypeRegistry. Initialize then points the logger at the host's camera log manager
 * and calls each Register_ method in turn. Every Register_ method except the HVR one builds a
 * DevType_RegInfo whose GetCameraService factory maps channel stream types to provider types,
 * chosen by sub-stream count and, for some families, by video format. It then registers one to
 * three MediaStream_RegInfo entries advertising formats and stream types. Several provider types
 * are reached through the using aliases above, so a name in the registration code can resolve to a
 * type with a different name.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Beward.Models.B_Series.Detection;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
using MacroscopSDK;
// The drivers the registrations name under other names: the Caldabex 6xxx detection (as ViguardPlugin),
// the HTTP and default finders/verificators (as MicroDigitalPlugin, Plugin.3), the Smena HTTP streams (the built
// HttpStreamCamera/MjpegStreamCamera with their static SetCameraSettings), the Tanto stream (ViguardPlugin's, slot for
// slot) and the Enigma stream: the vendor's 34567 media protocol, which the built FrameStreamProvider speaks (DvripSession).
using iTech_IPe_PTZ_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using HttpDeviceFinder = UpnpFinder;
using DefaultDeviceVerificator = MatchingVerificator;
using DeviceRegistration = CameraTypeRegistration;
using BasicCameraStream = HttpStreamCamera;
using ExtendedCameraStream = MjpegStreamCamera;
using Caldabex3xxxStreamProvider = MainSubRtspStream;
using Caldabex6xxxStreamProvider = FrameStreamProvider;
// Enigma's PTZ: the vendor's PTZ controller of the same four arguments (Vingtor's). Smena's JPEG stream: its GetStream.cgi
// family's JPEG stream session. Altair (its motion is the Beward B-series'): the B-series' RTSP video (BewardDevicePlugin).
using LegacyDeviceSession = PtzCameraController4;
using CaldabexJpegStreamProvider = MjpegStreamCamera;
using MainStreamSource = RtspStreamProviderPrimary;

/// <summary>
/// Keeps no instance state: everything the registrations read lives in the static fields and
/// constants below, so the instance Register_ methods behave the same on any instance.
/// </summary>
public class CaldabexPlugin : IPlugin
{
    // Its own id (ruling (b), value chosen): the file reused the id of the built MacroscopPlugin4 (MacroscopPlugin4.2.cs),
    // which registers other types, and the host keeps only the first plug-in of an id.
    public Guid Id => new Guid(@"FE308956-61B0-4EFE-AC3E-39A8D0CEF97E");

    /// <summary>
    /// The host-facing name is the brand constant, the same string every registration passes as
    /// DevTypeBrandName.
    /// </summary>
    public string Name => BrandName;

    public string Description => string.Empty;

    /// <summary>
    /// Maps each family's type GUID to its display model name. It is filled once in the static
    /// constructor and read by every Register_ method through the indexer, which throws
    /// KeyNotFoundException for a GUID that was not added there.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Built in the static constructor and shared by both Tanto registrations, so the same
    /// descriptor instance appears in both of their port lists.
    /// </summary>
    public static ExternalNetworkPortDescriptor CaldabexDetectionPort;

    /// <summary>
    /// The GUID strings below are parsed with new Guid at each use; the static constructor parses
    /// every one of them first, so a malformed string fails there and surfaces as
    /// TypeInitializationException on first use of the class.
    /// </summary>
    public const string BrandName = @"CaldaBex";

    // Vingtor
    public const string Vc4xxxTypeGuid  = @"40888135-6D7D-4487-AAFA-959C853E9B1D";
    // Tantos
    public const string Vc3xxxFamilyTypeGuid  = @"E9484184-027F-4849-9E1B-B0899844BAED";
    // Tantos alternative
    public const string Vc3xxxAlternativeTypeGuid  = @"41BE7FFA-E149-440E-BEA1-AB93D19E1B5E";
    // Smena
    public const string Vc540TypeGuid  = @"E9B204D4-68B6-4D1E-858C-C5FE8F2CA0B1";
    // Enigma
    public const string Vc730TypeGuid  = @"84A59569-2EC7-472B-8F18-7BD25BA18685";
    // Altair
    public const string Vc7x60TypeGuid  = @"7083CD3B-FF72-4FFC-AA7B-232C49E1BA65";
    // HVR
    public const string VhvrVnvrTypeGuid  = @"890BFE63-2A3F-4E0E-8996-6304D65A446A";


    /// <summary>
    /// The log manager is assigned before any registration runs. Each Register_ call adds one
    /// family, and because ModelNames is static, the static constructor has already filled it when
    /// these calls index it.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        Register_Caldabex6xxxVingtor(host);
        Register_Caldabex6xxxTanto(host);
        Register_Caldabex6xxxTantoAlt(host);
        Register_Caldabex6xxxEnigma(host);
        Register_Caldabex6xxxSmena(host);
        Register_Caldabex7x60Altair(host);
        Register_Caldabex_HVR(host);
    }



    #region Registers
    /// <summary>
    /// Vingtor family: ONVIF discovery filtered by a case-insensitive "Caldabex" match, a PTZ
    /// controller for each camera service, and RTSP providers mapped only for sub-streams whose
    /// format is H264.
    /// </summary>
    private void Register_Caldabex6xxxVingtor(IPluginHost b)
    {

        var regInfo = new DevType_RegInfo();
        var deviceTypeGuid = new Guid(Vc4xxxTypeGuid);

        // ====================================
        regInfo.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex("Caldabex", RegexOptions.IgnoreCase));

        regInfo.DeviceTypeGuid = deviceTypeGuid;
        // Looks up the model name by the GUID set on the line above, so the GUID must be assigned
        // before this lookup.
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        // ====================================
        regInfo.Capabilities =  DevType_Capabilities.DetectionType_IntergatedTech |
                                            DevType_Capabilities.VideoSupport_MultiStream |
                                            DevType_Capabilities.VideoSupport_Yuv420Support;
        // ====================================
        regInfo.GetCameraService = (conParams, subParams) =>
        {
            // subParams[0] is read below without a length check, so the factory relies on the host
            // passing at least one sub-stream; an empty array throws IndexOutOfRangeException.
            var cam = new CameraService(conParams, subParams);

            // ------------------------------------
            cam.PtzController = new PtzCameraController4(
                conParams.Address,
                conParams.Login,
                conParams.Password,
                conParams.Id);
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(MotionAlarmSource);
            // ------------------------------------
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                // Example: sub-streams [H264, MJPEG] map Primary and Mjpeg here and skip the
                // second block because its format test fails. A single MPEG4 sub-stream leaves
                // Primary unmapped, with only MotionDetection set.
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider7);
                cam.StreamProviderTypes[ChannelStreamTypes.Mjpeg] = typeof(RtspStreamProvider7);
            }
            // The second stream is considered only when exactly two sub-streams arrive; a third
            // leaves ExtraStream and MjpegSecondary unmapped.
            if (subParams.Length == 2 &&
                subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspStreamProvider7);
                cam.StreamProviderTypes[ChannelStreamTypes.MjpegSecondary] = typeof(RtspStreamProvider7);
            }
            // ------------------------------------
            return cam;
        };
        // ====================================
        b.RegisterDevType(regInfo);

        var mediaStreamInfo = new MediaStream_RegInfo();

        // ====================================
        mediaStreamInfo.DeviceTypeGuid = deviceTypeGuid;
        // One H264 entry over the Veldedor connection type advertises the four live stream types
        // that the factory can map.
        mediaStreamInfo.StreamFormat = VideoStreamFormats.H264;
        mediaStreamInfo.ConnectionType = NetworkConnectionTypes.Veldedor;
        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                ChannelStreamTypes.ExtraStream |
                                                                ChannelStreamTypes.Mjpeg |
                                                                ChannelStreamTypes.MjpegSecondary;
        // The extra-parameter array holds two default-valued entries. The device-parameter array
        // has two entries, each allowing brightness, contrast and saturation.
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Brightness |
            DeviceParameters.Contrast |
            DeviceParameters.Saturation,
            DeviceParameters.Brightness |
            DeviceParameters.Contrast |
            DeviceParameters.Saturation,
        };
        // ====================================
        b.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    /// <summary>
    /// Tanto family: live video plus on-device archive. Discovery combines an ONVIF finder and an
    /// HTTP finder, and every camera service gets an archive fragment provider alongside the live
    /// and archive sub-stream types.
    /// </summary>
    private void Register_Caldabex6xxxTanto(IPluginHost b)
    {
        var regInfo = new DevType_RegInfo();
        var deviceTypeGuid = new Guid(Vc3xxxFamilyTypeGuid);

        // ====================================

        regInfo.DeviceTypeGuid = deviceTypeGuid;
        regInfo.GetDiscoveryKit = () =>
        {
            var kit = new DiscoveryKit();

            // ONVIF results are accepted only when they match "Caldabex" case-sensitively, unlike the
            // IgnoreCase regex used by the other families. HTTP results go through the default
            // verificator.
            kit.AddTools(new OnvifDeviceFinder(),
                new OnvifDeviceVerificator(new Regex("Caldabex")));
            kit.AddTools(new HttpDeviceFinder(),
                new DefaultDeviceVerificator());

            // Every kit built here carries the same fixed credential with login admin, used for
            // the devices these finders return.
            kit.AuthInformation = new System.Net.NetworkCredential("admin", "");

            return kit;
        };

        // Two more type GUIDs are declared as alternatives of this type. They are not keys in
        // ModelNames and get no registration of their own here.
        var firstAlternativeGuid = Guid.Parse("DFD26E24-01CA-44CC-873D-BEF449DE2666");
        var secondAlternativeGuid = Guid.Parse("FE3D0149-0D04-468F-8052-537655CB59C4");

        regInfo.DeviceAlternativeGuids = new[]
        {
            firstAlternativeGuid,
            secondAlternativeGuid
        };

        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        // ====================================
        regInfo.Capabilities =  DevType_Capabilities.DetectionType_IntergatedTech |
                                                       DevType_Capabilities.VideoSupport_MultiStream |
                                                       DevType_Capabilities.VideoSupport_Yuv420Support |
                                                       DevType_Capabilities.ArchiveStoaged |
                                                       DevType_Capabilities.StorageSupport_FileStorage |
                                                       DevType_Capabilities.StorageSupport_ArchivePlayer;
        // Archive playback speeds come from ArchiveSubStream4.SpeedSteps. That is the same type
        // mapped to both archive stream types in the factory, so the offered speeds and the
        // provider that plays them stay in step.
        regInfo.StorageType = DeviceStorageType.TwoStorageType_FrameMap;
        regInfo.ArchivePlaybackSpeeds = ArchiveSubStream4.SpeedSteps;

        // ====================================
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            CaldabexDetectionPort,
        };
        // Unlike the Vingtor factory, live providers are mapped regardless of sub-stream format;
        // only a count of exactly two decides whether ExtraStream and MjpegSecondary get mapped.
        regInfo.GetCameraService = (conParams, subParams) =>
        {
            // Each camera service gets its own ArchiveFragmentProvider11 built from that
            // connection's parameters.
            var cam = new CameraService(conParams, subParams)
            {
                ArchiveProvider = new ArchiveFragmentProvider11(conParams)
            };
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] =
                typeof(iTech_IPe_PTZ_DetectionSubStream);
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Caldabex3xxxStreamProvider);
            cam.StreamProviderTypes[ChannelStreamTypes.Mjpeg] = typeof(Caldabex3xxxStreamProvider);
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStream4);
            cam.StreamProviderTypes[ChannelStreamTypes.SecondaryArchive] = typeof(ArchiveSubStream4);

            if (subParams.Length == 2)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(Caldabex3xxxStreamProvider);
                cam.StreamProviderTypes[ChannelStreamTypes.MjpegSecondary] = typeof(Caldabex3xxxStreamProvider);
            }
            // ------------------------------------
            return cam;
        };
        // ====================================
        b.RegisterDevType(regInfo);

        var mediaStreamInfo = new MediaStream_RegInfo();

        // ====================================
        mediaStreamInfo.DeviceTypeGuid = new Guid(Vc3xxxFamilyTypeGuid);
        mediaStreamInfo.StreamFormat = VideoStreamFormats.H264;
        mediaStreamInfo.ConnectionType = NetworkConnectionTypes.Veldedor;
        // Advertises motion detection and both archive stream types next to the live ones, over
        // the Veldedor connection type.
        mediaStreamInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.Mjpeg |
            ChannelStreamTypes.MotionDetection |
            ChannelStreamTypes.PrimaryArchive |
            ChannelStreamTypes.SecondaryArchive;
        // ====================================
        b.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    /// <summary>
    /// Alternative Tanto type: the same archive and live wiring as the Tanto family, but with no
    /// discovery kit and only the detection port descriptor. Live video uses FrameStreamProvider,
    /// and its media entry uses the Onvif connection type.
    /// </summary>
    private void Register_Caldabex6xxxTantoAlt(IPluginHost b)
    {
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(Vc3xxxAlternativeTypeGuid)
        };

        // ====================================
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        // ====================================
        regInfo.Capabilities = DevType_Capabilities.DetectionType_IntergatedTech |
                                                     DevType_Capabilities.VideoSupport_MultiStream |
                                                     DevType_Capabilities.VideoSupport_Yuv420Support |
                                                     DevType_Capabilities.ArchiveStoaged |
                                                     DevType_Capabilities.StorageSupport_FileStorage |
                                                     DevType_Capabilities.StorageSupport_ArchivePlayer;
        regInfo.StorageType = DeviceStorageType.TwoStorageType_FrameMap;
        regInfo.ArchivePlaybackSpeeds = ArchiveSubStream4.SpeedSteps;

        // ====================================
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            CaldabexDetectionPort
        };

        // Each service again gets its own ArchiveFragmentProvider11. Live channels are mapped to
        // FrameStreamProvider whatever the sub-stream format.
        regInfo.GetCameraService = (conParams, subParams) =>
        {
            var cam = new CameraService(conParams, subParams)
            {
                ArchiveProvider = new ArchiveFragmentProvider11(conParams)
            };
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] =
                typeof(iTech_IPe_PTZ_DetectionSubStream);
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(FrameStreamProvider);
            cam.StreamProviderTypes[ChannelStreamTypes.Mjpeg] = typeof(FrameStreamProvider);
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStream4);
            cam.StreamProviderTypes[ChannelStreamTypes.SecondaryArchive] = typeof(ArchiveSubStream4);

            if (subParams.Length == 2)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(FrameStreamProvider);
                cam.StreamProviderTypes[ChannelStreamTypes.MjpegSecondary] = typeof(FrameStreamProvider);
            }
            // ------------------------------------
            return cam;
        };
        // ====================================
        b.RegisterDevType(regInfo);

        var mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(Vc3xxxAlternativeTypeGuid),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Onvif
        };

        // ====================================
        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                         ChannelStreamTypes.ExtraStream |
                                                                         ChannelStreamTypes.Mjpeg |
                                                                         ChannelStreamTypes.MotionDetection |
                                                                         ChannelStreamTypes.PrimaryArchive |
                                                                         ChannelStreamTypes.SecondaryArchive;
        // ====================================
        b.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    /// <summary>
    /// Enigma family: the same discovery and format checks as Vingtor, with the same
    /// PtzCameraController4 type reached through the LegacyDeviceSession alias. Live H264 goes
    /// through FrameStreamProvider under the Caldabex6xxxStreamProvider alias.
    /// </summary>
    private void Register_Caldabex6xxxEnigma(IPluginHost b)
    {

        var regInfo = new DevType_RegInfo();
        var deviceTypeGuid = new Guid(Vc730TypeGuid);

        // ====================================
        regInfo.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex("Caldabex", RegexOptions.IgnoreCase));

        // ====================================
        regInfo.DeviceTypeGuid = deviceTypeGuid;
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        // ====================================
        regInfo.Capabilities = DevType_Capabilities.DetectionType_IntergatedTech |
                                                      DevType_Capabilities.VideoSupport_MultiStream |
                                                      DevType_Capabilities.VideoSupport_Yuv420Support;
        // ====================================
        regInfo.GetCameraService = (conParams, subParams) =>
        {
            var cam = new CameraService(conParams, subParams);

            // ------------------------------------
            cam.PtzController = new LegacyDeviceSession(
                conParams.Address,
                conParams.Login,
                conParams.Password,
                conParams.Id);
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(MotionAlarmSource);
            // ------------------------------------
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Caldabex6xxxStreamProvider);
                cam.StreamProviderTypes[ChannelStreamTypes.Mjpeg] = typeof(Caldabex6xxxStreamProvider);
            }
            // A second H264 sub-stream maps only ExtraStream; MjpegSecondary stays unmapped, and
            // the media entry below does not advertise it.
            if (subParams.Length == 2 &&
                subParams[1].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(Caldabex6xxxStreamProvider);
            }
            // ------------------------------------
            return cam;
        };
        // ====================================
        b.RegisterDevType(regInfo);

        var mediaStreamInfo = new MediaStream_RegInfo();

        // ====================================
        mediaStreamInfo.DeviceTypeGuid = new Guid(Vc730TypeGuid);
        mediaStreamInfo.StreamFormat = VideoStreamFormats.H264;
        mediaStreamInfo.ConnectionType = NetworkConnectionTypes.Veldedor;
        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                 ChannelStreamTypes.ExtraStream |
                                                                 ChannelStreamTypes.Mjpeg;
        // Both parameter arrays hold two entries of the enum's default value, so unlike Vingtor no
        // brightness, contrast or saturation flags are set.
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        // ====================================
        b.RegisterMediaStreamInfo(mediaStreamInfo);
    }

    /// <summary>
    /// Smena family: HTTP-stream cameras in MPEG4 or H264 without integrated detection. The
    /// provider type follows each sub-stream's format, and a settings callback pushes parameters to
    /// the device through the matching type.
    /// </summary>
    private void Register_Caldabex6xxxSmena(IPluginHost b)
    {

        var regInfo = new DevType_RegInfo();
        var deviceTypeGuid = new Guid(Vc540TypeGuid);

        // ====================================
        regInfo.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex("Caldabex", RegexOptions.IgnoreCase));

        // ====================================
        regInfo.DeviceTypeGuid = deviceTypeGuid;
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        // ====================================
        regInfo.Capabilities = DevType_Capabilities.VideoSupport_MultiStream;
        // ====================================
        regInfo.GetCameraService = (conParams, subParams) =>
        {
            var cam = new CameraService(conParams, subParams);

            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.Mjpeg] = typeof(CaldabexJpegStreamProvider);
            // ------------------------------------
            if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(ExtendedCameraStream);
                cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(ExtendedCameraStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(BasicCameraStream);
                cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(BasicCameraStream);
            }

            // When a second MPEG4 or H264 sub-stream exists, it overwrites the MotionDetection
            // entry, so motion follows the second stream. Example: [H264, MPEG4] ends with Primary
            // on HttpStreamCamera, and both ExtraStream and MotionDetection on MjpegStreamCamera.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(ExtendedCameraStream);
                    cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(ExtendedCameraStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(BasicCameraStream);
                    cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] = typeof(BasicCameraStream);
                }
            }
            // ------------------------------------
            return cam;
        };
        
        // Called with one sub-stream's parameters. The static SetCameraSettings of the type
        // matching its format does the work, and the callback returns true for every format,
        // including those for which nothing is sent.
        regInfo.SetDeviceParameters = (conParams, subParams) =>
                {
                    if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
                    {
                        ExtendedCameraStream.SetCameraSettings(conParams, subParams);
                    }
                    else if (subParams.StreamFormat == VideoStreamFormats.H264)
                    {
                        BasicCameraStream.SetCameraSettings(conParams, subParams);
                    }
                    return true;
                };
        
        // ====================================
        b.RegisterDevType(regInfo);

        // Two media entries over TCP, one for each format the factory handles. Both advertise the
        // same four stream types and two parameter entries allowing brightness and contrast.
        var mpeg4StreamInfo = new MediaStream_RegInfo();

        // ====================================
        mpeg4StreamInfo.DeviceTypeGuid = new Guid(Vc540TypeGuid);
        mpeg4StreamInfo.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4StreamInfo.ConnectionType = NetworkConnectionTypes.TCP;
        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                 ChannelStreamTypes.ExtraStream |
                                                                 ChannelStreamTypes.Mjpeg |
                                                                 ChannelStreamTypes.MotionDetection;
        mpeg4StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4StreamInfo.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Brightness |
            DeviceParameters.Contrast,
            DeviceParameters.Brightness |
            DeviceParameters.Contrast
        };
        // ====================================
        b.RegisterMediaStreamInfo(mpeg4StreamInfo);


        var h264StreamInfo = new MediaStream_RegInfo();

        // ====================================
        h264StreamInfo.DeviceTypeGuid = new Guid(Vc540TypeGuid);
        // Same stream types and parameters as the MPEG4 entry, differing only in format.
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.TCP;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                 ChannelStreamTypes.ExtraStream |
                                                                 ChannelStreamTypes.Mjpeg |
                                                                 ChannelStreamTypes.MotionDetection;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new[]
        {
            DeviceParameters.Brightness |
            DeviceParameters.Contrast,
            DeviceParameters.Brightness |
            DeviceParameters.Contrast
        };
        // ====================================
        b.RegisterMediaStreamInfo(h264StreamInfo);
    }

    /// <summary>
    /// Altair family: an RTSP provider for live video and the Beward B-series motion detection
    /// sub-stream, with the default and secondary port descriptors. Three media entries, for H264,
    /// MJPEG and MPEG4, advertise identical stream types.
    /// </summary>
    private void Register_Caldabex7x60Altair(IPluginHost b)
    {
        var deviceTypeGuid = new Guid(Vc7x60TypeGuid);
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            DevTypeBrandName = BrandName,
            DevTypeModelName = ModelNames[deviceTypeGuid]
        };

        // ====================================
        regInfo.Capabilities = DevType_Capabilities.DetectionType_IntergatedTech |
                                                      DevType_Capabilities.VideoSupport_MultiStream |
                                                      DevType_Capabilities.StorageSupport_FileStorage;

        // ====================================
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
            SecondaryPortsCatalog.PortDescriptor
        };
        // Providers do not depend on sub-stream format here; only a count of exactly two adds
        // ExtraStream and MjpegSecondary.
        regInfo.GetCameraService = (conParams, subParams) =>
        {
            var cam = new CameraService(conParams, subParams);
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(MainStreamSource);
            cam.StreamProviderTypes[ChannelStreamTypes.Mjpeg] = typeof(MainStreamSource);
            // ------------------------------------
            cam.StreamProviderTypes[ChannelStreamTypes.MotionDetection] =
                typeof(Beward_BSeries_MotionDetectionSubStream);

            if (subParams.Length == 2)
            {
                cam.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(MainStreamSource);
                cam.StreamProviderTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MainStreamSource);
            }
            // ------------------------------------
            return cam;
        };
        // ====================================
        b.RegisterDevType(regInfo);

        // Unlike the Tanto and Enigma entries, these also advertise MjpegSecondary, which matches
        // the factory's second-stream mapping.
        var h264StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Veldedor
        };
        // ====================================
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                           ChannelStreamTypes.ExtraStream |
                                                                           ChannelStreamTypes.Mjpeg |
                                                                           ChannelStreamTypes.MjpegSecondary |
                                                                           ChannelStreamTypes.MotionDetection;
        // ====================================
        b.RegisterMediaStreamInfo(h264StreamInfo);

        // The MJPEG entry goes through MediaStreamRegistrar.RegisterIfKnownFormat rather than
        // straight to RegisterMediaStreamInfo like the H264 and MPEG4 entries.
        var mjpegStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Veldedor
        };
        // ====================================
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                           ChannelStreamTypes.ExtraStream |
                                                                           ChannelStreamTypes.Mjpeg |
                                                                           ChannelStreamTypes.MjpegSecondary |
                                                                           ChannelStreamTypes.MotionDetection;
        // ====================================
        MediaStreamRegistrar.RegisterIfKnownFormat(b, mjpegStreamInfo);

        var mpeg4StreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = deviceTypeGuid,
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Veldedor
        };
        // ====================================
        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                                           ChannelStreamTypes.ExtraStream |
                                                                           ChannelStreamTypes.Mjpeg |
                                                                           ChannelStreamTypes.MjpegSecondary |
                                                                           ChannelStreamTypes.MotionDetection;
        // ====================================
        b.RegisterMediaStreamInfo(mpeg4StreamInfo);

    }

    /// <summary>
    /// Recorders get only a type registration with GUID, model and brand. No discovery kit, camera
    /// service factory or media entries are supplied here.
    /// </summary>
    private static void Register_Caldabex_HVR(IPluginHost b)
    {
        var deviceTypeGuid = new Guid(VhvrVnvrTypeGuid);
        // ====================================
        // CameraTypeRegistration takes the model before the brand.
        DeviceRegistration.RegisterDeviceType(b, deviceTypeGuid, ModelNames[deviceTypeGuid], BrandName);
    }


    /// <remarks>
    /// не убирать статик класса
    /// </remarks>
    static CaldabexPlugin()
    {
        // The static constructor runs before any static member or instance is first used, so
        // ModelNames and the detection port are ready before the host can call Initialize.
        ModelNames = new Dictionary<Guid, string>();
        // A single descriptor whose two port numbers are equal, shared by both Tanto registrations
        // through the static field.
        CaldabexDetectionPort = new ExternalNetworkPortDescriptor(34567, 34567,
            "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.UdpClient, ProtocolType.Tcp);

        // ====================================
        ModelNames.Add(new Guid(Vc4xxxTypeGuid), @"VC-xxx");
        // Dictionary.Add throws ArgumentException on a repeated key, and a throw here becomes
        // TypeInitializationException on first use of the class, so every family GUID must stay
        // distinct.
        ModelNames.Add(new Guid(Vc3xxxFamilyTypeGuid), @"VC-(3xxx, 5xxx, 6xxx, 8xxx)");
        ModelNames.Add(new Guid(Vc3xxxAlternativeTypeGuid), @"VC-(3xxx, 5xxx, 6xxx, 8xxx) [alternative]");
        ModelNames.Add(new Guid(Vc730TypeGuid), @"VC-730");
        ModelNames.Add(new Guid(Vc7x60TypeGuid), @"VC-7x60");
        ModelNames.Add(new Guid(Vc540TypeGuid), @"VC-(540,530,218,336)");
        ModelNames.Add(new Guid(VhvrVnvrTypeGuid), @"VHVR-xxx, VNVR-xxx");

        // ====================================
        foreach (var keyValue in ModelNames)
        {
            // Each GUID and model name pair is also recorded with DeviceTypeRegistry, in the
            // dictionary's enumeration order, independently of the per-family registrations made
            // later in Initialize.
            DeviceTypeRegistry.RegisterModel(keyValue.Key, keyValue.Value);
        }
    }
    #endregion

}
