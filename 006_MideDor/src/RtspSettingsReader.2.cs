/*
 * Reads and writes a camera's RTSP and video codec settings through param.fcgi GET requests.
 * GetRtspPort and GetMediaPath fetch a parameter listing and hand it to regex parsers, which fall
 * back to 554 or null when the field is absent. The primary stream maps to index 0 and every other
 * type to 1. That index picks the RTSP URL group and the VideoCodec groups that SetResolution and
 * SetCamFrameRate update.
 */
#region Using Directives

using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using HttpRequestSender = CgiWebClient;

#endregion

internal class RtspSettingsReader
{
    private readonly ConnectionParameters _conParams;
    private readonly HttpRequestSender requestSender = new HttpRequestSender();
    /// <summary>
    /// Captures the digits after rtspport=, ignoring case.
    /// </summary>
    private readonly Regex rtspPortRegex = new Regex("rtspport=(?<rtspPort>\\d+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    private readonly Regex mediaPathRegex = new Regex("url=rtsp://.*:\\d+/(?<mediaPath>\\w+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);


    public RtspSettingsReader(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }


    public int GetRtspPort()
    {
        string request = "/nvc-cgi/admin/param.fcgi?action=list&group=Network.real.rtspport";
        string response = HttpRequestHelper.ExecuteGetRequest(requestSender, _conParams, request);
        return ParseRtspPort(response);
    }


    internal int ParseRtspPort(string response)
    {
        Match rtspPortMatch = rtspPortRegex.Match(response);

        // No rtspport field gives the default RTSP port 554.
        if (!rtspPortMatch.Success)
            return 554;

        return int.Parse(rtspPortMatch.Groups["rtspPort"].Value);
    }

    public string GetMediaPath(StreamTypes streamType)
    {
        int streamNumber = streamType == StreamTypes.Primary ? 0 : 1;
        string request = string.Format("/nvc-cgi/admin/param.fcgi?action=list&group=Server.RTSP.S0.Unicast.RTP{0}.url", streamNumber);
        string response = HttpRequestHelper.ExecuteGetRequest(requestSender, _conParams, request);
        return ParseMediaPath(response);
    }

 

    internal string ParseMediaPath(string response)
    {
        Match match = mediaPathRegex.Match(response);

        if (!match.Success)
            return null;

        // The captured segment gets a leading slash, so "live" becomes "/live".
        return "/" + match.Groups["mediaPath"].Value;
    }

    public void SetResolution(SubStreamParameters subParams, string resolution)
    {
        int streamNumber = subParams.StreamType == StreamTypes.Primary ? 0 : 1;
        // StreamFormat becomes part of the group name, so a primary stream whose format prints as
        // H264 targets VideoCodec.Ch0.St0.H264.
        string request = string.Format("/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{0}.{1}&resolution={2}",
                                        streamNumber, subParams.StreamFormat, resolution);
        HttpRequestHelper.ExecuteGetRequest(requestSender, _conParams, request);
    }

    public void SetCamFrameRate(SubStreamParameters subParams)
    {
        int streamNumber = subParams.StreamType == StreamTypes.Primary ? 0 : 1;
        // LiveFrameRate is sent as the camera's maxfps for the same stream and format group.
        string request = string.Format("/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{0}.{1}&maxfps={2}",
                                        streamNumber, subParams.StreamFormat, subParams.LiveFrameRate);
        HttpRequestHelper.ExecuteGetRequest(requestSender, _conParams, request);
    }
}
