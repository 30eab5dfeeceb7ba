/*
 * Builds the HTTP URL for an H.264 camera stream and offers a static call that pushes a chosen
 * resolution to the camera. The constructor splits the address into host and port and picks a path
 * by stream type. It appends an audio switch when sound is on, then merges in the frame-rate query
 * so the URL has a single '?'. SetCameraSettings needs no instance and talks to the camera's
 * command interface directly.
 */
using Gardalor;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using System;
using System.Collections.Specialized;
using System.Net;

public class H264CameraStream3 : SoundAndVideoStreamBase
{
    public H264CameraStream3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        // When no host part can be extracted, the whole address is used as the host.
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Without an explicit port, 80 is used; a non-numeric port makes int.Parse throw
        // FormatException.
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            _pathTail = GetPrimaryStreamPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            _pathTail = GetSecondaryStreamPath();
        }
        if (conParams.IsSoundOn)
        {
            // If _pathTail is still null here, C# string concatenation yields just "?audioin=on".
            _pathTail += "?audioin=on";
        }
        // If the stream type is neither Image nor Video, _pathTail keeps whatever value it had before
        // this constructor ran.
        string query = BuildQueryParameters();
        // The audio switch has already opened the query, so a leading '?' from
        // BuildQueryParameters becomes '&'. For example, "/h264?audioin=on" plus a query such as
        // "?speed=15" gives "/h264?audioin=on&speed=15".
        if (_pathTail != null && _pathTail.Contains("?") && query.StartsWith("?"))
            query = "&" + query.Substring(1);
        _queryUrl = string.Format("http://{0}:{1}{2}{3}", _address, controlPort, _pathTail, query);
    }
    /// <summary>
    /// Adds speed only when the sub-stream overrides the camera's own frame rate. A null or empty
    /// result becomes "", so the StartsWith call in the constructor never runs on null.
    /// </summary>
    private string BuildQueryParameters()
    {
        var args = new NameValueCollection();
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
        return "/h264";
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
            // Keeps the text before the first "x", so "640x480" gives "640"; a code without "x"
            // makes Substring throw ArgumentOutOfRangeException.
            var newRes = res.Substring(0, res.IndexOf("x"));
            // The command goes to conParams.Address exactly as configured, so any port in it is
            // kept; the value is sent as "imagesize=640,1".
            string resResponse = CameraHttpClient3.SendRequest(credential, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, newRes));
            // The request URL and the camera's reply are logged together.
            Logger.Log("Смена разрешения." +
                Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, newRes) +
                Environment.NewLine + "Ответ: " + resResponse);
        }
    }
}
