/*
 * Builds the HTTP stream location for a JPEG camera and pushes stream settings to the camera.
 * OpenStream splits the configured address into host and port, picks a CGI path from the stream
 * type and composes ContentBase. Only then does it call the motion-aware base, which reads Host,
 * Port and ContentBase to start the detector and connect the reader. The static SetCameraSettings
 * needs no instance: it sends up to three authenticated GET requests (resolution, JPEG quality,
 * frame rate), each only when the matching use-camera-setting flag is false, and logs every
 * request with its response.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Vidigi;
using MideDor.DevCon.Vidigi.Basic.Video;
using System;
using System.Net;

public class JpegMotionCameraStream : MotionAwareCameraStream
{
    public JpegMotionCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream()
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // The port defaults to "80" when the address has none; int.Parse throws on non-numeric
        // text, so a malformed port ends OpenStream with an exception instead of a false result.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // Any other stream type leaves Path as it was, so the empty check below is what turns an
        // unset path into a failed open.
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            Path = GetMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.SubStream)
        {
            Path = GetSubStreamPath();
        }
        if (string.IsNullOrEmpty(Path))
        {
            return false;
        }
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
        return base.OpenStream();
    }

    protected override string GetMainStreamPath()
    {
        return BuildStreamPath("0");
    }

    protected override string GetSubStreamPath()
    {
        return BuildStreamPath("1");
    }

    private string BuildStreamPath(string channel)
    {
        return "/GetStream.cgi?Video=" + channel;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string stream = null;
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            stream = "CH=0";
        }
        else if (subParams.StreamType == StreamTypes.SubStream)
        {
            stream = "CH=1";
        }
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string res = ResolutionFormatter.ToParameter(subParams.VideoResolution);
            // The request uses the host and port parsed from conParams.Address.
            string request = string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Video_Size={3}", address, port, stream, res);
            var response = HttpHelper3.Get(credential, request);
            Logger.Write("Смена разрешения." + Environment.NewLine +
                "Запрос: " + request + Environment.NewLine +
                "Ответ:" + Environment.NewLine + response);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Maps the compression level to a JPEG quality with integer division: level 0 gives
            // 499/4 = 124, level 1 gives 400/4 = 100, level 3 gives 202/4 = 50 and level 5 gives
            // 4/4 = 1, so a higher level means a lower quality value.
            int compValue = (499 - 99 * subParams.CompressionLevel) / 4;
            string request = string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Jpeg_Quality={3}", address, port, stream, compValue);
            var response = HttpHelper3.Get(credential, request);
            Logger.Write("Смена компрессии." + Environment.NewLine +
                "Запрос: " + request + Environment.NewLine +
                "Ответ:" + Environment.NewLine + response);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string request = string.Format("http://{0}:{1}/SetMultimedia.cgi?{2}&Fps={3}", address, port, stream, subParams.LiveFrameRate);
            var response = HttpHelper3.Get(credential, request);
            Logger.Write("смена фпс." + Environment.NewLine +
                "Запрос: " + request + Environment.NewLine +
                "Ответ:" + Environment.NewLine + response);
        }
    }
}
