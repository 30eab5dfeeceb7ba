/*
 * Connects to a camera's RTSP stream and changes its codec settings over HTTP. Connect takes the
 * HTTP port from the address, picks the main or second stream path by stream type, and asks the
 * camera's network service setup for its RTSP port before handing off to the base RTSP connection.
 * SetCameraSettings reads the camera's full video codec setup, rewrites the resolution or fps
 * entry for the chosen stream, and posts the whole setup back, logging each request and answer.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class RtspStreamProvider : RtspSubStreamBase
{
    /// <summary>
    /// Keeps the HTTP port after controlPort is overwritten with the RTSP port.
    /// </summary>
    protected int httpPort;

    public RtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
      : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken cancellationToken)
    {
        this.host = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.IP, this.conParams.Address);
        // An address without a port gives 80; int.Parse throws if the port part is not numeric.
        this.controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.Port, "80"));
        // This copy is needed because RequestRtspPort queries httpPort, and controlPort is
        // reassigned to the RTSP port below.
        this.httpPort = this.controlPort;
        string portText = "";
        if (this.subParams.StreamType == StreamTypes.MJPEG)
        {
            // The path methods set streamPath as a side effect and return the port text.
            portText = this.GetMainStreamPath();
        }
        else if (this.subParams.StreamType == StreamTypes.H264)
        {
            portText = this.GetSecondStreamPath();
        }
        // Empty or null text, from a missing rtspport key or a stream type that is neither case,
        // fails the connection.
        if (string.IsNullOrEmpty(portText))
            return false;

        this.controlPort = int.Parse(portText);
        return base.Connect(cancellationToken);

    }

    protected override string GetMainStreamPath()
    {
        this.streamPath = "/live/main";


        return this.RequestRtspPort();
    }

    protected override string GetSecondStreamPath()
    {
        this.streamPath = "/live/second";
        return this.RequestRtspPort();
    }

    private string RequestRtspPort()
    {
        Dictionary<string, string> response = CameraHttpClient3.RequestDictionary(this.CameraCredentials, string.Format(
            "http://{0}:{1}{2}", (object)this.host, this.httpPort, "/cgi-bin/action.fcgi?api=get_setup.network.service"));

        string request = null;
        // The key: value lines are built only for the log entry.
        foreach(string str in response.Keys)
        {
            request = request + str + ": " + response[str] + "\n";
        }

        Logger.Write("Defining the data port." + Environment.NewLine + "Request: " + string.Format(
            "http://{0}:{1}{2}", (object)this.host, this.httpPort, "/cgi-bin/action.fcgi?api=get_setup.network.service")
            + Environment.NewLine + "Answer: " + request);

        // Null when the key is missing, which makes Connect return false.
        if (response.ContainsKey("rtspport"))
        {
            return response["rtspport"];
        }
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        int num = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // Suffix 0 for MJPEG and 1 otherwise selects which stream's keys are edited, e.g.
        // resolution1 and fps1 for H264.
        string suffix = "";
        if (subParams.StreamType == StreamTypes.MJPEG)
        {
            suffix = "0";
        }
        else
        {
            suffix = "1";
        }
        string resp = "";
        string[] setupVideoCodec = null;
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string oldRes = ResolutionFormatter.Format(subParams.VideoResolution);
            // Read-modify-write: the full codec setup arrives as &-separated key=value pairs and
            // is posted back with one entry replaced.
            resp = CameraHttpClient3.SendRequest(networkCredential, string.Format(
                "http://{0}{1}", (object)conParams.Address, (object)"/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII);
            setupVideoCodec = resp.Split('&');
            for (int i = 0; i < setupVideoCodec.Length; i++)
            {
                // Contains picks the first entry with this substring; if none matches, the setup
                // is posted back unchanged.
                if (setupVideoCodec[i].Contains("resolution" + suffix))
                {
                    setupVideoCodec[i] = "resolution" + suffix + "=" + oldRes;
                    break;
                }
            }
            // Every other entry is resent as it was read, so only the targeted key changes.
            string request = "action=set_setup&menu=video.codec&" + string.Join("&", setupVideoCodec);

            Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Request: " + request);
            string answer = CameraHttpClient3.SendRequest(networkCredential, string.Format(
               "http://{0}{1}", (object)conParams.Address, (object)"/cgi-bin/action.fcgi"), request, Encoding.ASCII);
            Logger.Write("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + answer);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // The setup is read again so the fps request carries the resolution just written.
            resp = CameraHttpClient3.SendRequest(networkCredential, string.Format(
                "http://{0}{1}", (object)conParams.Address, (object)"/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII);
            setupVideoCodec = resp.Split('&');
            for (int i = 0; i < setupVideoCodec.Length; i++)
            {
                if (setupVideoCodec[i].Contains("fps" + suffix))
                {
                    setupVideoCodec[i] = "fps" + suffix + "=" + subParams.LiveFrameRate.ToString();
                    break;
                }
            }
            string request = "action=set_setup&menu=video.codec&" + string.Join("&", setupVideoCodec);
            Logger.Write("Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + request);
            string answer = CameraHttpClient3.SendRequest(networkCredential, string.Format(
               "http://{0}{1}", (object)conParams.Address, (object)"/cgi-bin/action.fcgi"), request, Encoding.ASCII);
            Logger.Write("Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + answer);
        }


        bool isNotUsingCamCompressionSetting = subParams.IsUsingCamCompressionSetting;
    }
}
