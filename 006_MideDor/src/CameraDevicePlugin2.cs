/*
 * Registers four camera models of one brand with the host. A static constructor fills a
 * GUID-to-model-name table and records each model in DeviceTypeRegistry. Initialize then gives the
 * host, per model, one device-type description and one or more media-stream descriptions. Each
 * device-type description carries delegates the host calls later: GetCameraService builds a
 * CameraService and maps channel stream types to stream classes by the requested substream
 * formats, and for Ai-ICxx SetDeviceParameters forwards settings to the class for that format.
 * Every Register method reads its model name from the shared table, so a type GUID must be added
 * there before its Register method runs.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using MideDor;
// The Ai-ICxx MPEG-4 driver: the built RawDataCameraStream, the same ServerInfo.cgi port query and data channel (README).
using FrameDecodingCameraStream = MideDor.RawDataCameraStream;
// The Ai-IC59's only driver: the family's built HttpPortDiscoveryStream, as the Ai-ICxx registers it for H.264.
using SingleStreamHandler = MideDor.HttpPortDiscoveryStream;

public class CameraDevicePlugin2 : IPlugin
{
    #region Константы

    /// <summary>
    /// Device-type GUID strings, one per model, parsed with new Guid wherever needed, so editing
    /// one changes both the registry key and every registration for that model; the four must stay
    /// distinct because the static constructor adds them to a Dictionary.
    /// </summary>
    public const String IcxxDeviceTypeGuid = "B7B92199-1A70-4A72-BECC-DC8580E0C880";
    public const String Ic59DeviceTypeGuid = "A20D40AC-523C-4684-8D24-052CAE309CFA";
    public const String AipYDeviceTypeGuid = "5F858C36-1659-4323-999F-5FD4108D5570";
    public const String AipADeviceTypeGuid = "857CB21E-5B4A-426F-992B-DA34DE167D3F";

    /// <summary>
    /// Serves as Name, as the brand on every device type, and as the regular expression the Ai-ICxx
    /// discovery kit builds, where its text is matched case-sensitively.
    /// </summary>
    public const String BrandName = "Acumen";

    #endregion

    /// <summary>
    /// Builds a new Guid from the same literal on each read, so every call returns an equal value.
    /// </summary>
    public System.Guid Id
    {
        get { return new Guid("3EB6A688-10CF-43A3-B1B9-3BBD8D0AE0DE"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Manufacturer
    {
        get { return "Macroscop"; }
    }

    #region Моделька         
    /// <summary>
    /// Filled once by the static constructor; the Register methods index it by GUID, which throws
    /// KeyNotFoundException for a GUID that was never added.
    /// </summary>
    public static Dictionary<Guid, String> ModelNameByGuid;
    #endregion

    /// <summary>
    /// Runs once before the class is first used, so the models reach DeviceTypeRegistry before
    /// Initialize registers any device type; Dictionary.Add throws ArgumentException on a repeated
    /// key, which would make the type fail to initialize.
    /// </summary>
    static CameraDevicePlugin2()
    {
        ModelNameByGuid = new Dictionary<Guid, String>();
        ModelNameByGuid.Add(new Guid(AipYDeviceTypeGuid), "AiP-(Yxxx, Ixxx)");
        ModelNameByGuid.Add(new Guid(AipADeviceTypeGuid), "AiP-(Axxx, Bxxx, Jxxx, Kxxx, Lxxx, Mxxx, Oxxx, Pxxx, Rxxx, Txxx, Uxxx, Vxxx)");
        ModelNameByGuid.Add(new Guid(IcxxDeviceTypeGuid), "Ai-ICxx");
        ModelNameByGuid.Add(new Guid(Ic59DeviceTypeGuid), "Ai-IC59");

        // The models reach the registry in the order the dictionary's key enumeration yields, not
        // necessarily the order of the Add calls.
        foreach (Guid deviceTypeGuid in ModelNameByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNameByGuid[deviceTypeGuid]);
        }
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is assigned before the four registrations, so it is in place before the
        // host receives any of this plugin's delegates.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterIcxx(host);
        RegisterIc59(host);
        RegisterAipY(host);
        RegisterAipA(host);
    }

    private void RegisterIcxx(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // Only the Ai-ICxx kit matches with the brand-name pattern; the AiP kits pass null in that
        // position and supply a case-insensitive model pattern and a credential instead.
        regInfo.GetDiscoveryKit = delegate() { return new OnvifDiscoveryKit(new System.Text.RegularExpressions.Regex(BrandName)); };

        regInfo.DeviceTypeGuid = new Guid(IcxxDeviceTypeGuid);
        regInfo.DevTypeModelName = ModelNameByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = DevType_Capabilities.RealTimeDataSupport;
        // Reads only subParams[0], so at least one substream is required; a format other than
        // MJPEG, MPEG-4 or H.264 returns a service with neither Primary nor PrimarySecondary set,
        // and the two always get the same class.
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);

            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(RawDataCameraStream);
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RawDataCameraStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.Mpeg4)
            {
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(FrameDecodingCameraStream);
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(FrameDecodingCameraStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(HttpPortDiscoveryStream);
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(HttpPortDiscoveryStream);
            }

            return service;
        };

        // Dispatches on the substream's format to the static SetCameraSettings of the class that
        // streams it, and returns true for every format, including one that matches no branch and
        // sets nothing.
        regInfo.SetDeviceParameters = delegate(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                RawDataCameraStream.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                FrameDecodingCameraStream.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.H264)
            {
                HttpPortDiscoveryStream.SetCameraSettings(conParams, subParams);
            }
            return true;
        };

        host.RegisterDevType(regInfo);

        // This entry registers MJPEG, mpeg4Info registers MPEG-4 and mjpegInfo below registers
        // H.264, so together they cover the three formats GetCameraService handles.
        MediaStream_RegInfo h264Info = new MediaStream_RegInfo();
        h264Info.DeviceTypeGuid = new Guid(IcxxDeviceTypeGuid);
        h264Info.StreamFormat = VideoStreamFormats.MJPEG;
        h264Info.ConnectionType = NetworkConnectionTypes.IpAny;
        h264Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary;
        h264Info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264Info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264Info);

        MediaStream_RegInfo mpeg4Info = new MediaStream_RegInfo();
        mpeg4Info.DeviceTypeGuid = new Guid(IcxxDeviceTypeGuid);
        mpeg4Info.StreamFormat = VideoStreamFormats.Mpeg4;
        mpeg4Info.ConnectionType = NetworkConnectionTypes.IpAny;
        mpeg4Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary;
        mpeg4Info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4Info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mpeg4Info);

        MediaStream_RegInfo mjpegInfo = new MediaStream_RegInfo();
        mjpegInfo.DeviceTypeGuid = new Guid(IcxxDeviceTypeGuid);
        mjpegInfo.StreamFormat = VideoStreamFormats.H264;
        mjpegInfo.ConnectionType = NetworkConnectionTypes.IpAny;
        mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary;
        mjpegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegInfo);
    }

    private void RegisterIc59(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // No discovery kit is assigned for this model, unlike the other three.
        regInfo.DeviceTypeGuid = new Guid(Ic59DeviceTypeGuid);
        regInfo.DevTypeModelName = ModelNameByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = DevType_Capabilities.RealTimeDataSupport;

        // Only Primary is mapped, whatever the substream format, which agrees with the single
        // H.264 entry below listing only Primary.
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            service.StreamTypes[ChannelStreamTypes.Primary] = typeof(SingleStreamHandler);
            return service;
        };

        // No device-parameter setter is registered, so this plugin pushes no Ai-IC59 settings to
        // the camera.
        regInfo.SetDeviceParameters = null;

        host.RegisterDevType(regInfo);

        MediaStream_RegInfo mjpegInfo = new MediaStream_RegInfo();
        mjpegInfo.DeviceTypeGuid = new Guid(Ic59DeviceTypeGuid);
        mjpegInfo.StreamFormat = VideoStreamFormats.H264;
        // The only entry that uses TransportLayerAny; every other entry uses IpAny.
        mjpegInfo.ConnectionType = NetworkConnectionTypes.TransportLayerAny;
        mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        mjpegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegInfo);
    }

    private void RegisterAipA(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(AipADeviceTypeGuid);
        regInfo.DevTypeModelName = ModelNameByGuid[regInfo.DeviceTypeGuid];
        regInfo.GetDiscoveryKit = delegate() { return new OnvifDiscoveryKit(null, new System.Text.RegularExpressions.Regex("R53", System.Text.RegularExpressions.RegexOptions.IgnoreCase), new System.Net.NetworkCredential("admin", "pass")); };

        regInfo.DevTypeBrandName = BrandName;

        // Adds one-way audio; AiP-Y declares two-way audio instead.
        regInfo.Capabilities = DevType_Capabilities.RealTimeDataSupport | DevType_Capabilities.OneWayAudioSupport;

        // A one-item list holding the catalog's default port descriptor, the same list AiP-Y
        // registers.
        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

        // MdStream is mapped to DetectionDataProvider whatever the format, and subParams[0] sets
        // Primary and PrimarySecondary. The extra pair is mapped only when exactly two substreams
        // arrive, so with one, or three or more, ExtraStream and ExtraArchiveStream stay unset.
        // Example: MJPEG then H.264 gives JpegStreamProvider for the primary pair and
        // H264StreamProvider4 for the extra pair.
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);
            service.StreamTypes[ChannelStreamTypes.MdStream] = typeof(DetectionDataProvider);

            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(JpegStreamProvider);
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(JpegStreamProvider);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(H264StreamProvider4);
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(H264StreamProvider4);
            }

            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof(JpegStreamProvider);
                    service.StreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(JpegStreamProvider);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof(H264StreamProvider4);
                    service.StreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(H264StreamProvider4);
                }
            }

            return service;
        };

        host.RegisterDevType(regInfo);

        // The variable name does not match the format: this entry registers H.264, and
        // mjpegInfo below registers MJPEG.
        MediaStream_RegInfo mpeg4Info = new MediaStream_RegInfo();
        mpeg4Info.DeviceTypeGuid = new Guid(AipADeviceTypeGuid);
        mpeg4Info.StreamFormat = VideoStreamFormats.H264;
        mpeg4Info.ConnectionType = NetworkConnectionTypes.IpAny;
        // Five stream types, matching the five keys GetCameraService can set for this model; the
        // MJPEG entry below lists the same five.
        mpeg4Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
        mpeg4Info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4Info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mpeg4Info);

        MediaStream_RegInfo mjpegInfo = new MediaStream_RegInfo();
        mjpegInfo.DeviceTypeGuid = new Guid(AipADeviceTypeGuid);
        mjpegInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegInfo.ConnectionType = NetworkConnectionTypes.IpAny;
        mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
        mjpegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegInfo);
    }

    private void RegisterAipY(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(AipYDeviceTypeGuid);
        regInfo.DevTypeModelName = ModelNameByGuid[regInfo.DeviceTypeGuid];

        regInfo.GetDiscoveryKit = delegate() { return new OnvifDiscoveryKit(null, new System.Text.RegularExpressions.Regex("Y14D", System.Text.RegularExpressions.RegexOptions.IgnoreCase), new System.Net.NetworkCredential("admin", "pass")); };

        regInfo.DevTypeBrandName = BrandName;

        // Of the four models only this one declares two-way audio and legacy frame-by-frame
        // archive access, and only this one gets a PrimaryArchive stream and an output sound
        // codec.
        regInfo.Capabilities = DevType_Capabilities.RealTimeDataSupport | DevType_Capabilities.TwoWayAudioSupport | DevType_Capabilities.ArchiveFrameByFrameLegacyAccess;

        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

        regInfo.SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.PCMOutputSoundCodec(8000, 16, 1, 0);

        // Each call creates a new PTZ controller from the address, login and password and a relay
        // controller from the full connection parameters, so every service owns its own pair.
        // PrimaryArchive, IO and MdStream are mapped before the format checks, so they are set
        // even for a format that matches neither branch.
        regInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            CameraService service = new CameraService(conParam, subParams);

            service.PtzController = new PtzCameraController(conParam.Address, conParam.Login, conParam.Password);

            service.DigitalOutputsController = new HttpRelayController(conParam);

            service.StreamTypes[ChannelStreamTypes.PrimaryArchive] = typeof(MideDor.DevCon.Acumen.ArchiveFrameProvider);

            service.StreamTypes[ChannelStreamTypes.IO] = typeof(AlarmMotionProvider);

            service.StreamTypes[ChannelStreamTypes.MdStream] = typeof(DetectionDataProvider);

            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(RtspJpegStream);
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspJpegStream);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                service.StreamTypes[ChannelStreamTypes.Primary] = typeof(RtspH264Stream);
                service.StreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(RtspH264Stream);
            }

            // Exactly two substreams are needed for the extra pair; for example H.264 then MJPEG
            // gives RtspH264Stream for the primary pair and RtspJpegStream for ExtraStream and
            // ExtraArchiveStream.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspJpegStream);
                    service.StreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspJpegStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    service.StreamTypes[ChannelStreamTypes.ExtraStream] = typeof(RtspH264Stream);
                    service.StreamTypes[ChannelStreamTypes.ExtraArchiveStream] = typeof(RtspH264Stream);
                }
            }

            return service;
        };

        // As for Ai-IC59, no device-parameter setter is registered.
        regInfo.SetDeviceParameters = null;

        host.RegisterDevType(regInfo);

        // This entry registers H.264; h264Info below registers MJPEG.
        MediaStream_RegInfo mjpegInfo = new MediaStream_RegInfo();
        mjpegInfo.DeviceTypeGuid = new Guid(AipYDeviceTypeGuid);
        mjpegInfo.StreamFormat = VideoStreamFormats.H264;
        mjpegInfo.ConnectionType = NetworkConnectionTypes.IpAny;
        // Both entries list the same seven stream types. A type added to GetCameraService needs
        // its flag here and in the MJPEG entry below.
        mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.IO | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
        mjpegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegInfo);

        MediaStream_RegInfo h264Info = new MediaStream_RegInfo();
        h264Info.DeviceTypeGuid = new Guid(AipYDeviceTypeGuid);
        h264Info.StreamFormat = VideoStreamFormats.MJPEG;
        h264Info.ConnectionType = NetworkConnectionTypes.IpAny;
        h264Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimaryArchive | ChannelStreamTypes.IO | ChannelStreamTypes.MdStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
        h264Info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264Info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264Info);
    }
}
