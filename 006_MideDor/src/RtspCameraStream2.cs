/*
 * Opens an RTSP stream from a camera whose RTSP port is read over its HTTP CGI interface, and
 * pushes resolution and frame rate settings to that camera. On each reset, RtspCameraStream2
 * parses the web address and port, picks the main or second URI path by stream type, and asks the
 * camera's network service setup for rtspport. It stores that port in controlPort before letting
 * StreamSourceBase reset the stream. The static SetCameraSettings reads the video codec setup as
 * an ampersand-separated list, replaces one entry and posts the whole list back, once for
 * resolution and once for frame rate.
 */
using System;
using System.Text;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Gardalor.Config;
using System.Web;
using Basic.Utils.Network;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Linq;

public class RtspCameraStream2 : StreamSourceBase
{
    public RtspCameraStream2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
      : base(conParams, subParams)
    {
    }

    /// <summary>
    /// 1) The method defines the address and the web port of the camera.
    /// 2) The method defines the RTSP port of the requested stream.
    /// </summary>
    protected override bool DoResetStream(System.Threading.CancellationToken token)
    {
        // The IP and web port must be stored before a path method runs, because Get_CamUdpPort
        // builds its request URL from _ipAddress and _ipServicePort; the whole address and "80"
        // are passed as the fallback values.
        _ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        controlPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        _ipServicePort = controlPort;

        var streamPort = "";
        if (subParams.StreamType == Gardalor.StreamTypes.BaseStream)
            streamPort = GetMainStreamPath();
        else if (subParams.StreamType == Gardalor.StreamTypes.AlternativeStream)
            streamPort = GetSecondStreamPath();

        // A missing rtspport, or a stream type other than base or alternative, leaves the port
        // empty, and the reset then returns false without calling the base reset.
        if (string.IsNullOrEmpty(streamPort))
            return false;

        // controlPort held the web port until now and becomes the RTSP port here, for example 554
        // when rtspport is 554, and it keeps that value while the base reset runs.
        controlPort = int.Parse(streamPort);

        return base.DoResetStream(token);
    }

    
    /// <summary>
    /// The method defines the RTSP port of the main stream
    /// </summary>
    /// <returns></returns>
    protected override string GetMainStreamPath()
    {
        // _uriPath is set here before the port lookup; the value returned is the RTSP port, not a
        // path.
        _uriPath = "/live/main";
        return Get_CamUdpPort();
    }

    /// <summary>
    /// The method defines the RTSP port of the second stream
    /// </summary>
    /// <returns></returns>
    protected override string GetSecondStreamPath()
    {
        _uriPath = "/live/second";
        return Get_CamUdpPort();
    }

    /// <summary>
    /// The method requests the network service settings of the camera and returns its RTSP port
    /// </summary>
    /// <returns></returns>
    private string Get_CamUdpPort()
    {
        var requestUrl = string.Format("http://{0}:{1}{2}", _ipAddress, _ipServicePort,
            "/cgi-bin/action.fcgi?api=get_setup.network.service");
        // The answer is a key-value dictionary; the loop only builds a readable "key: value" line
        // per entry for the trace log, and the text stays null when the dictionary is empty.
        var ansDict = CameraHttpClient3.GetParameters(CameraCredentials, requestUrl);

        string answer = null;
        foreach (var key in ansDict.Keys)
            answer = answer + key + ": " + ansDict[key] + "\n";

        Logger.Trace("Defining the data port." + Environment.NewLine + "Request: " + requestUrl + Environment.NewLine + "Answer: " + answer);

        // Only the rtspport key is used; if the camera leaves it out, null is returned and
        // DoResetStream fails.
        if (ansDict.ContainsKey("rtspport"))
            return ansDict["rtspport"];

        return null;
    }


    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credential = new NetworkCredential(conParams.Login, conParams.Password);
        var ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        var ipServicePort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // The codec keys carry a stream suffix: 0 for the base stream and 1 for any other stream
        // type, giving keys such as resolution0 or fps1.
        string streamtype = "";
        if (subParams.StreamType == Gardalor.StreamTypes.BaseStream)
            streamtype = "0";
        else
            streamtype = "1";

        string answer = "";
        string[] ansList = null;

        // Resolution is written only when the camera's own resolution setting is not in use.
        if (subParams.IsUsingCamResolutionSetting == false)
        {
            var lResolution = ResolutionFormatter.FormatResolution(subParams.VideoResolution);
            answer = CameraHttpClient3.PostRequest(credential, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"),
                "action=get_setup&menu=video.codec", Encoding.ASCII);
            ansList = answer.Split('&');
            // Contains matches substrings, so the first entry holding, for example, resolution1 is
            // replaced with resolution1= and the formatted value; if no entry matches, the list is
            // posted back unchanged.
            for (int i = 0; i < ansList.Length; i++)
            {
                if (ansList[i].Contains("resolution" + streamtype))
                {
                    ansList[i] = "resolution" + streamtype + "=" + lResolution;
                    break;
                }
            }

            var setCmd = "action=set_setup&menu=video.codec&" + string.Join("&", ansList);

            Logger.Trace("Changing the camera settings: permission." + Environment.NewLine + "Request: " + setCmd);

            var msgCheck = CameraHttpClient3.PostRequest(credential, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"),
                setCmd, Encoding.ASCII);

            Logger.Trace("Changing the camera settings: permission." + Environment.NewLine + "Answer: " + msgCheck);
        }

        if (subParams.IsUsingCamFrameRateSetting == false)
        {
            // The codec setup is read again so that the frame rate edit starts from the camera's
            // state after any resolution change above.
            answer = CameraHttpClient3.PostRequest(credential, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"),
                "action=get_setup&menu=video.codec", Encoding.ASCII);
            ansList = answer.Split('&');
            for (int i = 0; i < ansList.Length; i++)
            {
                if (ansList[i].Contains("fps" + streamtype))
                {
                    ansList[i] = "fps" + streamtype + "=" + subParams.LiveFrameRate.ToString();
                    break;
                }
            }

            var setCmd = "action=set_setup&menu=video.codec&" + string.Join("&", ansList);

            Logger.Trace("Changing the settings on the camera: FPS." + Environment.NewLine + "Request: " + setCmd);

            var msgCheck = CameraHttpClient3.PostRequest(credential, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"),
                setCmd, Encoding.ASCII);

            Logger.Trace("Changing the settings on the camera: FPS." + Environment.NewLine + "Answer: " + msgCheck);

        }
    }
}
