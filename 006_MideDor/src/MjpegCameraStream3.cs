/*
 * Builds the HTTP URL for an MJPEG camera stream and offers a static call that sets the camera's
 * resolution. The constructor resolves host and port, chooses the path by stream type, and appends
 * a query built from the audio and frame-rate options. Here the audio switch goes into the same
 * parameter collection as the frame rate, so a single query string carries both. SetCameraSettings
 * works without an instance and sends one resolution command when the sub-stream overrides the
 * camera setting.
 */
using Gardalor;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using System;
using System.Collections.Specialized;
using System.Net;

public class MjpegCameraStream3 : JpegStreamBase
{
    public MjpegCameraStream3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        // When no host part is found, the full address is used as the host.
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // The port defaults to 80; a non-numeric port throws FormatException.
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            _pathTail = GetPrimaryStreamPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            _pathTail = GetSecondaryStreamPath();
        }
        // If the stream type is neither Main nor Extra, _pathTail keeps its earlier value.
        _queryUrl = string.Format("http://{0}:{1}{2}{3}", _address, controlPort, _pathTail, BuildQueryParameters());
    }
    /// <summary>
    /// Adds audioin=on when sound is on, and adds speed only when the camera's own frame rate is
    /// not used. With neither, the result is "" and the URL ends at the path.
    /// </summary>
    private string BuildQueryParameters()
    {
        var args = new NameValueCollection();
        if (conParams.IsSoundOn)
        {
            args.Add("audioin", "on");
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            args.Add("speed", subParams.LiveFrameRate.ToString());
        }
        string qParams = ClientInfo.ToQueryString(args);
        if (string.IsNullOrEmpty(qParams))
        {
            qParams = "";
        }
        return qParams;
    }
    protected override string GetAuthenticationToken()
    {
        return null;
    }

    protected override string GetRequestPayload()
    {
        return null;
    }

    protected string GetPrimaryStreamPath()
    {
        return "/mjpeg";
    }
    protected string GetSecondaryStreamPath()
    {
        return "/image2";
    }
    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // "1280x720" gives "1280"; without an "x", Substring throws
            // ArgumentOutOfRangeException.
            var newRes = res.Substring(0, res.IndexOf("x"));
            // The command is sent to the address exactly as configured, as "imagesize=1280,1"; the
            // request and the reply are then logged.
            string resResponse = CameraHttpClient3.SendRequest(credential, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, newRes));
            Logger.Log("Смена разрешения." +
                Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, newRes) +
                Environment.NewLine + "Ответ: " + resResponse);
        }
    }
}
