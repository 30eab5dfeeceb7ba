/*
 * Concrete provider on the JPEG base above, reading from the camera's /image path with an optional
 * speed parameter. The constructor splits the address into host and port (default 80) and builds
 * ContentBase from them. The static SetCameraSettings sends an imagesize command that carries only
 * the width, then logs the request and the camera's reply.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.LogFileUtils;
using System.Collections.Specialized;
using Basic.Utils.Network;
using Basic.Utils.Network.Security;
using Basic.Parsing.DataFormat;
using Basic.Utils.Math;
using Basic.Parsing.TransportLevel.Pattern;

public class MideDorMpegHttpFrameProvider4 : MideDorMpegHTTPFrameProvider
{
    private string GetQueryString()
    {
        NameValueCollection options = new NameValueCollection();
        // Speed enters the URL only when the configured live frame rate should override the
        // camera's own setting.
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            options.Add("speed", subParams.LiveFrameRate.ToString());
        }

        string r = ClientInfo.ToURLParameterString(options);
        // A null result is turned into an empty string, so the URL gains no text when no option
        // was added.
        if (string.IsNullOrEmpty(r))
        {
            r = "";
        }
        return r;
    }
    public MideDorMpegHttpFrameProvider4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        _port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/image";
        // The query text is appended right after "/image" and no separator is added here, unlike
        // the H.264 stream, which trims and inserts its own.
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
            // Only the width is kept: "640x480" becomes "640" and is sent as "imagesize=640,1". A
            // code without 'x' makes Substring throw.
            resolution = resolution.Substring(0, resolution.IndexOf("x"));
            string result = CameraHttpClient3.SendRequest(cred, string.Format(@"http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, resolution));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format(@"http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, resolution) + Environment.NewLine + "Ответ: " + result);
        }
    }
}
