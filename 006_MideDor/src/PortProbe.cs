/*
 * Reads a device's HTTP and RTSP ports from text fetched over HTTP. Both methods log an error code
 * and return their default port when the fetch returns an empty or null response. Otherwise the
 * matched text goes to StringToInt, with that default as the second argument.
 */
using System.Text.RegularExpressions;
using System.Net;
using Gardalor;
using Gardalor.IpDevices.OutputSoundCodecs;

public static class PortProbe
{
    private const int DefaultVivotekHttpPort = 8080;
    private const int DefaultVivotekRtspPort = 554;

    public static int DetectHttpPort(NetworkCredential credential, string baseUrl)
    {
        var responce = HttpDeviceHelper.GetTextWithOptions(credential, baseUrl, false, true, null, "\r\n",
            false, 15*1000);

        if (string.IsNullOrEmpty(responce))
        {
            ErrorLogger.LogMessage("D6462170-1040-4056-BB28-B5725182E534");
            return DefaultVivotekHttpPort;
        }

        // Takes the first run of digits directly after a colon. In "port:8080" it yields "8080",
        // but "a: 1" does not match there because a space follows the colon. With no match at all,
        // the string is empty.
        var matches = Regex.Match(responce, "(?<=:)(\\d+)");
        var port = Basic.ConvertHelper.StringToInt(matches.ToString(), DefaultVivotekHttpPort);

        return port;
    }

    public static int DetectRtspPort(NetworkCredential credential, string url)
    {
        var responce = HttpDeviceHelper.GetTextWithOptions(credential, url, false, true, null, "\r\n", false, 15 * 1000);
        if (string.IsNullOrEmpty(responce))
        {
            ErrorLogger.LogMessage("251A8E67-0E78-406F-B812-4CC8263B42DC");
            return DefaultVivotekRtspPort;
        }

        // Without Singleline the dot does not cross newlines, so the id and value must sit on one
        // line, and value must be followed directly by "/>. For value="8554"/> the group holds
        // 8554; with no match it is empty.
        var matches =
            Regex.Match(responce, "<input\\sid=\"mainRtspPort\".*?value=\"(?<rtspPort>\\d+)\"/>");

        var port = Basic.ConvertHelper.StringToInt(matches.Groups["rtspPort"].Value, DefaultVivotekRtspPort);

        return port;
    }
}
