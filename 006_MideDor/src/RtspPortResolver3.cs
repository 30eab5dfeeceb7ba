/*
 * Finds a camera's RTSP port by logging in over HTTP, reading the streaming configuration and
 * pulling out the port for the requested format, with 554 as the fallback. Each call sends both
 * requests again, and nothing is cached between calls.
 */
using Gardalor.Common.Logging;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using Gardalor.Config;
using Gardalor.IpDevices.NetworkPorts;

public static class RtspPortResolver3
{
    /// <summary>
    /// One static client is shared by every call and by every provider that resolves its port here.
    /// </summary>
    private static readonly CgiWebClient HttpCommandSender = new CgiWebClient(false);

    //подбор порта rtsp
    public static int GetRtspPort(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        Dictionary<string, string> respHttpHeaders_Frame = new Dictionary<string, string>();
        // The first POST sends the login with the credentials in the form body. Only its response
        // headers are kept.
        var hrg_Frame = new CgiRequest2(conParams, "/cgi/drsLogin");
        var contents2_Frame = new WebRequestData(string.Format("action=login&username={0}&password={1}", conParams.Login, conParams.Password));
        var wreq_Frame = WebRequestFactory.CreatePostRequest(hrg_Frame);
        HttpCommandSender.DownloadString(wreq_Frame, contents2_Frame, respHttpHeaders_Frame, null);

        hrg_Frame = new CgiRequest2(conParams, "/cgi/drsLogin");
        // The login reply's Set-cookie value is reused with extra cookie values appended. If the
        // headers lack that exact key, the dictionary indexer throws KeyNotFoundException.
        hrg_Frame.Cookie = respHttpHeaders_Frame["Set-cookie"] + " viewsize=0; stream_id=h264";
        var contents3_Frame = new WebRequestData("action=drsConfig&config_action=GetStreamingConfig");
        var wreq2_Frame = WebRequestFactory.CreatePostRequest(hrg_Frame);
        var text_Frame = HttpCommandSender.DownloadString(wreq2_Frame, contents3_Frame, null, null);

        // A "not auth" reply becomes UnauthorizedException rather than a fallback port.
        if (text_Frame.Contains("not auth"))
            throw new Gardalor.IpDevices.Exceptions.UnauthorizedException("Неверный логин или пароль");

        Match m1 = null;
        int defaultPort = 554;
        // The lookbehind keeps the digits after the tag. With H264, "rtspPort>8554" yields 8554,
        // and "rtspPort2>" does not match because "2" comes before ">". Formats other than JPEG
        // and H264 leave m1 null.
        if (subParams.StreamFormat == VideoStreamFormats.JPEG)
            m1 = Regex.Match(text_Frame, @"(?<=rtspPort2>)(\d+)");
        else if (subParams.StreamFormat == VideoStreamFormats.H264)
            m1 = Regex.Match(text_Frame, @"(?<=rtspPort>)(\d+)");
        // 554 is also passed as the second argument of the conversion when a match exists.
        if (m1 != null && !String.IsNullOrEmpty(m1.Value))
            defaultPort = Basic.ConvertHelper.StringToInt(m1.Value, defaultPort);

        return defaultPort;
    }
}
