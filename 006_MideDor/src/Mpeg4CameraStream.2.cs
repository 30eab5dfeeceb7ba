/*
 * Sets up an MPEG-4 camera stream over HTTP and offers a static call that pushes resolution and
 * frame rate to the camera. The constructor stores a fixed "/mpeg4" path in Path2 and a full URL,
 * with an optional audio switch, in ContentBase. Both stream-path overrides return null. Frame
 * rate is not part of the stream URL; when the sub-stream overrides it, SetCameraSettings sends it
 * as a separate camera command.
 */
using Gardalor;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Parsing.Http;
using Basic.Parsing.Http.Headers;
using Basic.Parsing.Http.Helpers;
using Basic.Utils.Network;
using System;
using System.Collections.Specialized;
using System.Net;

public class Mpeg4CameraStream : Mpeg4StreamBase2
{
    public Mpeg4CameraStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        // The host falls back to the whole address; the port defaults to 80, and a non-numeric
        // port makes int.Parse throw.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/mpeg4";
        // With sound on, the URL is the path plus the audioin query; otherwise it ends at
        // "/mpeg4".
        ContentBase = string.Format("http://{0}:{1}{2}{3}", host, port, Path2, BuildQueryParameters());
    }
    private string BuildQueryParameters()
    {
        var args = new System.Collections.Specialized.NameValueCollection();
        if (conParams.IsSoundOn)
        {
            args.Add("audioin", "on");
        }
        // A null or empty result becomes "" before it is formatted into the URL.
        string qParams = ClientInfo.ToQueryString(args);
        if (string.IsNullOrEmpty(qParams))
        {
            qParams = "";
        }
        return qParams;
    }
    protected override string GetPrimaryStreamPath()
    {
        return null;
    }
    protected override string GetSecondaryStreamPath()
    {
        return null;
    }
    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            // Only the width goes into the command: "640x480" gives "640" and a request ending in
            // "M4ImageSize=640,1". A code without "x" throws ArgumentOutOfRangeException.
            var newRes = res.Substring(0, res.IndexOf("x"));
            var newHeight = res.Substring(res.IndexOf("x") + 1, res.Length - res.IndexOf("x") - 1);
            string resResponse = CameraHttpClient3.SendRequest(credential, string.Format("http://{0}/command/camera.cgi?M4ImageSize={1},1", conParams.Address, newRes));
            // Only the request URL is logged here; the camera's reply is not.
            Logger.Log("Смена разрешения." +
                Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?M4ImageSize={1},1", conParams.Address, newRes));
        }
        // This check is independent of the resolution step, so either command, both or neither may
        // be sent. For example, a LiveFrameRate of 15 sends "M4FrameRate=15".
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string fpsResponse = CameraHttpClient3.SendRequest(credential, string.Format("http://{0}/command/camera.cgi?M4FrameRate={1}", conParams.Address, subParams.LiveFrameRate));
            Logger.Log("Смена фпс." +
                Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?M4FrameRate={1}", conParams.Address, subParams.LiveFrameRate));
        }
    }       
}    
