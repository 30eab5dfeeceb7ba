/*
 * Reads and changes camera stream settings over HTTP by sending param.fcgi GET requests through
 * CameraCommandSender, using one HttpRequester and the connection parameters given at
 * construction. Each lookup is split into a request method and an internal parse method, so the
 * parsing of rtspport and RTSP url responses can be called on its own. Base streams map to index 0
 * and every other stream type to index 1 in the request groups. The update methods ignore the
 * camera's response.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class CameraConfigurator
{
    private readonly ConnectionParameters _conParams;
    private readonly HttpRequester requester = new HttpRequester();

    /// <summary>
    /// Captures the digits after the first rtspport=, matched without regard to case; e.g.
    /// "Network.real.rtspport=8554" yields 8554.
    /// </summary>
    private readonly Regex rtspPortRegex =
        new Regex(@"rtspport=(?<rtspPort>\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private readonly Regex mediaPathRegex =
        new Regex(@"url=rtsp://.*:\d+/(?<mediaPath>\w+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public CameraConfigurator(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    public int GetRtspPort()
    {
        string response = CameraCommandSender.ExecuteGetRequest(requester, _conParams,
            "/nvc-cgi/admin/param.fcgi?action=list&group=Network.real.rtspport");

        return ParseRtspPort(response);
    }

    internal int ParseRtspPort(string manufInfo)
    {
        Match match = rtspPortRegex.Match(manufInfo);
        // Without a match the port falls back to 554; digits too large for Int32 make Int32.Parse
        // throw.
        if (!match.Success)
            return 554;
        else
            return Int32.Parse(match.Groups["rtspPort"].Value);
    }

    public string GetMediaPath(StreamTypes _st)
    {
        string request = String.Format("/nvc-cgi/admin/param.fcgi?action=list&group=Server.RTSP.S0.Unicast.RTP{0}.url",
            _st == StreamTypes.Base ? 0 : 1);
        string response = CameraCommandSender.ExecuteGetRequest(requester, _conParams, request);
        return ParseMediaPath(response);
    }

    internal string ParseMediaPath(string rtmpInfo)
    {
        Match match = mediaPathRegex.Match(rtmpInfo);
        // Null means no url line matched, so callers must handle a missing path; otherwise the
        // leading slash is put back, e.g. "/ch0".
        if (!match.Success)
            return null;
        return "/" + match.Groups["mediaPath"].Value;
    }

    public void SetResolution(SubStreamParameters subParams, string resolution)
    {
        var streamType = (subParams.StreamType == StreamTypes.Base) ? 0 : 1;
        // StreamFormat goes into the group name as its string form, and resolution is taken as
        // given, e.g. a name chosen by CameraSubStream.SetCameraSettings.
        string request = String.Format("/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{0}.{1}&resolution={2}", streamType, subParams.StreamFormat, resolution);
        CameraCommandSender.ExecuteGetRequest(requester, _conParams, request);
    }

    public void SetCamFrameRate(SubStreamParameters subParams)
    {
        var streamType = (subParams.StreamType == StreamTypes.Base) ? 0 : 1;
        string request = String.Format("/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{0}.{1}&maxfps={2}", streamType, subParams.StreamFormat, subParams.LiveFrameRate);
        CameraCommandSender.ExecuteGetRequest(requester, _conParams, request);
    }
}
