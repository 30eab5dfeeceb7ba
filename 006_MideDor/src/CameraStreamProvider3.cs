/*
 * Provides RTSP video from a camera whose port and stream path come from HTTP CGI calls. When an
 * extra H.264 stream fails to open, OpenStream retries once after setting a flag that GetMediaPath
 * reads, so the retry uses the main path. The static SetCameraSettings pushes resolution and
 * compression to the camera on its own, sharing one CgiWebClient with the port lookup.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Threading;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Basic;

public class CameraStreamProvider3 : RtspFrameProvider
{
    /// <summary>
    /// Once a failed extra-stream open sets this flag, nothing in this class clears it, so every
    /// later GetMediaPath call on this instance returns "/h264".
    /// </summary>
    private bool forceMainStream;

    public CameraStreamProvider3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool OpenStream(CancellationToken token)
    {
        bool ok = base.OpenStream(token);
        
        // A failed open of any other format or stream type is returned as it is, with no retry.
        if (subParams.StreamFormat == VideoStreamFormats.H264 && subParams.StreamType == Gardalor.StreamTypes.Extra && !ok)
        {
            forceMainStream = true;
            return base.OpenStream(token);
        }
        else
        {
            return ok;
        }
    }
    
    protected override int GetTcpPort()
    {
        string request_string = "/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port";
        string response_string = HttpRequestExecutor.ExecuteGetRequest(HttpResponseReader, conParams, request_string);
        
        Logger.WriteInfo("Определение параметров."+Environment.NewLine + "Запрос: " + request_string + Environment.NewLine + "Ответ: " + response_string);

        Regex rx = new Regex(@"(?<=Port=)\d+");

        // The lookbehind takes the digits after "Port=", so "Network.RTSP.Port=8554" gives 8554;
        // with no match the value is empty and int.Parse throws FormatException.
        int res = int.Parse(rx.Match(response_string).Value);
        return res;
    }

    protected override string GetMediaPath()
    {
        if (subParams.StreamFormat == VideoStreamFormats.H264)
            return ((subParams.StreamType == Gardalor.StreamTypes.Main) || forceMainStream) ? "/h264" : "/h264_2";
        else if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            return "/jpeg";
        else
            return "/mpeg4";
    }
    
    private static readonly CgiWebClient HttpResponseReader = new CgiWebClient();
    
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resol_val = string.Empty;
            string resol = string.Format("{0}x{1}", subParams.VideoResolution.Width, subParams.VideoResolution.Height); // "704x576"
            int x = resol.IndexOf("x", StringComparison.InvariantCultureIgnoreCase);
            // Width is read back from the formatted string up to the first "x": 704x576 gives 704,
            // which falls in the d1 range and sends "disable,720p,d1".
            int width = int.Parse(resol.Substring(0, x));
            if (width >= 1920)
            {
                resol_val = "disable,1080p,disable";
            } // if
            else if (width >= 1280 && width < 1920)
            {
                resol_val = "720p,720p,disable";
            } // else if 720p
            else if (width >= 704 && width < 1280)
            {
                resol_val = "disable,720p,d1";
            } // else if d1
            else if (width < 704)
            {
                resol_val = "disable,720p,cif";
            } // else if cif with 720p

            // Widths below 704 use the cif entry, the largest one not exceeding them.
            string resolution_request_string = "/cgi-bin/admin/param.cgi?action=update&Image.I0.Appearance.Resolution=" + resol_val;
            string set_resol = HttpRequestExecutor.ExecuteGetRequest(HttpResponseReader, conParams, resolution_request_string);
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Integer division maps the level onto the camera's compression value: level 0 gives
            // 35/9 = 3 and level 10 gives 45/9 = 5.
            int compression_level = (subParams.CompressionLevel + 35) / 9;
            string compression_request_string = "/cgi-bin/admin/param.cgi?action=update&Image.I0.Appearance.H264Compression=" + compression_level;
            string set_compr = HttpRequestExecutor.ExecuteGetRequest(HttpResponseReader, conParams, compression_request_string);
        }
    }
}
