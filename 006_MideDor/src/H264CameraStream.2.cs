/*
 * Builds the HTTP address of a camera's H.264 stream and pushes resolution settings to the camera
 * over its CGI command interface. The constructor splits the configured address into host and
 * port, with port 80 when none is given. It chooses the path by whether sound is on and adds a
 * speed parameter unless the camera's own frame rate is kept. SetCameraSettings is static and
 * needs no instance. It sends the same width and height to two image-size slots and logs only the
 * second request and its reply.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Utils.Network.Security;
using System.Collections.Specialized;
using Basic.Parsing.DataFormat;
using Basic.Utils.Math;
using Basic.LogFileUtils;

public class H264CameraStream : H264StreamBase7
{
    private string GetQueryString()
    {
        NameValueCollection options = new NameValueCollection();
        // The speed parameter is added only when the configured live frame rate should override
        // the camera's own setting; otherwise the query stays empty.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            options.Add("speed", subParams.LiveFrameRate.ToString());
        }

        string r = ClientInfo.ToURLParameterString(options);
        // A null result becomes an empty string, so the constructor can trim it and test its
        // length without a null check.
        if (string.IsNullOrEmpty(r))
        {
            r = "";
        }
        return r;
    }
    public H264CameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // int.Parse throws FormatException if the address carries a non-numeric port; with no port
        // part the default "80" gives 80.
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (conParams.IsSoundOn)
        {
            Path2 = "/h264?audioin=on";
        }
        else
        {
            Path2 = "/h264";
        }
        // Leading '?' and '&' are trimmed so the separator is chosen here. With the query
        // "speed=15" and path "/h264?audioin=on", the path already holds '?', so the result ends
        // in "/h264?audioin=on&speed=15". With "/h264" it ends in "/h264?speed=15". An empty query
        // adds nothing.
        string query = GetQueryString().TrimStart('?', '&');
        ContentBase = string.Format("http://{0}:{1}{2}{3}", host, _port, Path2, query.Length == 0 ? "" : (Path2.Contains("?") ? "&" : "?") + query);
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
            // The resolution code is split at its first 'x', so "640x480" gives width "640" and
            // height "480". A code without 'x' makes IndexOf return -1, and Substring then throws
            // ArgumentOutOfRangeException.
            string wResolution = resolution.Substring(0, resolution.IndexOf("x"));
            string hResolution = resolution.Substring(resolution.IndexOf("x") + 1, resolution.Length - resolution.IndexOf("x") - 1);
            // Both ImageSize1 and ImageSize2 get the same width and height. The second call
            // overwrites result, so only the ImageSize2 reply reaches the log.
            string result = CameraHttpClient3.SendRequest(cred, string.Format(@"http://{0}/command/camera.cgi?ImageSize1={1},{2}", conParams.Address, wResolution, hResolution));
            result = CameraHttpClient3.SendRequest(cred, string.Format(@"http://{0}/command/camera.cgi?ImageSize2={1},{2}", conParams.Address, wResolution, hResolution));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format(@"http://{0}/command/camera.cgi?ImageSize2={1},{2}", conParams.Address, wResolution, hResolution) + Environment.NewLine + "Ответ: " + result);
        }
    }
}
