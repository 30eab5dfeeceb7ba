/*
 * Finds a camera's RTSP port through its HTTP interface, and can also push frame-rate and
 * JPEG-quality settings back to the camera. TryConnect splits the configured address into host and
 * HTTP port. It then lets the stream-type hook set the request path and ask the camera's network
 * service for its RTSP port, and stores that port in controlPort before the base class connects.
 * SetCameraSettings is static and stands apart: for each setting not left to the camera, it reads
 * the current codec setup, rewrites one key and posts the whole list back.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class HttpCameraStream : CameraStreamBase3
{
    public HttpCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool TryConnect(CancellationToken ct)
    {
        // Host falls back to the whole address string, and the HTTP port falls back to 80 when the
        // address carries none; port keeps the HTTP port for the query below, while controlPort is
        // overwritten with the RTSP port.
        address = NetworkAddressHelper.GetPart(conParams.Address, AddressPart.Host, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetPart(conParams.Address, AddressPart.Port, "80"));
        port = controlPort;
        string str = "";
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            str = GetMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.ExtraStream)
        {
            str = GetSecondStreamPath();
        }
        // Stream types other than main and extra leave the string empty, and a camera answer
        // without rtspport yields null, so both fail the connection without calling the base
        // class.
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }
        // int.Parse throws if the camera reports a port that is not numeric.
        controlPort = int.Parse(str);

        return base.TryConnect(ct);
    }

    protected override string GetMainStreamPath()
    {
        // The request path is set as a side effect before the port lookup; the value returned is
        // the RTSP port, not a path.
        _request = "/live/main";
        return GetMideDorRtspPort();
    }

    protected override string GetSecondStreamPath()
    {
        _request = "/live/second";
        return GetMideDorRtspPort();
    }
    private string GetMideDorRtspPort(){
        // Queries the camera on its HTTP port and joins every returned pair into a "key: value"
        // line, used only for the log record.
        Dictionary<string, string> response = CameraHttpClient3.GetCameraValues(CameraCredentials, string.Format("http://{0}:{1}{2}", address, this.port, "/cgi-bin/action.fcgi?api=get_setup.network.service"));
        string text = null;
        foreach (string text2 in response.Keys)
        {
            text = text + text2 + ": " + response[text2] + "\n";
        }
        Logger.Record("Defining the data port." + Environment.NewLine + "Request: " + string.Format("http://{0}:{1}{2}", address, this.port, "/cgi-bin/action.fcgi?api=get_setup.network.service") + Environment.NewLine + "Answer: " + text);
        // Returning null here makes TryConnect return false.
        if (response.ContainsKey("rtspport"))
        {
            return response["rtspport"];
        }
        return null;
    }

    /// <summary>
    /// Changes the camera settings.
    /// </summary>
    /// <param name="conParams">Connection parameters.</param>
    /// <param name="subParams">Additional stream parameters.</param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string IpOrHost = NetworkAddressHelper.GetPart(conParams.Address, AddressPart.Host, conParams.Address);
        int.Parse(NetworkAddressHelper.GetPart(conParams.Address, AddressPart.Port, "80"));
        string streamIndex = "";
        // Any stream type other than main maps to index 1, so the frame-rate key becomes fps0 or
        // fps1.
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            streamIndex = "0";
        }
        else
        {
            streamIndex = "1";
        }
        string text;
        string[] pos;
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            text = CameraHttpClient3.WriteCameraPOST(credential, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII);
            // The reply is treated as an ampersand-separated list of key=value pairs; only the
            // first pair containing fps plus the index is replaced, and if none matches the list
            // is posted back unchanged.
            pos = text.Split('&');
            for (int i = 0; i < pos.Length; i++)
            {
                if (pos[i].Contains("fps" + streamIndex))
                {
                    pos[i] = "fps" + streamIndex + "=" + subParams.LiveFrameRate.ToString();
                    break;
                }
            }
            string text2 = "action=set_setup&menu=video.codec&" + string.Join("&", pos);
            Logger.Record("Changing the camera settings: permission." + Environment.NewLine + "Request: " + text2);
            string text3 = CameraHttpClient3.WriteCameraPOST(credential, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), text2, Encoding.ASCII);
            Logger.Record("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + text3);
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // The setup is read again, so this post starts from whatever the frame-rate change
            // above left on the camera.
            text = CameraHttpClient3.WriteCameraPOST(credential, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII);
            pos = text.Split('&');
            // Maps CompressionLevel linearly onto jpegqual, from 100 at MinValue down to 1 at
            // MaxValue, with integer division; for a range of 0..100, level 0 gives 10000/100 =
            // 100, level 50 gives 5050/100 = 50, and level 100 gives 100/100 = 1. MaxValue must
            // differ from MinValue, since their difference is the divisor.
            int num = (-99 * subParams.CompressionLevel - subParams.CompressionRange.MinValue + 100 * subParams.CompressionRange.MaxValue) / (subParams.CompressionRange.MaxValue - subParams.CompressionRange.MinValue);
            for (int j = 0; j < pos.Length; j++)
            {
                if (pos[j].Contains("jpegqual"))
                {
                    pos[j] = "jpegqual=" + num.ToString();
                    break;
                }
            }
            // The whole list, edited or not, is posted back after the set_setup prefix.
            string text4 = "action=set_setup&menu=video.codec&" + string.Join("&", pos);
            Logger.Record("Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + text4);
            string text5 = CameraHttpClient3.WriteCameraPOST(credential, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), text4, Encoding.ASCII);
            Logger.Record("Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + text5);
        }
    }
}
