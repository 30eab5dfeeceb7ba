/*
 * Configures a camera through HTTP CGI commands and streams from it through MjpegSourceBase. The
 * constructor takes the camera IP from the address. _PreStart then asks the camera, on its web
 * port, for the video data port and stores it in controlPort before the base class opens the
 * stream, so the stream connects to that data port. SetCameraSettings is a separate static path:
 * for each of resolution, compression and frame rate not left to the camera, it sends one GET to
 * the web port and logs the request and the reply. The replies are only logged and never checked.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class ConfiguredCamera : MjpegSourceBase
{
    public ConfiguredCamera(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // GetPart is given the whole address as its default, so an address with no separable IP
        // part is used as the host unchanged.
        _camIP = NetworkAddressHelper.GetPart(conParams.Address, AddressPart.IP, conParams.Address);
    }

    protected override bool _PreStart(CancellationToken cancellationToken)
    {
        // This assignment must come first because GetDataPort builds its URL from controlPort and
        // needs the web port there. That is 80 when the address carries no port. The next line
        // then replaces it with the data port the camera reports, which the base _PreStart passes
        // to CameraStream.
        controlPort = int.Parse(NetworkAddressHelper.GetPart(conParams.Address, AddressPart.Port, "80"));
        // int.Parse throws FormatException when the extracted reply text is not a plain integer,
        // so the start fails before any stream is created.
        controlPort = int.Parse(GetDataPort());
        return base._PreStart(cancellationToken);
    }

    protected override string GetDataPort()
    {
        // Sends one PORT_VIDEO request with CameraCredentials. The reply is logged in full, next
        // to the same URL built again, before it is parsed.
        var response = CameraHttpClient3.SendWebRequest(CameraCredentials, string.Format("http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", _camIP, controlPort));
        Logger.Log(
            "Defining the data port." + Environment.NewLine +
            "Request: " + string.Format( "http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", _camIP, controlPort) + Environment.NewLine +
            "Answer: " + response);

        // Takes the text after '=' with the single quote as both the opening and closing
        // delimiter, which is the quoted value in the reply. _PreStart passes the result to
        // int.Parse.
        return ResponseParser.GetBetween(response, "=", new[]{'\''}, new[]{'\''});
    }

    protected override string GetStreamPath()
    {
        // Returns null, so this class supplies no stream path of its own.
        return null;
    }

    /// <summary>
    /// Static: it needs no instance or open stream, and it builds its credentials from the login
    /// and password in conParams rather than from CameraCredentials. Each block below is skipped
    /// when the matching IsUsingCam flag says the camera keeps its own setting.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams,
                                                 SubStreamParameters subParams)
    {            
        var connUsername = new NetworkCredential(conParams.Login, conParams.Password);
        var camIP = NetworkAddressHelper.GetPart(conParams.Address, AddressPart.IP, conParams.Address);
        // The port defaults to "80". This is the web port used for CGI commands, not the data port
        // that _PreStart discovers.
        var camPort = int.Parse(NetworkAddressHelper.GetPart(conParams.Address, AddressPart.Port, "80"));


        // Resolution is sent only for MJPEG and MPEG4. Other formats get no resolution request.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                // Substring(3) drops the first three characters of the formatted resolution, and
                // the URL puts N in front of what remains. It throws ArgumentOutOfRangeException
                // if the formatted text is shorter than three characters.
                var resp = CameraHttpClient3.SendWebRequest(connUsername,
                    string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_RESOLUTION=N{2}", camIP, camPort,
                                  ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)));
                Logger.Log("Changing MJPEG Permissions: " + Environment.NewLine +
                           "Request: " +
                           string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_RESOLUTION=N{2}", camIP, camPort,
                                         ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)) + Environment.NewLine +
                           "Answer: " + resp);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                var resp = CameraHttpClient3.SendWebRequest(connUsername,
                    string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_RESOLUTION=N{2}", camIP, camPort,
                                  ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)));
                Logger.Log("MPEG4 permissions change: " + Environment.NewLine +
                           "Request: " +
                           string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_RESOLUTION=N{2}", camIP, camPort,
                                         ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)) + Environment.NewLine +
                           "Answer: " + resp);
            }
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Level 0 is skipped because the quality is 10 divided by the level. With integer
            // division, level 1 gives 10, level 3 gives 3, levels 4 and 5 both give 2, and any
            // level above 10 gives 0.
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG && subParams.CompressionLevel != 0)
            {
                var resp = CameraHttpClient3.SendWebRequest(connUsername,
                    string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY={2}", camIP, camPort,
                                  10/subParams.CompressionLevel));
                Logger.Log("Shift compressions of MJPEG: " + Environment.NewLine +
                           "Request: " +
                           string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY={2}", camIP, camPort,
                                         10/subParams.CompressionLevel) + Environment.NewLine +
                           "Answer: " + resp);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                // Level 1 maps to HIGH, 2 to 4 to MIDDLE and 5 to 7 to LOW. Anything else,
                // including 0, negatives and 8 or more, maps to NONE. For example, level 6 sends
                // VIDEO_MPEG4_QUALITY=LOW.
                string quality;
                if (subParams.CompressionLevel == 1) quality = "HIGH";
                else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4) quality = "MIDDLE";
                else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7) quality = "LOW";
                else quality = "NONE";

                var resp = CameraHttpClient3.SendWebRequest(connUsername,
                    string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY={2}", camIP, camPort, quality));
                Logger.Log("Shift compressions of MPEG4: " + Environment.NewLine +
                           "Request: " +
                           string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY={2}", camIP, camPort,
                                         quality) + Environment.NewLine +
                           "Answer: " + resp);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.H264)
            {
                // Uses the same level mapping as MPEG4, but the request goes to the encoder
                // endpoint instead of mpeg4.
                string quality;
                if (subParams.CompressionLevel == 1) quality = "HIGH";
                else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4) quality = "MIDDLE";
                else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7) quality = "LOW";
                else quality = "NONE";

                var resp = CameraHttpClient3.SendWebRequest(connUsername,
                    string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_H264_QUALITY={2}", camIP, camPort, quality));
                Logger.Log("Shift compressions of H264: " + Environment.NewLine +
                           "Request: " +
                           string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_H264_QUALITY={2}", camIP, camPort,
                                         quality) + Environment.NewLine +
                           "Answer: " + resp);
            }
        }


        // Frame rate is sent only for MJPEG and MPEG4, so H264 gets no FPS request. LiveFrameRate
        // is written into the URL as it is.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                var resp = CameraHttpClient3.SendWebRequest(connUsername,
                    string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={2}", camIP, camPort,
                                  subParams.LiveFrameRate));
                Logger.Log("Fps shift on MJPEG: " + Environment.NewLine +
                           "Request: " +
                           string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={2}", camIP, camPort,
                                         subParams.LiveFrameRate) + Environment.NewLine +
                           "Answer: " + resp);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                var resp = CameraHttpClient3.SendWebRequest(connUsername,
                    string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={2}", camIP, camPort,
                                  subParams.LiveFrameRate));
                Logger.Log("Change FPS of MPEG4: " + Environment.NewLine +
                           "Request: " +
                           string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={2}", camIP, camPort,
                                         subParams.LiveFrameRate) + Environment.NewLine +
                           "Answer: " + resp);
            }
        }
    }
}
