/*
 * Works out the RTSP media path for one recorder channel and stream type. When IsNarrow is set, it
 * builds a default query-string path without contacting the device. Otherwise it downloads
 * /GetStreamCaps/{channel} with digest authentication and pulls every CDATA-wrapped URL from the
 * reply. From each URL it keeps the part after the port, then picks the first path for Main and
 * the second for any other type. A null reply or a failed parse falls back to the same default
 * path.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

/// <summary>
/// Определение пути к видеопотоку регистратора.
/// </summary>
internal class NvrMediaPathResolver
{
    private readonly ConnectionParameters _conParams;
    private readonly SubStreamParameters _subParams;

    public NvrMediaPathResolver(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        _conParams = conParams;
        _subParams = subParams;
    }

    public string ResolveMediaPath()
    {
        if (_conParams.IsNarrow)
        {
            return BuildDefaultMediaPath(_subParams.StreamType, _conParams.ChannelNum);
        }
        return RequestMediaPath();
    }

    private string RequestMediaPath()
    {
        string streamCaps = RequestStreamCaps();
        string mediaPath;
        if (streamCaps != null && TryParseMediaPath(streamCaps, _subParams.StreamType, out mediaPath))
        {
            return mediaPath;
        }
        return BuildDefaultMediaPath(_subParams.StreamType, _conParams.ChannelNum);
    }

    private string RequestStreamCaps()
    {
        string url = "/GetStreamCaps/" + _conParams.ChannelNum;
        RequestSettings cgiRequest = new RequestSettings(_conParams, url);
        cgiRequest.AuthenticationType = WebRequestAuthenticationType.Digest;
        WebRequest request = WebRequestFactory.CreateGetRequest(cgiRequest);
        return cgiConnection.DownloadString(request, null, null, null);
    }

    internal static string BuildDefaultMediaPath(StreamTypes streamType, int channelNum)
    {
        // Any stream type other than Main maps to "sub1"; for example, channel 3 with AltStream
        // gives "/?chID=3&streamType=sub1".
        string streamName = streamType == StreamTypes.Main ? "main" : "sub1";
        return string.Format("/?chID={0}&streamType={1}", channelNum, streamName);
    }

    internal static bool TryParseMediaPath(string streamCaps, StreamTypes streamType, out string mediaPath)
    {
        mediaPath = null;
        string cdataStart = Regex.Escape("<![CDATA[");
        string cdataEnd = Regex.Escape("]]>");
        // The lookbehind and lookahead leave the CDATA markers out of each match, and the lazy .*?
        // stops at the nearest "]]>", so each section is captured separately; "." does not cross
        // line breaks.
        string pattern = string.Format("(?<={0})(.*?)(?={1})", cdataStart, cdataEnd);
        MatchCollection matches = Regex.Matches(streamCaps, pattern);
        List<string> paths = new List<string>();
        foreach (Match match in matches)
        {
            string url = match.Value;
            string path = Regex.Match(url, @"(?<=:[0-9]+)[\D].*$").Value;
            paths.Add(path);
        }
        if (paths.Count == 0)
        {
            Logger.LogError("Не удалось распарсить StreamCaps для получения MediaPath");
            return false;
        }
        // An alternate stream reads paths[1], so at least two parsed paths are required before
        // indexing.
        if (streamType == StreamTypes.AltStream && paths.Count < 2)
        {
            Logger.LogError("В StreamCaps распарсен только один путь, а запрашивается путь для альтернативного потока");
            return false;
        }
        mediaPath = streamType == StreamTypes.Main ? paths[0] : paths[1];
        return true;
    }

    /// <summary>
    /// A single client instance is shared by every resolver, because the field is static.
    /// </summary>
    private static readonly CgiWebClient cgiConnection = new CgiWebClient(false);
}
