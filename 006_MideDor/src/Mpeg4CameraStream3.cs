/*
 * Builds the HTTP address of a camera's /mpeg4 stream, adding a speed parameter unless the
 * camera's own frame rate is kept. The query comes from ClientInfo.ToQueryString and is appended
 * straight after the path. The constructor splits the address into host and port, with port 80 by
 * default. The static SetCameraSettings sends an imagesize command carrying only the width when
 * the camera's resolution is not kept, then logs the request and the camera's reply.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using System.Collections.Specialized;
using Basic.Utils.Network;

public class Mpeg4CameraStream3 : Mpeg4StreamBase
{
    private string GetQueryString()
    {
        NameValueCollection options = new NameValueCollection();
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            options.Add("speed", subParams.LiveFrameRate.ToString());
        }

        string r = ClientInfo.ToQueryString(options);
        // A null query becomes an empty string, so no text follows "/mpeg4" when speed is not set.
        if (string.IsNullOrEmpty(r))
        {
            r = "";
        }
        return r;
    }
    public Mpeg4CameraStream3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // int.Parse throws FormatException on a non-numeric port; with no port part the default
        // "80" gives 80.
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        _pathTail = "/mpeg4";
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
            // Only the part before the first 'x' is kept, so "640x480" becomes "imagesize=640,1".
            // A code without 'x' throws ArgumentOutOfRangeException.
            resolution = resolution.Substring(0, resolution.IndexOf("x"));
            string result = CameraHttpClient3.SendRequest(cred, string.Format(@"http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, resolution));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format(@"http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, resolution) + Environment.NewLine + "Ответ: " + result);
        }
    }
}
