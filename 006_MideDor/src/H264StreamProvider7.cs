/*
 * Opens an H.264 RTSP stream from a camera. Before building the URL it asks the camera's
 * `param.cgi` for its RTSP port, then picks the main or second stream path from the sub-stream
 * type. It then hands off to the base class. The path getters set `port` as a side effect, so they
 * must run before ContentBase is formatted. The static SetCameraSettings separately pushes
 * resolution and H.264 compression values to the camera through `param.cgi` update requests.
 */
using System;
using System.Net;

public class H264StreamProvider7 : RtspCameraProviderBase
{
    public H264StreamProvider7(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool OpenConnection(System.Threading.CancellationToken token)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        if (subParams.StreamType == Gardalor.StreamTypes.H264)
        {
            Path2 = GetPrimaryPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.H264_2)
        {
            // If the second-stream lookup throws, for example because the port query or parse
            // fails, the error is logged and the main path is tried. That call queries the port
            // again and can throw in turn.
            try
            {
                Path2 = GetSecondaryPath();
            }
            catch (Exception ex)
            {
                Logger.Log(String.Format("Будет произведена попытка подключиться к главному потоку H264.\n{0}", ex.ToString()));
                Path2 = GetPrimaryPath();
            }
        }
        // No connection is attempted when no usable path was produced.
        if (string.IsNullOrEmpty(Path2))
            return false;

        ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);
        return base.OpenConnection(token);
    }

    protected override string GetPrimaryPath()
    {
        UpdateRtspPort();
        return "/h264";
    }

    protected override string GetSecondaryPath()
    {
        UpdateRtspPort();
        return "/h264_2";
    }

    private void UpdateRtspPort()
    {
        // The request goes to conParams.Address as given, including any port, not just the
        // extracted host.
        string text = CameraHttpClient3.SendRequest(Credentials2, String.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", conParams.Address));
        Logger.Log("Определение параметров." + Environment.NewLine + "Запрос: " + String.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", conParams.Address) + Environment.NewLine + "Ответ: " + text);
        // int.Parse throws when the Port field is missing or non-numeric. In the second-stream
        // branch that exception triggers the fallback to the main path.
        port = int.Parse(ResponseParser.GetFieldValue(text, "Port", new char[] { '=' }, new char[0]));
    }

    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential basicCredentials = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        if (!subParams.IsUsingCamResolutionSetting)
        {
            string newCamRes = string.Empty;
            string curSubStreamRes = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

            // The resolution code must contain "x". Otherwise IndexOf returns -1 and Substring
            // throws.
            int width = int.Parse(curSubStreamRes.Substring(0, curSubStreamRes.IndexOf("x")));
            int height = int.Parse(curSubStreamRes.Substring(curSubStreamRes.IndexOf("x") + 1, curSubStreamRes.Length - curSubStreamRes.IndexOf("x") - 1));

            // Only width decides the camera setting. For example, 1280 maps to
            // "720p,720p,disable", 800 to "disable,720p,d1" and 640 to "disable,720p,cif".
            if (width >= 1920)
                newCamRes = "disable,1080p,disable";
            else if (width >= 1280 && width < 1920)
                newCamRes = "720p,720p,disable";
            else if (width >= 704 && width < 1280)
                newCamRes = "disable,720p,d1";
            else if (width < 704)
                newCamRes = "disable,720p,cif";

            string response = CameraHttpClient3.SendRequest(basicCredentials, String.Format("http://{0}/cgi-bin/admin/param.cgi?action=update&Image.I0.Appearance.Resolution={1}", conParams.Address, newCamRes));
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Integer division maps the level onto the camera scale. For example, level 0 gives
            // 35/9 = 3, level 10 gives 45/9 = 5 and level 100 gives 135/9 = 15.
            int compressionValue = (subParams.CompressionLevel + 35) / 9;
            string response = CameraHttpClient3.SendRequest(basicCredentials, String.Format("http://{0}/cgi-bin/admin/param.cgi?action=update&Image.I0.Appearance.H264Compression={1}", conParams.Address, compressionValue));
        }
    }
}
