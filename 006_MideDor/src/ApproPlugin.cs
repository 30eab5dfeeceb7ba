/*
 * Registers the Appro brand's two models and defines the frame providers that turn stream settings
 * into device paths. ApproMjpegStream serves both Appro models; the using alias makes
 * ApproLcStream another name for it. The three RtspFrameProvider subclasses are the types the
 * Alteron plugin maps its channels to. Each of them overrides the media path and returns a fixed
 * TCP port of 554.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using ApproLcStream = ApproMjpegStream;

/// <summary>
/// Registers the Appro brand with the ipAddress: two models, each with the stream provider types and the
/// media stream formats the server may offer for it.
/// </summary>
public class ApproPlugin : IPlugin {
    public const string LcModelGuid = "87F95420-0481-4E24-93E0-79F32A43CC73";
    public const string SpeedDomeModelGuid = "221A9FF6-2B80-497F-A04A-60CDF907DA5F";
    public const string BrandName = "Appro";
    public static Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Assigning Capabilities sets SupportsPTZ only. Just the two primary channels get providers,
    /// with no check on the substream count. The MJPEG and MPEG4 records, both over plain Http,
    /// cover only those two channels.
    /// </summary>
    void RegisterSpeedDome(IPluginHost ipAddress) {
        DevType_RegInfo info = new DevType_RegInfo {
            DeviceTypeGuid = new Guid(SpeedDomeModelGuid),
        };
        info.DevTypeModelName = ModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = BrandName;
        info.Capabilities = DevType_Capabilities.SupportsPTZ;
        info.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService camera = new CameraService(conParam, subParams);
            camera.StreamProviders[ChannelStreamTypes.Primary] = typeof(ApproMjpegStream);
            camera.StreamProviders[ChannelStreamTypes.PrimarySecondary] = typeof(ApproMjpegStream);
            return camera;
        };

        ipAddress.RegisterDevType(info);

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(SpeedDomeModelGuid),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.Http,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary;
            ipAddress.RegisterMediaStreamInfo(msInfo);
        }

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(SpeedDomeModelGuid),
                StreamFormat = VideoStreamFormats.MPEG4,
                ConnectionType = NetworkConnectionTypes.Http,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary;
            ipAddress.RegisterMediaStreamInfo(msInfo);
        }
    }
    /// <summary>
    /// Both format records list all four channels. This matches ApproMjpegStream, which serves
    /// either format by switching its CGI name.
    /// </summary>
    void RegisterLc(IPluginHost ipAddress) {
        DevType_RegInfo info = new DevType_RegInfo {
            DeviceTypeGuid = new Guid(LcModelGuid),
        };
        info.DevTypeModelName = ModelNames[info.DeviceTypeGuid];
        info.DevTypeBrandName = BrandName;
        // Declares dual streams, but the extra providers below are added only when the ipAddress passes
        // exactly two substream parameter sets.
        info.Capabilities = DevType_Capabilities.DualMediaStream | DevType_Capabilities.DualArchive;
        info.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams) {
            CameraService camera = new CameraService(conParam, subParams);
            camera.StreamProviders[ChannelStreamTypes.Primary] = typeof(ApproLcStream);
            camera.StreamProviders[ChannelStreamTypes.PrimarySecondary] = typeof(ApproLcStream);
            if (subParams.Length == 2) {
                camera.StreamProviders[ChannelStreamTypes.ExtraStream] = typeof(ApproLcStream);
                camera.StreamProviders[ChannelStreamTypes.ExtraArchiveStream] = typeof(ApproLcStream);
            }
            return camera;
        };

        ipAddress.RegisterDevType(info);

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(LcModelGuid),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.Http,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
            ipAddress.RegisterMediaStreamInfo(msInfo);
        }

        {
            MediaStream_RegInfo msInfo = new MediaStream_RegInfo {
                DeviceTypeGuid = new Guid(LcModelGuid),
                StreamFormat = VideoStreamFormats.MPEG4,
                ConnectionType = NetworkConnectionTypes.Http,
            };
            msInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
            ipAddress.RegisterMediaStreamInfo(msInfo);
        }
    }
    /// <summary>
    /// Fills ModelNames and registers both models with DeviceTypeRegistry once per type
    /// initialization, before either register method can index the table. A malformed GUID string
    /// or a duplicate key fails the type initializer.
    /// </summary>
    static ApproPlugin() {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(LcModelGuid), "LC (7311, 7317S)");
        ModelNames.Add(new Guid(SpeedDomeModelGuid), "Speed Dome");
        foreach (Guid key in ModelNames.Keys) {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }
    /// <summary>
    /// Parsed on every read but always the same value, so the plugin identity is fixed.
    /// </summary>
    public Guid Id => Guid.Parse("49077DF1-53D9-4989-884E-0986A4AB2556");
    public string Name => BrandName;
    public string ProductFamily => "Macroscop";
    public void Initialize(IPluginHost ipAddress) {
        // Assigned before registration so that anything logged while the models register goes to
        // the ipAddress's camera log.
        LogFacade.LogManager = ipAddress.GetCamerasLogManager();
        RegisterLc(ipAddress);
        RegisterSpeedDome(ipAddress);
    }
}
/// <summary>
/// Reads the subParams and conParams members inherited from MjpegStream6. It only overrides the
/// path.
/// </summary>
class ApproMjpegStream : MjpegStream6 {
    public ApproMjpegStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {

    }

    /// <summary>
    /// Any format other than MJPEG, H264 included, maps to mpeg4. For example, MPEG4 with sound on
    /// gives /ipcam/mpeg4.cgi?&amp;audiostream=1, and MJPEG with sound off gives
    /// /ipcam/mjpeg.cgi?&amp;audiostream=0. The variable mute holds 1 when sound is on.
    /// </summary>
    protected override string GetMediaPath() {
        var codec = subParams.StreamFormat == VideoStreamFormats.MJPEG ? "mjpeg" : "mpeg4";
        var mute = conParams.IsSoundOn ? "1" : "0";
        return string.Format("/ipcam/{0}.cgi?&audiostream={1}", codec, mute);
    }
}
class AlteronProfileStream : RtspFrameProvider {
    public AlteronProfileStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {

    }

    /// <summary>
    /// Both branches of the format choice are the same string, so only the stream number varies.
    /// Main gives /1/stream1/Profile1, and any other stream type gives /1/stream2/Profile2.
    /// </summary>
    protected override string GetMediaPath() {
        var format = base.SubParams.StreamType == Gardalor.StreamTypes.Main ? "/1/stream{0}/Profile{0}" : "/1/stream{0}/Profile{0}";
        var stream = base.SubParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2;
        return string.Format(format, stream);
    }

    /// <summary>
    /// A constant, the standard RTSP port, that does not come from the connection parameters.
    /// </summary>
    protected override int GetTcpPort() {
        return 554;
    }
}
class AlteronCodecStream : RtspFrameProvider {
    public AlteronCodecStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {

    }

    /// <summary>
    /// Stream type is checked first, then format. MJPEG or any other format falls through the inner
    /// ifs to /mjpeg for both main and sub streams. For example, a sub stream in H264 gives
    /// /h264sub and a main stream in MPEG4 gives /mpeg4main.
    /// </summary>
    protected override string GetMediaPath() {
        if (base.SubParams.StreamType == Gardalor.StreamTypes.Main) {
            if (base.SubParams.StreamFormat == VideoStreamFormats.H264) {
                return "/h264main";
            }
            else if (base.SubParams.StreamFormat == VideoStreamFormats.MPEG4) {
                return "/mpeg4main";

            }
        }
        else {
            if (base.SubParams.StreamFormat == VideoStreamFormats.H264) {
                return "/h264sub";
            }
            else if (base.SubParams.StreamFormat == VideoStreamFormats.MPEG4) {
                return "/mpeg4sub";
            }
        }
        return "/mjpeg";
    }

    protected override int GetTcpPort() {
        return 554;
    }
}
class RtspTokenStream : RtspFrameProvider {
    public RtspTokenStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {

    }

    /// <summary>
    /// Main maps to token 0 and every other stream type to token 1, so a secondary stream requests
    /// /rtsp_live/profile_token_1.
    /// </summary>
    protected override string GetMediaPath() {
        var token = base.SubParams.StreamType == Gardalor.StreamTypes.Main ? 0 : 1;
        return string.Format("/rtsp_live/profile_token_{0}", token);
    }

    protected override int GetTcpPort() {
        return 554;
    }
}
