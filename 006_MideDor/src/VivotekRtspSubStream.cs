using System.Globalization;
using System.Net;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A Vivotek camera's MPEG-4/H.264 stream as VivotekPlugin maps it, played over RTSP by the built
/// VivotekRtpFramePlayer (the port and the access name read off the camera's getparam.cgi). SetCameraSettings,
/// which the plug-in's SetDeviceParameters calls, writes the stream's resolution and frame rate through the camera's
/// setparam.cgi, as the vendor's MJPEG driver (MjpegStream) writes its own.
/// </summary>
public class VivotekRtspSubStream : Gardalor.IpDevices.Cameras.VivotekRtpFramePlayer
{
    public VivotekRtspSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var cred = new NetworkCredential(conParams.Login, conParams.Password);
        // The extra stream is the camera's s1, every other one its s0.
        string page = string.Format("http://{0}/cgi-bin/operator/setparam.cgi?videoin_c0_s{1}_", conParams.Address,
            subParams.StreamType == Gardalor.StreamTypes.Extra ? 1 : 0);
        if (!subParams.IsUsingCamResolutionSetting)
            CameraHttpClient3.SendRequest(cred, page + "resolution=" + ResolutionFormatter.ToResolutionCode(subParams.VideoResolution));
        if (!subParams.IsUsingCamFrameRateSetting)
            CameraHttpClient3.SendRequest(cred, page + (subParams.StreamFormat == VideoStreamFormats.H264 ? "h264" : "mpeg4") +
                "_maxframe=" + subParams.LiveFrameRate.ToString(CultureInfo.InvariantCulture));
    }
}
