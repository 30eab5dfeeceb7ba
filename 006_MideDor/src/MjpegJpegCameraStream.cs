/*
 * Configures a JPEG stream over the '/mjpeg' path in which the frame rate is set on the camera
 * rather than in the URL. The constructor's query carries only the audio switch. The static
 * SetCameraSettings sends the image width and, separately, the frame rate through camera.cgi. Each
 * command is sent only when the matching camera-side setting is not in use.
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

public class MjpegJpegCameraStream : JpegStreamBase
{
    private string GetQueryString()
    {
        NameValueCollection getParams = new NameValueCollection();
        if (conParams.IsSoundOn) getParams.Add("audioin", "on");
        // With sound off the query is empty, so the URL ends at '/mjpeg'.
        string qs = QueryStringHelper.BuildQueryString(getParams);
        if (string.IsNullOrEmpty(qs)) qs = "";
        return qs;
    }

    public MjpegJpegCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _address = NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)0, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)1, "80"));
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
        NetworkCredential credentialAdmin = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)0, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, (AddressPart)1, "80"));


        //Resolution
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // The code is split at the first 'x', so '640x480' gives '640' and '480'; only the
            // width goes into JpImageSize, and a code without 'x' makes Substring throw.
            string resWidth = res.Substring(0, res.IndexOf("x"));
            string resHeight = res.Substring(res.IndexOf("x") + 1, res.Length - res.IndexOf("x") - 1);

            string ans = CameraHttpClient3.SendRequest(credentialAdmin, string.Format("http://{0}/command/camera.cgi?JpImageSize={1}", conParams.Address, resWidth));
            Logger.Info("Change permission." + Environment.NewLine + "Request: " + string.Format("http://{0}/command/camera.cgi?JpImageSize={1}", conParams.Address, resWidth, resHeight) + Environment.NewLine + "Answer: " + ans);
        }

        //Speed
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string ans = CameraHttpClient3.SendRequest(credentialAdmin, string.Format("http://{0}/command/camera.cgi?JpFrameRate={1}", conParams.Address, subParams.LiveFrameRate));
            Logger.Info("Shift FPS." + Environment.NewLine + "Request: " + string.Format("http://{0}/command/camera.cgi?JpFrameRate={1}", conParams.Address, subParams.LiveFrameRate));
        }
    }
}
