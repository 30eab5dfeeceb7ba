/*
 * Registers GeoVision device families with a plugin host. The static constructor fills a
 * GUID-to-model-name table and passes each entry to DeviceTypeRegistry, and Initialize then calls
 * one Register method per family. Each Register method fills a DevType_RegInfo with the type GUID,
 * the model name read from that table, the brand and the capability flags. Camera types also get
 * an ONVIF discovery kit that matches brand text and an FTP port descriptor, and every type then
 * registers one MediaStream_RegInfo per video format it supports. The GetCameraService delegate
 * stored in each registration later builds a CameraService and maps channel stream types to
 * provider types, chosen from the format of the first sub-stream and, where present, the second.
 * The table is full before any Register method runs, because the static constructor finishes
 * before an instance exists and Initialize is an instance method.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.GeoVision.Models.GV_IOBox.IO;
using H265StreamSource = CameraStreamProvider3;


/// <summary>
/// Has no instance fields, so every registration reads only the constants below and the static name
/// table.
/// </summary>
public class GeoVisionPlugin : IPlugin
{
    /// <summary>
    /// Each GUID string is parsed with new Guid wherever it is used. The strings key
    /// ModelNamesByGuid and tie each DevType_RegInfo to its MediaStream_RegInfo entries. They must
    /// stay distinct and parseable, or the static constructor throws and the type cannot load.
    /// </summary>
    public const string BulletCameraTypeGuid = "3C3CB297-3365-453c-ACF3-9758CECAFF4B";
    public const string FisheyeCameraTypeGuid = "D4C09F8F-C68A-4132-A3EB-E9BD1E996B68";
    public const string CubeCameraTypeGuid = "F3004DAF-9B4D-4A43-B122-D0756B4C9771";
    public const string BoxCameraTypeGuid = "3AD49BE8-8D70-49CB-9605-E6DA238FBFF2";
    public const string MultiFocalDomeTypeGuid = "8976E4FA-A6F5-41F2-8235-993926C8BF58";
    public const string MiniDomeTypeGuid = "3632C661-5D55-413F-96AE-C551AFC17289";
    public const string FixedDomeTypeGuid = "8825B7CA-4F1E-42A6-BB5D-40CBF5E14AB8";
    public const string VideoDecoderTypeGuid = "2C0F3FBA-2ECF-485C-9DCE-D5C6E842CD75";
    public const string PanTiltCameraTypeGuid = "2947FC69-AE12-49A7-A437-A7F4F265640E";
    public const string SpeedDomeTypeGuid = "0A94FFF3-C3A0-4A73-BD25-CCCCCEBF72D0";

    /// <summary>
    /// The IO box registers apart from the cameras. Its only stream info is TCP, and it carries the
    /// IO and primary channels.
    /// </summary>
    public const string IoBoxTypeGuid = "DF72D244-8F1D-4239-AD9F-F76FFA7D45EE";

    /// <summary>
    /// Used as DevTypeBrandName in every registration and also returned as the plugin's Name, so
    /// changing it changes both.
    /// </summary>
    public const string BrandName = "GeoVision";

    /// <summary>
    /// Filled once by the static constructor. Each Register method reads its model name here
    /// through the indexer, which throws KeyNotFoundException for a GUID that has no entry.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;

    /// <summary>
    /// The runtime runs this before the first instance is created, so the table is complete before
    /// Initialize can be called. Reading a const such as BrandName from elsewhere is inlined and
    /// does not trigger it.
    /// </summary>
    static GeoVisionPlugin()
    {
        // Eleven entries go in below, one for each type constant above.
        ModelNamesByGuid = new Dictionary<Guid, string>();
        // Dictionary.Add throws ArgumentException on a repeated key. Guid parsing ignores letter
        // case, so two strings that differ only in case count as the same key.
        ModelNamesByGuid.Add(new Guid(FisheyeCameraTypeGuid), "GV-FE(R)xxx");
        ModelNamesByGuid.Add(new Guid(CubeCameraTypeGuid), "GV-CB(W)xxx");
        ModelNamesByGuid.Add(new Guid(VideoDecoderTypeGuid), "GV-VDxxx(D,DW,DM,DMW,D-W,D-E,DM-E");
        ModelNamesByGuid.Add(new Guid(BulletCameraTypeGuid), "GV-BLxxx(D,DW,DM,DMW,D-E,DM-E)");
        ModelNamesByGuid.Add(new Guid(BoxCameraTypeGuid), "GV-BXxxx(D,DW,D-E,DM-E");
        ModelNamesByGuid.Add(new Guid(MultiFocalDomeTypeGuid), "GV-MFDxxx(W)");
        ModelNamesByGuid.Add(new Guid(MiniDomeTypeGuid), "GV-MDRxxx(W)");
        ModelNamesByGuid.Add(new Guid(FixedDomeTypeGuid), "GV-FDxxx(D,DM)");
        ModelNamesByGuid.Add(new Guid(PanTiltCameraTypeGuid), "GV-PTxxx(D)");
        ModelNamesByGuid.Add(new Guid(SpeedDomeTypeGuid), "GV-SDxxx(S)");
        // The IO box entry is added last here, but nothing below depends on the order of
        // insertion.
        ModelNamesByGuid.Add(new Guid(IoBoxTypeGuid), "GV-GVIOBox");
        // The loop only reads the dictionary while enumerating it, so the enumeration stays valid.
        // Dictionary gives no documented ordering guarantee, so nothing should depend on the order
        // in which models reach DeviceTypeRegistry.
        foreach (var deviceTypeGuid in ModelNamesByGuid.Keys) {
            // Each model is registered under its GUID with the same name that the Register methods
            // later copy into DevTypeModelName.
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNamesByGuid[deviceTypeGuid]);
        }
    }

    /// <summary>
    /// Registers the IO box with digital input and output flags and no video or media-stream flag.
    /// It sets no discovery kit and no external port descriptors, so neither is supplied for this
    /// type.
    /// </summary>
    private void RegisterIoBox(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(IoBoxTypeGuid);
        // The static constructor added this GUID, so the indexer finds the IO box name.
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.DigitalInputs | DevType_Capabilities.DigitalOutputs;
        // The factory never reads subParams, so it works for any number of sub-streams, including
        // an empty array.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // Digital outputs go through an HttpOutputController built from the same connection
            // parameters the service receives.
            plugin.DigitalOutputsController = new HttpOutputController(conParam);
            // The IO and Primary channels both resolve to GVIOBox_Substream, so a request for
            // either channel gets the same provider type.
            plugin.StreamSourceTypes[ChannelStreamTypes.IO] = typeof(GVIOBox_Substream);
            plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(GVIOBox_Substream);
            return plugin;
        };
        // The device type is registered before its stream info, the same order every camera method
        // follows.
        host.RegisterDevType(regInfo);
        // A single stream info: MJPEG over TCP only, where the camera registrations flag both UDP
        // and TCP.
        MediaStream_RegInfo streamInfo = new MediaStream_RegInfo() {
            DeviceTypeGuid = new Guid(IoBoxTypeGuid), StreamFormat = VideoStreamFormats.MJPEG, ConnectionType = NetworkConnectionTypes.Tcp
        };
        // Capabilities is not assigned here. Its member is set on the object the new
        // MediaStream_RegInfo already holds, and the value lists the two channels the factory
        // maps, Primary and IO.
        streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.IO;

        // The values handed to the host are the ones set above, passed under a second variable
        // name.
        MediaStream_RegInfo ioStreamInfo = streamInfo;
        host.RegisterMediaStreamInfo(ioStreamInfo);
    }

    /// <summary>
    /// A fixed identity for the plugin. Each read builds a new Guid, but always with the same
    /// value, so comparisons by value stay stable.
    /// </summary>
    public Guid Id
    {
        get {
            return new Guid("0F7B2E74-81D8-4629-B520-7E87B7B299DB");
        }
    }

    /// <summary>
    /// The plugin's name is the brand constant itself.
    /// </summary>
    public string Name
    {
        get {
            return BrandName;
        }
    }

    /// <summary>
    /// Returns a fixed name for the host system that the plugin targets.
    /// </summary>
    public string TargetSystemName
    {
        get {
            return "Macroscop";
        }
    }

    /// <summary>
    /// Sets up logging, then registers every device family once. The result is eleven
    /// RegisterDevType calls and twenty-two RegisterMediaStreamInfo calls: three for the bullet
    /// camera, one for the IO box and two for each of the other nine types.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        // Assigned before the first registration call, so the shared log facade already points at
        // the host's camera log manager when the Register methods and the factories they register
        // run.
        LogFacade.LogManager = host.GetCamerasLogManager();

        // The Register methods share nothing but the static table and the constants, so their
        // order here affects only the order in which the host receives them.
        RegisterBulletCamera(host);
        RegisterFisheyeCamera(host);
        RegisterCubeCamera(host);
        RegisterBoxCamera(host);
        RegisterMultiFocalDome(host);
        RegisterMiniDome(host);
        RegisterFixedDome(host);
        RegisterVideoDecoder(host);
        RegisterPanTiltCamera(host);
        RegisterSpeedDome(host);

        #region GVIOBox

        // The IO box is registered last, after all ten camera families.
        RegisterIoBox(host);

        #endregion
    }

    #region Bullet

    /// <summary>
    /// The bullet camera is the only family here with three stream formats: MJPEG, MPEG4 and H264.
    /// </summary>
    private void RegisterBulletCamera(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // Each call of the delegate builds a new kit and a new Regex; nothing is built once at
        // registration.
        regInfo.GetDiscoveryKit = delegate {
            // Matches Geo and Vision with optional spaces and an optional hyphen between them,
            // ignoring case. For example "GeoVision", "Geo-Vision", "geo vision" and "GEO -
            // VISION" all match. The pattern has no anchors, so it also matches inside longer
            // text.
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            // The model argument is null, so only the brand pattern filters devices. Every camera
            // type uses this form except the box camera.
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(BulletCameraTypeGuid);
        // The indexer depends on the static constructor having added this GUID; without it the
        // lookup throws KeyNotFoundException.
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // Media streams, digital inputs and video, with no Ptz flag.
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        // The FTP port descriptor is the only external port this type declares.
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // Builds one service per connection. subParams must hold at least one entry, because
        // subParams[0] is read without a length check and an empty array throws
        // IndexOutOfRangeException.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // Primary and Secondary always get the same provider type, taken from the first
            // sub-stream's format. A format outside these three branches leaves both channels
            // unmapped.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4) {
                // MPEG4 sub-streams go to the type aliased as H265StreamSource at the top of the
                // file.
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(H265StreamSource);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(H265StreamSource);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                // H264 sub-streams use H264FrameProvider5 on both main channels.
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }

            // Only an array of exactly two entries maps the second sub-stream. With one entry, or
            // three or more, ExtraStream and MjpegSecondary stay unmapped. For example, [H264,
            // MJPEG] gives H264FrameProvider5 on Primary and Secondary and JpegFrameProvider on
            // ExtraStream and MjpegSecondary.
            if (subParams.Length == 2) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    // MjpegSecondary takes the second sub-stream's provider whatever its format,
                    // so an H264 second stream serves that channel through H264FrameProvider5.
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(H265StreamSource);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(H265StreamSource);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            // The service goes back with whatever channels the branches above mapped; channels
            // that no branch mapped are simply not set.
            return plugin;
        };
        // The device type is registered before the three stream infos that carry its GUID.
        host.RegisterDevType(regInfo);

        // One stream info for each format the factory handles. All three carry this type's GUID,
        // and that GUID is the only field linking them to the registration above.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(BulletCameraTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        // Both transports are given as one combined flag value.
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        // All four channels the factory can fill are listed for each format, even though a single
        // sub-stream fills only Primary and Secondary.
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        // Each registration gets new two-element arrays, so no stream info shares an array with
        // another.
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // MPEG4 stream info, registered only for the bullet camera.
        MediaStream_RegInfo mpeg4StreamInfo = new MediaStream_RegInfo();
        mpeg4StreamInfo.DeviceTypeGuid = new Guid(BulletCameraTypeGuid);
        mpeg4StreamInfo.StreamFormat = VideoStreamFormats.MPEG4;
        mpeg4StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        mpeg4StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mpeg4StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mpeg4StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mpeg4StreamInfo);


        // H264 stream info, with the same transports and channels as the two above.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(BulletCameraTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }

    #endregion

    #region Box

    /// <summary>
    /// Box cameras are matched by brand and model text together, and they support MJPEG and H264
    /// only.
    /// </summary>
    private void RegisterBoxCamera(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // Builds the kit and both patterns again on each call of the delegate.
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            // Case-sensitive and unanchored: model text containing "GV-BX" or "GV-CV" matches, but
            // lowercase "gv-bx" does not.
            Regex modelRegex = new Regex(@"GV-(CV|BX)");
            // The model pattern goes in the second argument, where every other camera type passes
            // null.
            return new OnvifDiscoveryKit(brandRegex, modelRegex, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(BoxCameraTypeGuid);
        // Reads the box camera entry the static constructor added.
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // subParams[0] is read without a check, so the host must pass at least one sub-stream.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // An MPEG4 first sub-stream matches neither branch and leaves Primary and Secondary
            // unmapped; no MPEG4 stream info is registered for this type.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }


            // The second entry is mapped whenever there are two or more, and any entry after it is
            // ignored. The bullet and speed dome factories test for exactly two instead.
            if (subParams.Length > 1) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    // For example, [MJPEG, H264] gives JpegFrameProvider on Primary and Secondary
                    // and H264FrameProvider5 on ExtraStream and MjpegSecondary.
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            return plugin;
        };
        // Registered before the MJPEG and H264 stream infos below.
        host.RegisterDevType(regInfo);

        // The two stream infos differ only in StreamFormat; the transports, channels and parameter
        // arrays are the same.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(BoxCameraTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);


        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(BoxCameraTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }

    #endregion

    #region Cube

    /// <summary>
    /// The cube camera has the same shape as the box camera but no model pattern: discovery by
    /// brand only, with MJPEG and H264.
    /// </summary>
    private void RegisterCubeCamera(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // The unanchored brand pattern alone decides discovery here.
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(CubeCameraTypeGuid);
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // The same three flags as the bullet and box cameras.
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // Expects at least one sub-stream, since the first is read without a check.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // The first sub-stream's format picks one provider type for both main channels.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }

            // Tracing [MJPEG] alone: Primary and Secondary get JpegFrameProvider, this block is
            // skipped, and ExtraStream and MjpegSecondary stay unmapped.
            if (subParams.Length > 1) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            return plugin;
        };
        // The device type goes to the host first, then its two stream infos.
        host.RegisterDevType(regInfo);

        // The MJPEG stream info lists the same four channels as the H264 one below.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(CubeCameraTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // The H264 stream info for the cube camera.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(CubeCameraTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }

    #endregion

    #region FixedDome

    /// <summary>
    /// The fixed dome registers with brand-only discovery, FTP, and MJPEG and H264 streams.
    /// </summary>
    private void RegisterFixedDome(IPluginHost host)
    {

        DevType_RegInfo regInfo = new DevType_RegInfo();
        // The delegate returns a new discovery kit on each call.
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(FixedDomeTypeGuid);
        // Reads the fixed dome name from the table.
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // An empty subParams throws at the first index below.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // The MJPEG and H264 branches each map Primary and Secondary to the same provider; any
            // other format leaves them unmapped.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }


            // A third or later sub-stream is never consulted; only index 1 feeds the extra
            // channels.
            if (subParams.Length > 1) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            return plugin;
        };
        // Registered before the stream infos that share its GUID.
        host.RegisterDevType(regInfo);

        // Both stream infos list four channels over UDP and TCP.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(FixedDomeTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // H264 stream info for the fixed dome.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(FixedDomeTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }
    #endregion

    #region Fisheye

    /// <summary>
    /// The fisheye camera registers only primary and secondary channels, and its factory ignores
    /// every sub-stream after the first.
    /// </summary>
    private void RegisterFisheyeCamera(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // Discovery by brand only, like most types here.
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(FisheyeCameraTypeGuid);
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // The flags are digital inputs and video without HasMediaStreams, which every other camera
        // type sets.
        regInfo.Capabilities = DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // Reads only subParams[0], which must exist.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // For example, [H264, MJPEG] maps H264FrameProvider5 to Primary and Secondary and
            // leaves the MJPEG entry unused.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }

            // Returns with at most two channels mapped.
            return plugin;
        };
        // The device type is registered ahead of its two stream infos.
        host.RegisterDevType(regInfo);

        // The MJPEG stream info lists only the two channels the factory can fill.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(FisheyeCameraTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        // Only Primary and Secondary are listed, with no ExtraStream or MjpegSecondary, matching
        // the factory above.
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // H264 stream info with the same two channels.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(FisheyeCameraTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        // Lists the same two channels as the MJPEG entry.
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }

    #endregion

    #region MiniDome

    /// <summary>
    /// The mini dome follows the cube and fixed dome pattern: brand-only discovery, FTP, and MJPEG
    /// and H264.
    /// </summary>
    private void RegisterMiniDome(IPluginHost host)
    {
        // Fresh registration info for each call of this method.
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(MiniDomeTypeGuid);
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // Media streams, digital inputs and video.
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // Needs a non-empty subParams, since the first entry is indexed directly.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // MJPEG maps JpegFrameProvider and H264 maps H264FrameProvider5, to both main
            // channels.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }

            // The second sub-stream is used when there are two or more entries, and only its
            // format is read.
            if (subParams.Length > 1) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            return plugin;
        };
        // Registered before its stream infos.
        host.RegisterDevType(regInfo);

        // The first of two stream infos, each listing four channels.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(MiniDomeTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // H264 stream info for the mini dome.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(MiniDomeTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }
    #endregion

    #region MultiFocalDome

    /// <summary>
    /// The multi-focal dome registers the same way as the mini dome, under its own GUID and model
    /// name.
    /// </summary>
    private void RegisterMultiFocalDome(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // The brand pattern is rebuilt on each discovery request.
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(MultiFocalDomeTypeGuid);
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // The same flags as the other fixed camera types.
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // The first sub-stream must be present, or indexing throws.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // An MPEG4 or other format here leaves Primary and Secondary unmapped.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }

            // For example, [H264, H264] puts H264FrameProvider5 on all four channels.
            if (subParams.Length > 1) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            return plugin;
        };
        // The device type is registered first.
        host.RegisterDevType(regInfo);

        // MJPEG and H264 stream infos follow, both over UDP and TCP.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(MultiFocalDomeTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // H264 stream info for the multi-focal dome.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(MultiFocalDomeTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }
    #endregion

    #region PanTilt

    /// <summary>
    /// Registers the same capability flags as the fixed camera types; the Ptz flag and a PTZ
    /// controller appear only in the speed dome registration.
    /// </summary>
    private void RegisterPanTiltCamera(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // Discovery by the unanchored brand pattern only.
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(PanTiltCameraTypeGuid);
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // No Ptz flag is included in this set.
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // Reads subParams[0] without a check, so the array must not be empty.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // One provider type serves both main channels, picked by the first format.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }

            // Any count of two or more maps the second entry to the extra channels.
            if (subParams.Length > 1) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            return plugin;
        };
        // Registered before its two stream infos.
        host.RegisterDevType(regInfo);

        // MJPEG stream info with the standard four channels.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(PanTiltCameraTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // H264 stream info for the pan-tilt camera.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(PanTiltCameraTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }
    #endregion

    #region SpeedDome
    /// <summary>
    /// The speed dome is the one type that adds PTZ control and an MdStream channel served by
    /// TcpMotionProvider.
    /// </summary>
    private void RegisterSpeedDome(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // Discovery by brand only, with no model pattern.
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(SpeedDomeTypeGuid);
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // The only registration that adds the Ptz flag to the camera flags.
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video | DevType_Capabilities.Ptz;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // Creates a new service per connection; subParams[0] must exist.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // Each service gets its own PTZ controller, built from the address, login and password
            // in the connection parameters.
            plugin.PtzController = new MideDor.CgiPtzController4(conParam.Address, conParam.Login, conParam.Password);
            // Mapped before the format check, so MdStream gets TcpMotionProvider even when the
            // first sub-stream's format matches neither branch.
            plugin.StreamSourceTypes[ChannelStreamTypes.MdStream] = typeof(MideDor.TcpMotionProvider);
            // Only MJPEG and H264 are handled; other formats leave Primary and Secondary unmapped.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }

            // An exact-two test, as in the bullet camera factory: three or more entries leave
            // ExtraStream and MjpegSecondary unmapped. For example, [MJPEG, H264] maps
            // JpegFrameProvider to the main channels, H264FrameProvider5 to the extra ones, and
            // TcpMotionProvider to MdStream.
            if (subParams.Length == 2) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            // Returns with MdStream always mapped and up to four video channels.
            return plugin;
        };
        // The device type is registered before its stream infos.
        host.RegisterDevType(regInfo);

        // The MJPEG stream info adds MdStream to the four video channels.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(SpeedDomeTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        // MdStream is listed for both formats, matching the factory's unconditional mapping of
        // that channel.
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // H264 stream info with the same five channels.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(SpeedDomeTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        // The same five-channel set as the MJPEG entry above.
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary | ChannelStreamTypes.MdStream;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }
    #endregion

    #region VideoDecoder

    /// <summary>
    /// The video decoder registers with the same camera flags, FTP port and two formats as the
    /// fixed camera types.
    /// </summary>
    private void RegisterVideoDecoder(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // Discovery matches brand text only.
        regInfo.GetDiscoveryKit = delegate {
            Regex brandRegex = new Regex("Geo\\s*-?\\s*Vision", RegexOptions.IgnoreCase);
            return new OnvifDiscoveryKit(brandRegex, null, null, RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(VideoDecoderTypeGuid);
        regInfo.DevTypeModelName = ModelNamesByGuid[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // Media streams, digital inputs and video, as for the other non-PTZ types.
        regInfo.Capabilities = DevType_Capabilities.HasMediaStreams | DevType_Capabilities.DigitalInputs | DevType_Capabilities.Video;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() {
                FtpHelper.FtpPortDescriptor
            };
        // subParams must hold at least one entry, which is read without a check.
        regInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService plugin = new CameraService(conParam, subParams);
            // The first sub-stream's format sets the provider for Primary and Secondary alike.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.JpegFrameProvider);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                plugin.StreamSourceTypes[ChannelStreamTypes.Primary] = typeof(MideDor.H264FrameProvider5);
                plugin.StreamSourceTypes[ChannelStreamTypes.Secondary] = typeof(MideDor.H264FrameProvider5);
            }


            // Two or more entries map the second sub-stream; later entries are not read.
            if (subParams.Length > 1) {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.JpegFrameProvider);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    plugin.StreamSourceTypes[ChannelStreamTypes.ExtraStream] = typeof(MideDor.H264FrameProvider5);
                    plugin.StreamSourceTypes[ChannelStreamTypes.MjpegSecondary] = typeof(MideDor.H264FrameProvider5);
                }
            }

            // Returns with the channels the format branches mapped.
            return plugin;
        };
        // Registered before the two stream infos that share its GUID.
        host.RegisterDevType(regInfo);

        // The MJPEG stream info lists four channels over UDP and TCP.
        MediaStream_RegInfo mjpegStreamInfo = new MediaStream_RegInfo();
        mjpegStreamInfo.DeviceTypeGuid = new Guid(VideoDecoderTypeGuid);
        mjpegStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mjpegStreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        mjpegStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        mjpegStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mjpegStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        // The H264 stream info for the video decoder completes the last registration that
        // Initialize's camera calls make.
        MediaStream_RegInfo h264StreamInfo = new MediaStream_RegInfo();
        h264StreamInfo.DeviceTypeGuid = new Guid(VideoDecoderTypeGuid);
        h264StreamInfo.StreamFormat = VideoStreamFormats.H264;
        h264StreamInfo.ConnectionType = NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp;
        h264StreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MjpegSecondary | ChannelStreamTypes.Secondary | ChannelStreamTypes.Primary;
        h264StreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        h264StreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(h264StreamInfo);
    }
    #endregion
}
