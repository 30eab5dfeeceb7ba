/*
 * Configures a still-image camera stream that inherits JPEG marker parsing from
 * MarkerBoundedStream. The constructor builds the '/image' request URL with an optional speed
 * parameter. The static SetCameraSettings sends the chosen image width to the camera.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Data;
using Basic.Utils.Network;

public class ImageCameraStream : MarkerBoundedStream
{
    private string GetQueryString()
    {
        NameValueCollection getParams = new NameValueCollection();
        // Speed is added only when the camera's own frame rate is not used; a null or empty build
        // result becomes an empty string, so the URL then ends at '/image'.
        if (!subParams.IsUsingCamFrameRateSetting)
            getParams.Add("speed", subParams.LiveFrameRate.ToString());

        string qs = QueryStringHelper.BuildQueryString(getParams);
        if (string.IsNullOrEmpty(qs)) qs = "";
        return qs;
    }

    public ImageCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)0, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)1, "80"));
        _pathTail = "/image";
        // No '?' merging is needed here because the path has no query of its own.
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
        NetworkCredential credentialAdmin = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)0, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)1, "80"));


        //Resolution
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // Only the part before the first 'x' is kept, so '640x480' becomes '640'; a code
            // without 'x' makes Substring throw.
            res = res.Substring(0, res.IndexOf("x"));

            // The width is sent with a fixed second value of 1, and the request goes to
            // conParams.Address as given rather than to the parsed host and port.
            string ans = CameraHttpClient3.PostFormText(credentialAdmin, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, res), "", System.Text.Encoding.ASCII);
            Logger.Info("Change permission." + Environment.NewLine + "Request: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, res) + Environment.NewLine + "Answer: " + ans);
        }
    }
}
