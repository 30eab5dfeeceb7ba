/*
 * Connects to an MPEG-4 camera over RTSP and pushes resolution, bitrate and frame rate to the
 * camera or video server through HTTP Param.cgi update requests. On connect the RTSP port starts
 * as the port in the configured address, 554 if none is given. For the main stream it is then
 * replaced by the device's reported rtp.rtspport, while other streams keep the address port. The
 * static setting methods send resolution, then bitrate, then frame rate under the same keys
 * whatever the stream type. They skip settings left to the camera and call
 * ThreadHelper.Sleep(1000) after each request sent.
 */
using Gardalor;
using Gardalor.Frames.Rgb;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;
using Basic.Utils.Network;
using System;
using System.Net;
using System.Threading;

public class Mpeg4Camera : RtspMpeg4CameraBase
{
    /// <summary>
    /// Fixes three of the RTSP session flags that RtspSession2 later receives when the base Connect
    /// runs; flags 2 and 3 are not set here.
    /// </summary>
    public Mpeg4Camera(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams , Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        rtspFlag1 = true;
        rtspFlag4 = false;
        rtspFlag5 = false;
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {
        cameraHost = NetworkAddressHelper.GetAddressPart(
            conParams.Address, 
            AddressPart.Host, 
            conParams.Address);
        // The address port, or 554 when the address has none, is the fallback that RequestRtspPort
        // may overwrite for the main stream.
        controlPort = int.Parse(
            NetworkAddressHelper.GetAddressPart(
                conParams.Address, 
                AddressPart.Port, 
                "554"));
        cameraPath = NetworkAddressHelper.GetAddressPart(
            conParams.Address, 
            AddressPart.Path,
            string.Empty);

        // Only the main stream asks the device for its port; a subsidiary stream connects on the
        // address port, because LoadMulticastRtspPort is not called here.
        if (subParams.StreamType == StreamTypes.Main)
        {
            LoadRtspPort();
        }

        rtspUrl = string.Format("rtsp://{0}:{1}", cameraHost, controlPort);
        return base.Connect(cancellationToken);
    }

    protected override string LoadRtspPort()
    {
        RequestRtspPort();
        return null;
    }

    /// <summary>
    /// No multicast port lookup is made for this codec, so controlPort is left untouched.
    /// </summary>
    protected override string LoadMulticastRtspPort()
    {
        return null;
    }


    private void RequestRtspPort()
    {
        // A non-integer reply leaves controlPort as the port taken from the address.
        int port;
        if (int.TryParse(
            CameraHttpClient3.GetParameters(
                CameraCredentials, string.Format(
                    "http://{0}{1}", 
                    conParams.Address, 
                    "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"))["rtp.rtspport"], 
            out port))
        {
            controlPort = port;
        }
    }

    /// <summary>
    /// Any exception inside the try block is logged and swallowed, so the caller cannot tell
    /// whether the settings were applied.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams , SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        var camAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var camPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        
        try
        {
           // Resolution
            if (!subParams.IsUsingCamResolutionSetting)
            {
                var resolString = ResolutionFormatter.Format(subParams.VideoResolution);

                // Only 320x240 (code 1) and 640x480 (code 2) are accepted, and the key has no
                // stream prefix, so main and subsidiary streams both write the same
                // video.resolution value.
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
                    Logger.Write("Invalid resolution: " + resolString);
                    // Returning here also skips the bitrate and frame rate requests.
                    return;
                }

                string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.resolution={1}", conParams.Address, resolString);
                Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);
                string answer = CameraHttpClient3.SendRequest(credentials, request);
                Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answer);
                ThreadHelper.Sleep(1000);
            }

            // Compression
            if (!subParams.IsUsingCamCompressionSetting)
            {
                SetCompression(subParams, conParams, credentials);
            }

            // Framerate
            if (!subParams.IsUsingCamFrameRateSetting)
            {
                // The camera range is 1 to 24 fps; SetNVSSettings allows up to 30.
                SetFramerate(subParams, conParams, credentials, 1, 24);
            }
        }
        catch (Exception ex)
        {
            Logger.Write("Error changing settings on camera for MPEG 4 codec:" + ex.Message);
        }
    }

    public static void SetNVSSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        var camAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var camPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        try
        {
            // Resolution
            if (!subParams.IsUsingCamResolutionSetting)
            {
                var resolString = ResolutionFormatter.Format(subParams.VideoResolution);

                // The video server takes 352x240 (code 1) and 704x480 (code 3) instead of the
                // camera's sizes.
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
                    Logger.Write("Invalid resolution: " + resolString);
                    return;
                }

                string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.resolution={1}", conParams.Address, resolString);
                Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);
                string answer = CameraHttpClient3.SendRequest(credentials, request);
                Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answer);
                ThreadHelper.Sleep(1000);
            }

            // Compression
            if (!subParams.IsUsingCamCompressionSetting)
            {
                SetCompression(subParams, conParams, credentials);
            }

            // Framerate
            if (!subParams.IsUsingCamFrameRateSetting)
            {
                SetFramerate(subParams, conParams, credentials, 1, 30);
            }
        }
        catch (Exception ex)
        {
            Logger.Write("Error changing settings on the video server for the MPEG 4 codec:" + ex.Message);
        }
    }

    /// <summary>
    /// Inclusive range check: a rate below minFps or above maxFps is logged and nothing is sent.
    /// Unlike the MJPEG variant, the request is logged before sending, so a send that throws still
    /// leaves the request in the log.
    /// </summary>
    private static void SetFramerate(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, int minFps, int maxFps)
    {
        if (subParams.LiveFrameRate >= minFps && subParams.LiveFrameRate <= maxFps)
        {
            string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.framerate={1}", conParams.Address, subParams.LiveFrameRate);
            Logger.Write("Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + request);
            string answer = CameraHttpClient3.SendRequest(credentials, request);
            Logger.Write("Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + answer);
            ThreadHelper.Sleep(1000);
        }
        else
        {
            Logger.Write("Invalid value of FPS: " + subParams.LiveFrameRate);
        }
    }

    /// <summary>
    /// Turns the compression level into an inverted bitrate value, bitrate = 11 - level, so heavier
    /// compression gives a lower value. E.g. level 1 gives 10, level 3 gives 8 and level 10 gives
    /// 1. A level of zero or below gives 10, the same as level 1.
    /// </summary>
    private static void SetCompression(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials)
    {
        int bitrate;

        if (subParams.CompressionLevel > 0)
        {
             bitrate = 10 - subParams.CompressionLevel + 1;
        }
        else
        {
            bitrate = 10;
        }

        string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.bitrate={1}", conParams.Address, bitrate);
        Logger.Write("Changing the settings on the camera: compression." + Environment.NewLine + "Request: " + request);
        string answer = CameraHttpClient3.SendRequest(credentials, request);
        Logger.Write("Changing the settings on the camera: compression." + Environment.NewLine + "Answer: " + answer);
        ThreadHelper.Sleep(1000);
    }
}
