/*
 * Queries a device over HTTP for its RTSP port and for whether it supports metadata tracks,
 * extracting each value from the XML reply with a regular expression rather than an XML parser.
 * Each public method sends one GET through a shared static CGI client using the stored connection
 * parameters and passes the reply to a static parse method. When the reply is empty or no value
 * can be read, the port falls back to 554 and detection capability to false.
 */
using System.Text.RegularExpressions;
using Basic.Exceptions;

internal class DeviceInfoClient
{
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;

    public DeviceInfoClient(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        _conParams = conParams;
    }
    /// <summary>
    /// Static and so shared by every instance of this class.
    /// </summary>
    private static readonly CgiWebClient HttpCommandSender = new CgiWebClient(false);

    public int GetRtspPort()
    {
        var rtspPortResponse = HttpRequestExecutor.ExecuteGetRequest(HttpCommandSender, _conParams, @"/kdsapi/network/1/port");
        // An empty or null reply is logged and answered with 554 without attempting to parse.
        if (string.IsNullOrEmpty(rtspPortResponse))
        {
            Logger.LogError("Can't parse empty RTSP port XML");
            return 554;
        }

        //<XVR ver="3.2">
        //    <stream id="1" resolution="1280x720">
        //        <ip>192.168.1.170</ip>
        //        <rtspport>554</rtspport>
        //        <type>h264</type>
        //    </stream>
        //</XVR>

        var rtspPort = ParseRtspPort(rtspPortResponse);
        return rtspPort;
    }

    /// <summary>
    /// The lookbehind accepts any characters between "rtspport" and "&gt;", so
    /// "&lt;rtspport&gt;554&lt;/rtspport&gt;" and attribute-bearing tags both yield the digits
    /// after the tag; whitespace before the digits is captured too.
    /// </summary>
    internal static int ParseRtspPort(string parse)
    {
        var rtspPortMatch = Regex.Match(
            parse,
            @"(?<=rtspport.*?>)\s*\d+",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        int port;
        // A failed match gives an empty Value, and digits too large for an int also fail TryParse;
        // both cases return 554, as does an unreadable number.
        if (int.TryParse(rtspPortMatch.Value, out port))
            return port;
        return 554;
    }


    /// <summary>
    /// Each call performs a fresh HTTP request; nothing is cached between calls.
    /// </summary>
    public bool HasDetectionCapability()
    {
        var metaRtspTracksSupport = HttpRequestExecutor.ExecuteGetRequest(HttpCommandSender, _conParams, @"/kdsapi/getcap?onvif_metadata=true");
        if (string.IsNullOrEmpty(metaRtspTracksSupport))
        {
            Logger.LogError("Can't parse empty detection capability XML.");
            return false;
        }

        //<CapList>
        //    <Capability ptz="false" />
        //    <metadata>true</metadata>
        //</CapList>

        var metadata = ParseDetectionCapability(metaRtspTracksSupport);
        return metadata;
    }

    /// <summary>
    /// Takes the word after the first "metadata&gt;" in the text, so
    /// "&lt;metadata&gt;true&lt;/metadata&gt;" yields "true"; bool.TryParse is case-insensitive and
    /// tolerates the captured leading whitespace.
    /// </summary>
    internal static bool ParseDetectionCapability(string parse)
    {
        var match = Regex.Match(
            parse,
            "(?<=metadata>)\\s*\\w+",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        bool result ;
        // The TryParse result is ignored because a failed parse leaves result false, so a missing
        // tag or a word other than true or false reads as no capability.
        bool.TryParse(match.Value, out result);
        return result;
    }
}
