/*
 * Connects to the camera in two steps and can also push settings to it. The constructor takes the
 * host from the configured address. OpenStream first reads the HTTP port from the address, then
 * asks the camera over HTTP for its video data port, and then lets the MJPEG base open the session
 * on that port. SetCameraSettings is a separate static call that sends one HTTP request per
 * setting group for resolution, compression and frame rate. It skips each group the parameters
 * leave to the camera and logs every request together with its response.
 */
using System;
using System.Net;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;


public class MelradexCameraStream: MjpegStreamBase8
{
    public MelradexCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        // If the address has no IP part, the whole address string is used as the host.
        this.host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IP, conParams.Address);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // The port from the address, or 80 when the address has none, is only used to build the
        // query URL in QueryVideoPort, and the next line replaces it with the returned video port.
        this.port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        // int.Parse throws if the reply yields no number, and the session is then not opened.
        this.port = int.Parse(QueryVideoPort());
        return base.OpenStream(token);
    }

    protected string QueryVideoPort()
    {
        // The request goes to the current host and port, so port must hold the HTTP port when this
        // runs.
        string response = CameraHttpClient3.SendRequest(Credentials2, $"http://{host}:{port}/cgi-bin/cmd/system?PORT_VIDEO");

        Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + $"http://{host}:{port}/cgi-bin/cmd/system?PORT_VIDEO" + Environment.NewLine + "Ответ: " + response);
        // ResponseParser pulls the port text from the reply, using "=" and single quotes as its
        // markers, and the caller then parses that text as an integer.
        return ResponseParser.GetFieldValue(response, "=", new char[] { '\'' }, new char[] { '\'' });
    }

    protected string GetExtraParameters()
    {
        return null;
    }



    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // The method builds its own credentials, host and port from the parameters, so it works
        // without an open stream instance.
        var credentials = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IP, conParams.Address);
        int port =  int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        // Resolution is sent only for MJPEG and MPEG-4, each on its own command path, and other
        // formats send nothing.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            if (subParams.StreamFormat == VideoStreamFormats.Mjpeg)
            {
                // The request sends "N" followed by the resolution code without its first three
                // characters, and Substring throws if the code is shorter than three characters.
                string response = CameraHttpClient3.SendRequest(
                    credentials, $"http://{host}:{port}/cgi-bin/cmd/encoder?VIDEO_RESOLUTION=N" +
                    $"{ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)}");
                Logger.Log("Смена разрешения на Mjpeg: " + Environment.NewLine + "Запрос: " + $"http://{host}:{port}/cgi-bin/cmd/encoder?VIDEO_RESOLUTION=N" +
                    $"{ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)}" + Environment.NewLine + "Ответ: " + response);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                string response = CameraHttpClient3.SendRequest(
                    credentials, $"http://{host}:{port}/cgi-bin/cmd/mpeg4?VIDEO_RESOLUTION=N" +
                    $"{ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)}");
                Logger.Log("Смена разрешения на Mpeg4: " + Environment.NewLine + "Запрос: " + $"http://{host}:{port}/cgi-bin/cmd/mpeg4?VIDEO_RESOLUTION=N" +
                    $"{ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3)}" + Environment.NewLine + "Ответ: " + response);
            }

        }


        // For MJPEG, quality is 10 divided by the compression level in integer math: level 1 gives
        // 10, 3 gives 3, 6 gives 1, and above 10 gives 0. A level of 0 sends nothing.
        if (!subParams.IsUsingCamCompressionSetting)
        {
            if (subParams.StreamFormat == VideoStreamFormats.Mjpeg && subParams.CompressionLevel != 0)
            {
                string response = CameraHttpClient3.SendRequest(
                    credentials, $"http://{host}:{port}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY=" +
                    $"{(10 / subParams.CompressionLevel)}");
                Logger.Log("Смена компресии на Mjpeg: " + Environment.NewLine + "Запрос: " + $"http://{host}:{port}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY=" +
                    $"{(10 / subParams.CompressionLevel)}" + Environment.NewLine + "Ответ: " + response);
            }
            else if(subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                // The compression level maps to a quality word: 1 gives HIGH, 2 to 4 give MIDDLE,
                // and 5 to 7 give LOW. Any other level, including 0, negatives and 8 or more,
                // gives NONE, so level 3, for example, sends MIDDLE.
                string VIDEO_MPEG4_QUALITY;
                if(subParams.CompressionLevel==1)
                    VIDEO_MPEG4_QUALITY = "HIGH";
                else if(subParams.CompressionLevel>=2 && subParams.CompressionLevel<=4)
                    VIDEO_MPEG4_QUALITY = "MIDDLE";
                else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7)
                    VIDEO_MPEG4_QUALITY = "LOW";
                else
                    VIDEO_MPEG4_QUALITY = "NONE";

                string response = CameraHttpClient3.SendRequest(
                    credentials, $"http://{host}:{port}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY=" +
                    VIDEO_MPEG4_QUALITY);
                Logger.Log("Смена компресии на Mpeg4: " + Environment.NewLine + "Запрос: " + $"http://{host}:{port}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY=" +
                    VIDEO_MPEG4_QUALITY + Environment.NewLine + "Ответ: " + response);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.H264)
            {
                // H264 uses the same level mapping as MPEG-4 but sends it on the encoder path.
                string VIDEO_H264_QUALITY;
                if (subParams.CompressionLevel == 1)
                    VIDEO_H264_QUALITY = "HIGH";
                else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4)
                    VIDEO_H264_QUALITY = "MIDDLE";
                else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7)
                    VIDEO_H264_QUALITY = "LOW";
                else
                    VIDEO_H264_QUALITY = "NONE";

                string response = CameraHttpClient3.SendRequest(
                    credentials, $"http://{host}:{port}/cgi-bin/cmd/encoder?VIDEO_H264_QUALITY=" +
                    VIDEO_H264_QUALITY);
                Logger.Log("Смена компресии на H264: " + Environment.NewLine + "Запрос: " + $"http://{host}:{port}/cgi-bin/cmd/encoder?VIDEO_H264_QUALITY={VIDEO_H264_QUALITY}" + 
                    Environment.NewLine + "Ответ: " + response);
            }

        }
        

        // Frame rate is sent only for MJPEG and MPEG-4, so an H264 stream gets no frame-rate
        // request.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            if (subParams.StreamFormat == VideoStreamFormats.Mjpeg)
            {
                // The reply is only logged and never checked, so the next request is sent whatever
                // the camera answers.
                string response = CameraHttpClient3.SendRequest(
                    credentials, $"http://{host}:{port}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={subParams.LiveFrameRate}");
                Logger.Log("Смена fps на Mjpeg: " + Environment.NewLine + "Запрос: " + $"http://{host}:{port}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={subParams.LiveFrameRate}" + Environment.NewLine + "Ответ: " + response);
            }
            else if(subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                string response = CameraHttpClient3.SendRequest(
                    credentials, $"http://{host}:{port}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={subParams.LiveFrameRate}");
                Logger.Log("Смена fps на Mpeg4: " + Environment.NewLine + "Запрос: " + $"http://{host}:{port}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={subParams.LiveFrameRate}" + Environment.NewLine + "Ответ: " + response);
            }
        }
        
    }
}
