/*
 * Connects to an MJPEG camera over RTSP and pushes stream settings to the camera or video server
 * through HTTP Param.cgi update requests. On connect, the host and path come from the configured
 * address. The RTSP port comes from the device's Param.cgi list reply: the plain RTSP port for the
 * main stream, the multicast one for the subsidiary stream. Only then does the base class open the
 * session. The static setting methods send resolution, then quality, then frame rate, each as a
 * separate request. They skip any setting the stream leaves to the camera and call
 * ThreadHelper.Sleep(1000) after each request sent.
 */
using Gardalor;
using Gardalor.Frames.Rgb;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Utils;
using Basic.Utils.Network;
using System;
using System.Net;
using System.Threading;

public class MjpegCamera : RtspMjpegCameraBase
{
    /// <summary>
    /// Fixes three of the RTSP session flags that RtspSession2 later receives when the base Connect
    /// runs; flags 2 and 3 are not set here.
    /// </summary>
    public MjpegCamera(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        rtspFlag1 = true;
        rtspFlag4 = false;
        rtspFlag5 = false;
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {
        // Falls back to the whole address when no separate host part can be taken from it, and to
        // an empty path when it has none.
        cameraHost = NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            AddressPart.Host,
            conParams.Address);
        cameraPath = NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            AddressPart.Path,
            string.Empty);


        // Only these two branches set controlPort. For any other stream type it keeps whatever
        // value it held before, because this Connect does not read a port from the address.
        if (subParams.StreamType == StreamTypes.Main)
        {
            LoadRtspPort();
        }
        else if (subParams.StreamType == StreamTypes.Subsidiary)
        {
            LoadMulticastRtspPort();
        }

        rtspUrl = string.Format("rtsp://{0}:{1}", cameraHost, controlPort);
        // Runs last so that cameraHost, controlPort and cameraPath filled above are in place when
        // the base class connects.
        return base.Connect(cancellationToken);
    }

    /// <summary>
    /// The null return is not a port; the port reaches the connection only through the controlPort
    /// field written by RequestRtspPort.
    /// </summary>
    protected override string LoadRtspPort()
    {
        RequestRtspPort();
        return null;
    }

    protected override string LoadMulticastRtspPort()
    {
        RequestMulticastRtspPort();
        return null;
    }


    /// <summary>
    /// Queries the rtp.rtspport group over HTTP with the camera credentials and parses its
    /// rtp.rtspport value straight into controlPort; int.TryParse writes 0 there when the reply is
    /// not an integer.
    /// </summary>
    private void RequestRtspPort()
    {
        int.TryParse(
            CameraHttpClient3.GetParameters(
                CameraCredentials, string.Format(
                    "http://{0}{1}",
                    conParams.Address,
                    "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"))["rtp.rtspport"],
            out controlPort);
    }

    /// <summary>
    /// Lists the whole rtp group and picks out the rtp.mrtspport key, parsing it into controlPort
    /// the same way as the unicast port.
    /// </summary>
    private void RequestMulticastRtspPort()
    {
        int.TryParse(
            CameraHttpClient3.GetParameters(
                CameraCredentials, string.Format(
                    "http://{0}{1}",
                    conParams.Address,
                    "/cgi-bin/Param.cgi?action=list&group=rtp"))["rtp.mrtspport"],
            out controlPort);
    }


    /// <summary>
    /// Static, so it runs without a camera instance. Every exception inside the try block, HTTP
    /// errors included, is logged and swallowed, so the caller gets no signal that a setting was
    /// not applied.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        var camAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var camPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        try
        {
            string streamTypeParam = "";

            // The dual prefix turns each key into its subsidiary-stream form, e.g.
            // video.resolution becomes video.dualresolution and video.quality becomes
            // video.dualquality; the main stream uses the bare keys.
            if (subParams.StreamType == StreamTypes.Subsidiary)
            {
                streamTypeParam = "dual";
            }

            // Resolution
            if (!subParams.IsUsingCamResolutionSetting)
            {
                var resolString = ResolutionFormatter.Format(subParams.VideoResolution);
                // An unsupported size comes back as an empty string, which skips only the
                // resolution request; compression and frame rate are still sent.
                resolString = ConvertResolution(subParams.StreamType, resolString);

                if (!string.IsNullOrEmpty(resolString))
                {
                    string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.{1}resolution={2}", conParams.Address, streamTypeParam, resolString);
                    Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);
                    string answer = CameraHttpClient3.SendRequest(credentials, request);
                    Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answer);
                    ThreadHelper.Sleep(1000);
                }
            }

            // Compression
            if (!subParams.IsUsingCamCompressionSetting)
            {
                SetCompression(subParams, conParams, credentials, streamTypeParam);
            }

            // Framerate
            if (!subParams.IsUsingCamFrameRateSetting)
            {
                // For the camera the main stream may run at 1 to 24 fps and the subsidiary stream
                // at 1 to 15; other values are logged and not sent.
                SetFramerate(subParams, conParams, credentials, 24, 15);
            }
        }
        catch (Exception ex)
        {
            Logger.Write("Error changing the settings on the MJPEG codec:" + ex.Message);
        }
    }

    /// <summary>
    /// Same sequence as SetCameraSettings but for a video server, with its own resolution table and
    /// a 30 fps main-stream limit.
    /// </summary>
    public static void SetNVSSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        var camAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var camPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        try
        {
            string streamTypeParam = "";

            if (subParams.StreamType == StreamTypes.Subsidiary)
            {
                streamTypeParam = "dual";
            }

            // Resolution
            if (!subParams.IsUsingCamResolutionSetting)
            {
                string resolString = ResolutionFormatter.Format(subParams.VideoResolution);

                // Both stream types share these codes here; only the dual key prefix tells them
                // apart.
                if (resolString == "352x240")
                {
                    resolString = "1";
                }
                else if (resolString == "704x480")
                {
                    resolString = "3";
                }
                else
                {
                    // This return leaves the whole method, so an unsupported resolution also stops
                    // the compression and frame rate requests, unlike in SetCameraSettings.
                    Logger.Write("Invalid resolution: " + resolString);
                    return;
                }

                string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.{1}resolution={2}", conParams.Address, streamTypeParam, resolString);
                Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);
                string answer = CameraHttpClient3.SendRequest(credentials, request);
                Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answer);
                ThreadHelper.Sleep(1000);
            }

            // Compression
            if (!subParams.IsUsingCamCompressionSetting)
            {
                SetCompression(subParams, conParams, credentials, streamTypeParam);
            }

            // Framerate
            if (!subParams.IsUsingCamFrameRateSetting)
            {
                SetFramerate(subParams, conParams, credentials, 30, 15);
            }
        }
        catch (Exception ex)
        {
            Logger.Write("Error changing settings on the video server for the MJPEG codec:" + ex.Message);
        }
    }

    /// <summary>
    /// Chooses the key from the stream type: Subsidiary with 1..maxAltFps sends
    /// video.dualframerate, Main with 1..maxMainFps sends video.framerate. E.g. a subsidiary stream
    /// at 20 fps with maxAltFps 15 fails the first test and, not being Main, the second too, so it
    /// is only logged. A stream of any other type always ends in the log branch.
    /// </summary>
    private static void SetFramerate(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, int maxMainFps, int maxAltFps)
    {
        string request;
        string answer;

        if (subParams.LiveFrameRate >= 1 && subParams.LiveFrameRate <= maxAltFps && subParams.StreamType == StreamTypes.Subsidiary)
        {
            request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.dualframerate={1}", conParams.Address, subParams.LiveFrameRate);
            answer = CameraHttpClient3.SendRequest(credentials, request);
        }
        else if (subParams.LiveFrameRate >= 1 && subParams.LiveFrameRate <= maxMainFps && subParams.StreamType == StreamTypes.Main)
        {
            request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.framerate={1}", conParams.Address, subParams.LiveFrameRate);
            answer = CameraHttpClient3.SendRequest(credentials, request);
        }
        else
        {
            Logger.Write("Invalid value of FPS: " + subParams.LiveFrameRate);
            return;
        }

        // Request and answer are logged together only after the request has been sent; the invalid
        // branch returned earlier and sent nothing.
        Logger.Write("Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + request);
        Logger.Write("Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + answer);
        ThreadHelper.Sleep(1000);
    }

    /// <summary>
    /// Sends the compression level as the quality value under the prefixed key, e.g. level 5 on the
    /// subsidiary stream gives video.dualquality=5.
    /// </summary>
    private static void SetCompression(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, string streamTypeParam)
    {
        int quality;
        // A level of zero or below falls back to quality 1.
        if (subParams.CompressionLevel > 0)
        {
            quality = subParams.CompressionLevel;
        }
        else
        {
            quality = 1;
        }

        string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.{1}quality={2}", conParams.Address, streamTypeParam, quality);
        Logger.Write("Changing the settings on the camera: compression." + Environment.NewLine + "Request: " + request);
        string answer = CameraHttpClient3.SendRequest(credentials, request);
        Logger.Write("Changing the settings on the camera: compression." + Environment.NewLine + "Answer: " + answer);
        ThreadHelper.Sleep(1000);
    }



    /// <summary>
    /// Maps a WxH string to the device's numeric resolution code per stream type. Main accepts
    /// 352x240, 640x480, 1024x768 and 1280x960 (codes 1, 2, 4, 5); Subsidiary accepts 320x240 and
    /// 640x480 (codes 1, 2). E.g. 1024x768 gives 4 on Main but an empty string on Subsidiary.
    /// </summary>
    private static string ConvertResolution(StreamTypes streamTypeParam, string resolString)
    {
        if (streamTypeParam == StreamTypes.Main)
        {
            if (resolString == "352x240")
            {
                resolString = "1";
            }
            else if (resolString == "640x480")
            {
                resolString = "2";
            }
            else if (resolString == "1024x768")
            {
                resolString = "4";
            }
            else if (resolString == "1280x960")
            {
                resolString = "5";
            }
            else
            {
                Logger.Write("Invalid permission for the main stream:" + resolString);
                // The empty string is the caller's signal to skip the resolution request.
                return "";
            }
        }
        else if (streamTypeParam == StreamTypes.Subsidiary)
        {
            if (resolString == "320x240")
            {
                resolString = "1";
            }
            else if (resolString == "640x480")
            {
                resolString = "2";
            }
            else
            {
                Logger.Write("Invalid permission for alternative stream: " + resolString);
                return "";
            }
        }
        // A stream type that is neither Main nor Subsidiary returns the input unchanged, so the
        // caller sends the WxH text as it is.
        return resolString;
    }
}
