/*
 * Reads port, audio codec and video encoder settings from a camera through CGI HTTP requests and
 * turns the responses into values. When a response is null or lacks the expected field, it falls
 * back to default ports, PCM audio or an Invalid format. The static Parse methods hold the text
 * matching, while the public Get methods build the query, send it with the shared CgiWebClient and
 * hand the response to them. The port query is sent at most once per instance through a lazy value
 * that GetVideoPort and GetControlPort share. The audio, RTSP and encoder queries are sent on
 * every call.
 */
using System;

public class CameraConfigReader
{
    /// <summary>
    /// Defaults returned when a response has no matching field; RtspPort is also read by the
    /// plugin's RTSP port descriptor.
    /// </summary>
    public const int ControlPort = 6001;
    public const int StreamPort = 6002;
    public const int RtspPort = 7070;
    
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
    private readonly Lazy<string> _portInfo;
    private readonly CgiWebClient _requestSender = new CgiWebClient(false);

    public  CameraConfigReader(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        _conParams = conParams;
        // Thread-safe Lazy: concurrent first callers share one request. If RequestPortInfo throws,
        // that exception is cached and rethrown on every later access.
        _portInfo = new Lazy<string>(RequestPortInfo, true);
    }

    internal static int ParseVideoPort(string response)
    {
        if (response != null)
        {
            // The lookbehind keeps only the digits, so "PORT_VIDEO='6002'" yields 6002. A digit
            // run too large for int makes int.Parse throw OverflowException.
            var match = System.Text.RegularExpressions.Regex.Match(response, @"(?<=PORT_VIDEO=')(\d+)");
            if (match.Success)
            {
                return int.Parse(match.Value);
            }
        }
        return StreamPort;
    }

    internal static int ParseControlPort(string response)
    {
        if (response != null)
        {
            var match = System.Text.RegularExpressions.Regex.Match(response, @"(?<=PORT_CONTROL=')(\d+)");
            if (match.Success)
            {
                return int.Parse(match.Value);
            }
        }
        return ControlPort;
    }

    internal static int ParseRtspPort(string response)
    {
        if (response != null)
        {
            var match = System.Text.RegularExpressions.Regex.Match(response, @"(?<=V2_PORT_RTSP=')\d+");
            if (match.Success)
            {
                return int.Parse(match.Value);
            }
        }
        return RtspPort;
    }

    internal static CodecBase ParseAudioCodec(string response)
    {
        if (response != null)
        {
            // Example: "Audio Type = G711U" gives G711UCodec(8000). Any other word, or no match at
            // all, falls through to the PCM default below.
            var match = System.Text.RegularExpressions.Regex.Match(response, @"(?<=Audio Type = )(\w+)");
            switch (match.Value)
            {
                case "G711A":
                    return new G711ACodec(8000);
                case "G711U":
                    return new G711UCodec(8000);
            }
        }
        return new PcmAudioFormat(8000, 16, 1, Gardalor.Frames.Sound.GBitOrder.Normal);
    }

    internal static Gardalor.Config.VideoStreamFormats ParseVideoFormat(string videoFormatString)
    {
        if (videoFormatString != null)
        {
            // The comparison is case-sensitive and exact: "VIDEO_ENCODER='H265_MAIN'" maps to
            // H265, while an unlisted encoder name returns Invalid.
            var match = System.Text.RegularExpressions.Regex.Match(videoFormatString, @"(?<=VIDEO_ENCODER=')\w+");
            switch (match.Value)
            {
                case "MJPEG":
                    return Gardalor.Config.VideoStreamFormats.MJPEG;
                case "MPEG4":
                    return Gardalor.Config.VideoStreamFormats.MPEG4;
                case "H264":
                    return Gardalor.Config.VideoStreamFormats.H264;
                case "H265_MAIN":
                    return Gardalor.Config.VideoStreamFormats.H265;
            }
        }
        return Gardalor.Config.VideoStreamFormats.Invalid;
    }

    public int GetVideoPort()
    {
        return ParseVideoPort(_portInfo.Value);
    }

    public int GetControlPort()
    {
        return ParseControlPort(_portInfo.Value);
    }

    public CodecBase GetAudioCodec()
    {
        // A null login or password is sent as empty, and both are URL-escaped. This endpoint uses
        // USER/PWD under /cgi-bin/system, unlike the lowercase user/pwd under /cgi-bin/cmd used by
        // the other queries.
        var query = $"/cgi-bin/system?USER={Uri.EscapeDataString(_conParams.Login ?? string.Empty)}&PWD={Uri.EscapeDataString(_conParams.Password ?? string.Empty)}&SYSTEM_INFO";
        var response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, _conParams, query);
        return ParseAudioCodec(response);
    }
    
    public int GetRtspPort()
    {
        var query = $"/cgi-bin/cmd/system?user={Uri.EscapeDataString(_conParams.Login ?? string.Empty)}&pwd={Uri.EscapeDataString(_conParams.Password ?? string.Empty)}&V2_PORT_RTSP";
        var response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, _conParams, query);
        return ParseRtspPort(response);
    }

    public Gardalor.Config.VideoStreamFormats GetCurrentVideoFormat()
    {
        var query = $"/cgi-bin/cmd/encoder?user={Uri.EscapeDataString(_conParams.Login ?? string.Empty)}&pwd={Uri.EscapeDataString(_conParams.Password ?? string.Empty)}&VIDEO_ENCODER";
        var response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, _conParams, query);
        return ParseVideoFormat(response);
    }

    private string RequestPortInfo()
    {
        // Channel numbers are sent one-based, so ChannelNum 0 becomes CHANNEL=1.
        var query = $"/cgi-bin/cmd/system?CHANNEL={_conParams.ChannelNum + 1}&PORT";
        var response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, _conParams, query);
        return response;
    }
}
