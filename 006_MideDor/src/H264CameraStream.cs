/*
 * Configures an H.264 camera stream. The constructor builds the live request URL from the
 * connection address, the sound switch and an optional frame-rate parameter. The static
 * SetCameraSettings sends the chosen resolution to the camera through camera.cgi. The
 * authentication token and the request payload are both left null.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;
using System.Collections.Specialized;

public class H264CameraStream : SoundAndVideoStreamBase
{
    private string GetQueryString()
    {
        NameValueCollection getParams = new NameValueCollection();

        // Speed is sent only when the camera's own frame-rate setting is not used; with no
        // parameters the result is an empty string rather than null.
        if (!subParams.IsUsingCamFrameRateSetting)
            getParams.Add("speed", subParams.LiveFrameRate.ToString());

        string qs = QueryStringHelper.BuildQueryString(getParams);
        if (string.IsNullOrEmpty(qs)) qs = "";
        return qs;
    }

    public H264CameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)0, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)1, "80"));
        if (conParams.IsSoundOn)
            _pathTail = "/h264?audioin=on";
        else
            _pathTail = "/h264";
        string query = GetQueryString();
        // With sound on, the path already carries a query, so a leading '?' on the built query
        // becomes '&'; for example, '?speed=10' yields '/h264?audioin=on&speed=10'.
        if (_pathTail.Contains("?") && query.StartsWith("?"))
            query = "&" + query.Substring(1);
        _queryUrl = string.Format("http://{0}:{1}{2}{3}", _address, controlPort, _pathTail, query);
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
        NetworkCredential credentialAdmin = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)0, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)1, "80"));


        //Resolution
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // The resolution code is split at the first 'x', so '640x480' gives width '640' and
            // height '480'; a code without 'x' makes Substring throw.
            string resWidth = res.Substring(0, res.IndexOf("x"));
            string resHeight = res.Substring(res.IndexOf("x") + 1, res.Length - res.IndexOf("x") - 1);

            string ans = CameraHttpClient3.PostFormText(credentialAdmin, string.Format("http://{0}/command/camera.cgi?ImageSize1={1},{2}", conParams.Address, resWidth, resHeight), string.Empty, System.Text.Encoding.ASCII);
            // The same size is sent for both ImageSize1 and ImageSize2; only the second answer is
            // kept and logged.
            ans = CameraHttpClient3.PostFormText(credentialAdmin, string.Format("http://{0}/command/camera.cgi?ImageSize2={1},{2}", conParams.Address, resWidth, resHeight), string.Empty, System.Text.Encoding.ASCII);
            Logger.Info("Change permission." + Environment.NewLine + "Request: " + string.Format("http://{0}/command/camera.cgi?ImageSize2={1},{2}", conParams.Address, resWidth, resHeight) + Environment.NewLine + "Answer: " + ans);
        }
    }
}
