/*
 * Builds the HTTP address of a camera's /mjpeg stream, with optional audioin=on and speed
 * parameters. The query comes from ClientInfo.ToQueryString and is appended straight after the
 * path. The constructor splits the address into host and port, with port 80 by default. The static
 * SetCameraSettings sends an imagesize command that carries only the width when the camera's own
 * resolution is not kept, and logs the request and reply.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using System.Collections.Specialized;
using Basic.Utils.Network;

public class MjpegCameraStream5 : JpegStreamBase
{
    private string GetQueryString()
    {
        NameValueCollection options = new NameValueCollection();
        // Audio is requested in the URL itself whenever sound is on; it is added before speed, and
        // NameValueCollection keeps that insertion order.
        if (conParams.IsSoundOn)
        {
            options.Add("audioin", "on");
        }
        // Speed is added only when the live frame rate should override the camera's setting; with
        // neither option the query is empty.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            options.Add("speed", subParams.LiveFrameRate.ToString());
        }

        string r = ClientInfo.ToQueryString(options);
        if (string.IsNullOrEmpty(r))
        {
            r = "";
        }
        return r;
    }
    public MjpegCameraStream5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // int.Parse throws FormatException on a non-numeric port; with no port part the default
        // "80" gives 80.
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        _pathTail = "/mjpeg";
        _queryUrl = string.Format("http://{0}:{1}{2}{3}", _address, controlPort, _pathTail, GetQueryString());
    }
    protected override string GetAuthenticationToken()
    {
        return null;
    }
    protected override string GetRequestPayload()
    {
        return null;
    }
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);

        string camAddr = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // The code is cut at its first 'x', so "640x480" sends "imagesize=640,1". A code
            // without 'x' throws ArgumentOutOfRangeException.
            resolution = resolution.Substring(0, resolution.IndexOf("x"));
            string result = CameraHttpClient3.SendRequest(cred, string.Format(@"http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, resolution));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format(@"http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, resolution) + Environment.NewLine + "Ответ: " + result);
        }
    }
}
