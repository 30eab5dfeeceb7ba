/*
 * Finds a camera's HTTP and RTSP ports by fetching pages from its web server and pulling numbers
 * out of the text with regular expressions. If a page comes back empty, 8080 and 554 are returned;
 * otherwise the matched text goes to the conversion helper with the same defaults.
 * HttpStreamProvider4 chains the two lookups. It first probes the HTTP port from the root page,
 * then reads the RTSP port from network.html served on that port, and it picks its media path from
 * the stream type.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

public static class PortResolver
{
    /// <summary>
    /// Получить http порт камеры.
    /// </summary>
    public static int ProbeHttpPort(NetworkCredential npl, string urlString)
    {
        // Create HTML request
        string htmlStr = HttpDeviceHelper.GetTextWithOptions(npl, urlString, false, true, (Encoding)null, "\r\n", false, 15000);

        //случай, когда cтрока не получена
        if (string.IsNullOrEmpty(htmlStr))
        {
            Logger.LogError("D6462170-1040-4056-BB28-B5725182E534");
            return DEFAULT_PORT;
        }

        // The lookbehind takes the first run of digits anywhere in the page that directly follows
        // a colon, so text like "host:8081/" yields 8081.
        int iRtspPort = Basic.ConvertHelper.StringToInt(Regex.Match(htmlStr, "(?<=:)(\\d+)").ToString(), DEFAULT_PORT);
        return iRtspPort;
    }

    /// <summary>
    /// Получить rtsp порт камеры.
    /// </summary>
    public static int ProbeRtspPort(NetworkCredential npl, string urlString)
    {
        // Create HTML request
        string htmlStr = HttpDeviceHelper.GetTextWithOptions(npl, urlString, false, true, (Encoding)null, "\r\n", false, 15000);

        //случай, когда cтрока не получена
        if (string.IsNullOrEmpty(htmlStr))
        {
            Logger.LogError("251A8E67-0E78-406F-B812-4CC8263B42DC");
            return DEFAULT_RTSP_PORT;
        }

        // The lazy .*? keeps the match inside the mainRtspPort input tag up to a value attribute
        // that closes with "/>". With no match the group value is an empty string, which goes to
        // the helper with the 554 default.
        Match match = Regex.Match(htmlStr, "<input\\sid=\"mainRtspPort\".*?value=\"(?<rtspPort>\\d+)\"/>");
        int rtspPort = Basic.ConvertHelper.StringToInt(match.Groups["rtspPort"].Value, DEFAULT_RTSP_PORT);
        return rtspPort;
    }

    private const int DEFAULT_PORT = 8080, DEFAULT_RTSP_PORT = 554;
}

internal class HttpStreamProvider4 : RtspFrameProvider
{
    public HttpStreamProvider4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected int GetHttpPort()
    {
        return PortResolver.ProbeHttpPort(credentials, string.Format("http://{0}/", conParams.Address));
    }

    protected override int GetTcpPort()
    {
        // Each call makes two HTTP requests, because GetHttpPort runs while the URL is formatted,
        // before the network page is fetched.
        return PortResolver.ProbeRtspPort(credentials, string.Format("http://{0}:{1}{2}", ipAddress, GetHttpPort(), "/network.html"));
    }

    protected override string GetMediaPath()
    {
        string streamName = null;

        // Any other stream type leaves the path null.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
            streamName = "/main";
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
            streamName = "/sub";

        return streamName;
    }
}
