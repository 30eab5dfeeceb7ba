/*
 * Streams video over HTTP from a URL that is fixed when the object is built. The constructor takes
 * the host and port, picks the path tail by stream type and adds query parameters for sound and
 * frame rate. No authentication token or request payload is supplied. The static SetCameraSettings
 * sends a CGI request that changes the camera's image size, unless the camera's own resolution
 * setting is in use.
 */
using System;
using System.Collections.Specialized;
using System.Net;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Basic.Utils.Network;

public class HttpCameraStream : Mpeg4StreamBase
{
    private string AddExtraUrlParameters()
    {
        // The audioin parameter is added only when sound is on. Speed, taken from LiveFrameRate,
        // is added only when the camera's own frame rate setting is not used.
        var parameters = new NameValueCollection();

        if (conParams.IsSoundOn)
        {
            parameters.Add("audioin", "on");
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            parameters.Add("speed", subParams.LiveFrameRate.ToString());
        }

        var extraUrl = ClientInfo.ToQueryString(parameters);
        // A null result becomes an empty string, so the URL ends right after the path tail when no
        // parameters apply.
        if (string.IsNullOrEmpty(extraUrl)) { extraUrl = ""; }

        return extraUrl;
    }

    public HttpCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        // Defaults to port 80 when the address carries none; a non-numeric port makes int.Parse
        // throw during construction.
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // For stream types other than Main or Additional, _pathTail keeps whatever value it already
        // had.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            _pathTail = RawMotionJpegCgiPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            _pathTail = SingleFrameCgiPath();
        }

        _queryUrl = string.Format("http://{0}:{1}{2}{3}", _address, controlPort, _pathTail, AddExtraUrlParameters());
    }


    protected override string GetAuthenticationToken()
    {
        return null;
    }

    protected override string GetRequestPayload()
    {
        return null;
    }

    protected string RawMotionJpegCgiPath()
    {
        return "/mpeg4";
    }

    protected string SingleFrameCgiPath()
    {
        return "/image2";
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);

        string cgiAddr = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
        int cgiPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (!subParams.IsUsingCamResolutionSetting)
        {
            var videoResolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // Keeps only the text before the first "x", so a code of 640x480 sends 640. A code
            // without "x" makes Substring throw.
            videoResolution = videoResolution.Substring(0, videoResolution.IndexOf("x"));
            // The request goes to the whole Address string with the CGI path appended.
            var result = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, videoResolution));
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, videoResolution) + Environment.NewLine + "Ответ: " + result);
        }
    }
}
