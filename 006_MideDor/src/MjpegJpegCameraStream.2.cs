/*
 * Builds the HTTP address of a camera's /mjpeg stream, where the only URL option is audioin=on
 * when sound is on. Frame rate is never placed in the URL. SetCameraSettings instead pushes it to
 * the camera with a JpFrameRate command, after a JpImageSize command that carries only the width.
 * Each of the two commands is sent only when the matching camera setting is not kept. Both are
 * logged.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.LogFileUtils;
using System.Collections.Specialized;
using Basic.Utils.Network;
using Basic.Utils.Network.Security;
using System.Net;
using Basic.Parsing.DataFormat;
using Basic.Utils.Math;

public class MjpegJpegCameraStream : JpegStreamBase
{
    private string GetQueryString()
    {
        NameValueCollection options = new NameValueCollection();
        // Only audio goes into the query here; speed is handled through the camera command in
        // SetCameraSettings.
        if (conParams.IsSoundOn) {
            options.Add("audioin", "on");
        }

        string r = ClientInfo.ToURLParameterString(options);
        if (string.IsNullOrEmpty(r)) {
            r = "";
        }
        return r;
    }
    public MjpegJpegCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/mjpeg";
        // The query text is appended directly after "/mjpeg" with no separator added here.
        ContentBase = string.Format("http://{0}:{1}{2}{3}", host, _port, Path2, GetQueryString());
    }
    protected override string GetRequestSuffix()
    {
        return null;
    }
    protected override string GetRequestPrefix()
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
            // The code is split at its first 'x' into width and height, so "640x480" gives "640"
            // and "480". Only the width is put into the JpImageSize request.
            string wResolution = resolution.Substring(0, resolution.IndexOf("x"));
            string hResolution = resolution.Substring(resolution.IndexOf("x") + 1, resolution.Length - resolution.IndexOf("x") - 1);
            string result = CameraHttpClient3.SendRequest(cred, string.Format(@"http://{0}/command/camera.cgi?JpImageSize={1}", conParams.Address, wResolution));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format(@"http://{0}/command/camera.cgi?JpImageSize={1}", conParams.Address, wResolution, hResolution) + Environment.NewLine + "Ответ: " + result);
        }
        // This check is separate from the resolution check, so both, one or neither request may go
        // out. When both do, resolution is sent first.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string result = CameraHttpClient3.SendRequest(cred, string.Format(@"http://{0}/command/camera.cgi?JpFrameRate={1}", conParams.Address, subParams.LiveFrameRate));
            // This log line holds the frame-rate request but not the camera's reply.
            Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + string.Format(@"http://{0}/command/camera.cgi?JpFrameRate={1}", conParams.Address, subParams.LiveFrameRate));
        }
    }
}
