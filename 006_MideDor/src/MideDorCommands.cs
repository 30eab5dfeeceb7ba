/*
 * Concrete camera streams build their HTTP stream URL in the constructor and offer static
 * SetCameraSettings helpers that send camera.cgi GET requests to change resolution or frame rate.
 * Each constructor splits conParams.Address into host and port, with "80" as the default port. It
 * then picks a request path and appends a query string built by GetCamParams. Depending on the
 * class, GetCamParams adds "audioin=on" when sound is on and "speed" with the live frame rate when
 * the camera's own frame-rate setting is not used. SetCameraSettings is static and independent of
 * streaming, and it sends requests only for settings the sub-stream does not leave to the camera.
 */
using System;
using System.Net;
using System.Collections.Specialized;

using Basic.Parsing.TransportLevel;
using Basic;
using Basic.Utils.Network;
using Basic.Data;
using Basic.Utils;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.CameraService;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;


/// <summary>
/// The path is fixed at /mpeg4. Both path overrides return null, and the constructor does not call
/// them.
/// </summary>
public class Mpeg4CameraStream2: Mpeg4StreamBase
{
    #region helpers

        /// <summary>
        /// Only sound goes into this URL. The frame rate is not included here, though
        /// SetCameraSettings can set it through M4FrameRate.
        /// </summary>
        private string GetCamParams()
        {
            var pars = new NameValueCollection();
            // addintes audio setting
            if (conParams.IsSoundOn)
            {
                pars.Add("audioin", "on");
            }

            var cameraParams = QueryStringBuilder.CreateUrlGetRequestString(pars);
            // A null result becomes "" so the caller always gets a non-null string.
            if (string.IsNullOrEmpty(cameraParams))
            {
                cameraParams = "";
            }
            return cameraParams;
        }
    #endregion

    public Mpeg4CameraStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        #region define URL parameters
        address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        // The port part defaults to "80", and a port that is not numeric makes int.Parse throw
        // FormatException.
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        requestPath = @"/mpeg4";
        url = string.Format("http://{0}:{1}{2}{3}", address, controlPort, requestPath, GetCamParams());
        #endregion
    }

    #region virtual functions overriding
    protected override string getCodecRequestPath()
    {
        return null;
    }

    protected override string getJpegRequestPath()
    {
        return null;
    }

    #region static methods
    /// <summary>
    /// Sends up to two camera.cgi requests with the given login. The URLs use conParams.Address
    /// exactly as given, including any port.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string videoResolution = ResolutionFormatter.GetContainerSize(subParams.VideoResolution); //here container size and mjpeg resolution are the same
            // Only the width before "x" is sent, so "640x480" gives "640". A size without "x"
            // makes IndexOf return -1, and Substring then throws.
            string ImageSize = videoResolution.Substring(0, videoResolution.IndexOf("x"));
            string ImageHeight = videoResolution.Substring(videoResolution.IndexOf("x") + 1, videoResolution.Length - videoResolution.IndexOf("x") - 1);

            // changes mpeg resolution
            string requestString = CameraHttpClient3.HttpRequest(credential, string.Format("http://{0}/command/camera.cgi?M4ImageSize={1},1",
                conParams.Address,
                ImageSize));

            Logger.Debug("Change permission." + Environment.NewLine + "Request: " + string.Format("http://{0}/command/camera.cgi?M4ImageSize={1},1",
                conParams.Address,
                ImageSize));
        }

        // This runs only when the sub-stream does not defer to the camera's frame rate.
        // LiveFrameRate is written with its default string form.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string requestString = CameraHttpClient3.HttpRequest(credential, string.Format("http://{0}/command/camera.cgi?M4FrameRate={1}",
                conParams.Address,
                subParams.LiveFrameRate));
            Logger.Debug("Shift FPS." + Environment.NewLine + "Request: " + string.Format("http://{0}/command/camera.cgi?M4FrameRate={1}",
                  conParams.Address,
                  subParams.LiveFrameRate));
        }
    }
    #endregion
    #endregion
}

/// <summary>
/// The request path comes from the two overrides according to StreamType, and sound is added
/// directly to the path.
/// </summary>
public class H264CameraStream2 : SoundAndVideoStreamBase
{
    #region helpers

    /// <summary>
    /// Only "speed" is added here, because the constructor puts the audio option into requestPath.
    /// </summary>
    private string GetCamParams()
    {
        var pars = new NameValueCollection();
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            pars.Add("speed", subParams.LiveFrameRate.ToString());
        }
        var cameraParams = QueryStringBuilder.CreateUrlGetRequestString(pars);
        // Turning null into "" matters here, because the constructor calls StartsWith on the
        // result.
        if (string.IsNullOrEmpty(cameraParams))
        {
            cameraParams = "";
        }
        return cameraParams;
    }
    #endregion

    public H264CameraStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        #region define URL parameters
        address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // Archive streams request /h264 and Live streams request /image2. Any other StreamType
        // leaves requestPath unchanged.
        if (subParams.StreamType == StreamTypes.Archive)
        {
            requestPath = getCodecRequestPath();
        }
        else if (subParams.StreamType == StreamTypes.Live)
        {
            requestPath = getJpegRequestPath();
        }
        // addintes audio setting
        if (conParams.IsSoundOn)
        {
            requestPath += "?audioin=on";
        }
        var camParams = GetCamParams();
        // When the path already carries "?audioin=on", a leading "?" in the camera parameters
        // becomes "&". For example, "/h264?audioin=on" plus "?speed=10" gives
        // "/h264?audioin=on&speed=10".
        if (conParams.IsSoundOn && camParams.StartsWith("?"))
        {
            camParams = "&" + camParams.Substring(1);
        }
        url = string.Format("http://{0}:{1}{2}{3}", address, controlPort, requestPath, camParams);
        #endregion

    }

    #region virtual functions overriding

    protected override string getCodecRequestPath()
    {
        return @"/h264";
    }

    protected override string getJpegRequestPath()
    {
        return @"/image2";
    }

    #region static methods
    /// <summary>
    /// Only the resolution is set here, because the frame rate travels in the stream URL as
    /// "speed". The camera's answer is logged with the request.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string videoResolution = ResolutionFormatter.GetContainerSize(subParams.VideoResolution); //here container size and mjpeg resolution are the same
            // Only the width is kept, so "1280x720" becomes "1280", which is sent as imagesize
            // with ",1" appended.
            videoResolution = videoResolution.Substring(0, videoResolution.IndexOf("x"));
            string requestString = CameraHttpClient3.HttpRequest(credential, string.Format("http://{0}/command/camera.cgi?imagesize={1},1",
                conParams.Address,
                videoResolution));
            Logger.Debug("Change permission." + Environment.NewLine + 
                "Request: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1",conParams.Address, videoResolution) + Environment.NewLine + 
                "Answer: " + requestString);
        }
    }

    #endregion
    #endregion
}

/// <summary>
/// Both the audio and speed options go into one query string built by GetCamParams.
/// </summary>
public class MjpegCameraStream2 : JpegStreamBase
{
    #region helpers

    private string GetCamParams()
    {
        var pars = new NameValueCollection();
        // addintes audio setting
        if (conParams.IsSoundOn)
        {
            pars.Add("audioin", "on");
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            pars.Add("speed", subParams.LiveFrameRate.ToString());
        }
        var cameraParams = QueryStringBuilder.CreateUrlGetRequestString(pars);
        if (string.IsNullOrEmpty(cameraParams))
        {
            cameraParams = "";
        }
        return cameraParams;
    }
    #endregion

    public MjpegCameraStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        #region define URL parameters
        address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // Archive streams request /mjpeg and Live streams request /image2. Any other StreamType
        // leaves requestPath unchanged.
        if (subParams.StreamType == StreamTypes.Archive)
        {
            requestPath = getCodecRequestPath();
        }
        else if (subParams.StreamType == StreamTypes.Live)
        {
            requestPath = getJpegRequestPath();
        }
        url = string.Format("http://{0}:{1}{2}{3}", address, controlPort, requestPath, GetCamParams());
        #endregion
    }

    #region virtual functions overriding

    protected override string getCodecRequestPath()
    {
        return @"/mjpeg";
    }

    protected override string getJpegRequestPath()
    {
        return @"/image2";
    }

    #region static methods
    /// <summary>
    /// Sends the same imagesize request as the H.264 stream, width only, and logs both the request
    /// and the camera's answer.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string videoResolution = ResolutionFormatter.GetContainerSize(subParams.VideoResolution); //here container size and mjpeg resolution are the same
            videoResolution = videoResolution.Substring(0, videoResolution.IndexOf("x"));
            string requestString = CameraHttpClient3.HttpRequest(credential, string.Format("http://{0}/command/camera.cgi?imagesize={1},1",
                conParams.Address,
                videoResolution));
            Logger.Debug("Change permission." + Environment.NewLine +
                "Request: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, videoResolution) + Environment.NewLine + 
                "Answer: " + requestString);
        }
    }

    #endregion
    #endregion
}
