/*
 * Opens a camera's RTSP stream on a port learned from the camera's HTTP CGI interface, and pushes
 * resolution and frame-rate choices to the camera. OpenStream keeps the configured HTTP port in
 * httpPort. It then lets GetMainStreamPort or GetSubStreamPort set the media path and query the
 * RTSP port through RequestRtspPort, and hands over to the base open. SetCameraSettings is static:
 * for each setting it reads the video.codec setup, edits one field and writes the whole setup
 * back.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using Gardalor;
using Basic;
using Basic.Utils;
using Basic.Utils.Network;
using Gardalor.Utils;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using System.Collections.Generic;
// Its base, the out RtspCameraProviderBase (RtspClientBase3 over the out FrameProviderBase3), is joined to the built
// RTSP base as RtspLiveStreamProvider is joined: OpenConnection = OpenStream, host = ipAddress,
// Path2 = auxiliaryText (GetMediaPath), port = the RTSP port (GetTcpPort), Credentials2 = credentials;
// CameraHttpClient3.SendRequestForValues = GetKeyValues (name=value lines).
using RtspCameraProviderBase = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

public class CgiActionStream : RtspCameraProviderBase {

    /// <summary>
    /// HTTP port of the CGI interface, kept apart because OpenStream overwrites port with the RTSP
    /// port before the base open, while RequestRtspPort must still query over HTTP.
    /// </summary>
    protected int httpPort;

    public CgiActionStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
    }

    protected override bool OpenStream(CancellationToken token) {
        // Falls back to the whole address string when no IP part is found.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
        // The port defaults to "80", and int.Parse throws on a non-numeric port part.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        httpPort = port;
        string localAddress = "";
        // Any stream type other than main or sub leaves localAddress empty, so the open returns
        // false without contacting the camera.
        if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
        {
            localAddress = GetMainStreamPort();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            localAddress = GetSubStreamPort();
        }
        // Also reached when the camera reply has no rtspport entry, since RequestRtspPort then
        // returns null.
        if (string.IsNullOrEmpty(localAddress))
            return false;
        // From here port holds the RTSP port; int.Parse throws if the camera reports a non-numeric
        // value.
        port = int.Parse(localAddress);
        return base.OpenStream(token);
    }
    protected virtual string GetMainStreamPort()
    {
        // Sets the media path as a side effect, so the base open requests the path that matches
        // the stream type.
        auxiliaryText = "/live/main";
        return RequestRtspPort();
    }
    protected virtual string GetSubStreamPort()
    {
        auxiliaryText = "/live/second";
        return RequestRtspPort();
    }
    private string RequestRtspPort()
    {
        // Reads the network service setup as name/value pairs over the HTTP port; the flattened
        // key: value lines built below serve only the log.
        Dictionary<string, string> answer = CameraHttpClient3.GetKeyValues(credentials,
            string.Format("http://{0}:{1}{2}", ipAddress, httpPort, "/cgi-bin/action.fcgi?api=get_setup.network.service"));
        string result = null;
        foreach (string key in answer.Keys) {
            result += key + ": " + answer[key] + "\n";
        }
        Logger.Log("Определение порта данных." + Environment.NewLine +
            "Запрос: " + string.Format("http://{0}:{1}{2}", ipAddress, httpPort, "/cgi-bin/action.fcgi?api=get_setup.network.service") + Environment.NewLine +
            "Ответ: " + result);
        // Returns the rtspport value as text, or null when the key is absent.
        return answer.ContainsKey("rtspport") ? answer["rtspport"] : null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {

        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Codec field suffix: "0" for the main stream, "1" for every other stream type.
        string stream = "";
        if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
            stream = "0";
        else
            stream = "1";
        
        string answer = "";
        string[] settings;
        //смена настроек камер: разрешение
        if (!subParams.IsUsingCamResolutionSetting) {
            string resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

            answer = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}{1}",
            conParams.Address, "/cgi-bin/action.fcgi"),
            "action=get_setup&menu=video.codec",
            Encoding.ASCII);
            // The reply is split on '&'; the first item containing the field name plus suffix,
            // e.g. resolution1 for a sub stream, becomes resolution1=<code>, and the rest go back
            // unchanged, so a reply with no match is written back as read.
            settings = answer.Split('&');
            for (int i = 0; i < settings.Length; i++) {
                if (settings[i].Contains("resolution" + stream)) {
                    settings[i] = "resolution" + stream + "=" + resolution;
                    break;
                }
            }
            string changedSettings = "action=set_setup&menu=video.codec&" + string.Join("&", settings);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine +
                "Запрос: " + changedSettings);
            string resAnswer = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}{1}",
                conParams.Address, "/cgi-bin/action.fcgi"),
                changedSettings,
                Encoding.ASCII);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine +
                "Ответ: " + resAnswer);
        }

        //смена настроек камер: фпс
        if (!subParams.IsUsingCamFrameRateSetting) {

            // Read again rather than reusing the earlier reply, so the frame-rate write carries
            // the setup as it stands after the resolution write.
            answer = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}{1}",
                conParams.Address, "/cgi-bin/action.fcgi"),
                "action=get_setup&menu=video.codec",
                Encoding.ASCII);
            settings = answer.Split('&');
            for (int i = 0; i < settings.Length; i++) {
                if (settings[i].Contains("fps" + stream)) {
                    settings[i] = "fps" + stream + "=" + subParams.LiveFrameRate;
                    break;
                }
            }

            string changedSettings = "action=set_setup&menu=video.codec&" + string.Join("&", settings);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine +
                "Запрос: " + changedSettings);
            string resAnswer = CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}{1}",
                conParams.Address, "/cgi-bin/action.fcgi"),
                changedSettings,
                Encoding.ASCII);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine +
                "Ответ: " + resAnswer);
        }
    }
}
