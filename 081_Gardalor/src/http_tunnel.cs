/*
 * Classifies raw request text as an RTSP-over-HTTP tunnel GET or POST, or as an RTSP OPTIONS,
 * DESCRIBE, SETUP, PLAY or TEARDOWN request, using regular expressions, and parses SETUP and
 * TEARDOWN text into message objects. RequestFactory holds the patterns and the helpers that pull
 * out the url and the x-sessioncookie value. SetupRequest.Parse and TeardownRequest.Parse reuse
 * its SetupPattern and TeardownPattern, then call RtspMessage.TryParseCSeq. Both return null when
 * any step fails. Their CreateReply methods copy the request's CSeq into the response.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.ClientServer.Rtsp;
using Gardalor.ClientServer.Rtsp.Requests;

class RequestFactory {
    protected static readonly Regex CSeqPattern = new Regex(@".*CSeq\s*:\s*(?<CSeq>\d+)");
    /// <summary>
    /// The header line must come after the request line, so [\s\S]* is used to cross line breaks,
    /// which a plain dot does not match.
    /// </summary>
    protected static readonly Regex HttpGetPattern = new Regex(@"^GET\s+(?<url>.+)\s+HTTP/1.*[\s\S]*Accept\s*:\s*application/x-rtsp-tunnelled\b");
    protected static readonly Regex HttpPostPattern = new Regex(@"^POST\s+(?<url>.+)\s+HTTP/1.*[\s\S]*Content-Type\s*:\s*application/x-rtsp-tunnelled");
    /// <summary>
    /// The greedy [\s\S]* backtracks to the last blank line that is followed by text, and the
    /// base64 group stops at the first line break after it.
    /// </summary>
    protected static readonly Regex HttpPostBase64Pattern = new Regex(@"^POST\s+(?<url>.+)\s+HTTP/1.*[\s\S]*Content-Type\s*:\s*application/x-rtsp-tunnelled[\s\S]*\r\n\r\n(?<base64>.+)");
    /// <summary>
    /// The cookie matches only if it is all digits.
    /// </summary>
    private static readonly Regex XSessionCookieRegex = new Regex(@".*x-sessioncookie\s*:\s*(?<xsessioncookie>\d+)\b");

    protected static readonly Regex OptionsPattern = new Regex(@"^OPTIONS\s+(?<url>.+)\s+RTSP/1.0\s*\b");
    protected static readonly Regex DescribePattern = new Regex(@"^DESCRIBE\s+(?<url>.+)\s+RTSP/1.0\s*\b");
    internal static readonly Regex SetupPattern = new Regex(@"^SETUP\s+(?<url>.+)\s+RTSP/1.0\s*\b");
    protected static readonly Regex PlayPattern = new Regex(@"^PLAY\s+(?<url>.+)\s+RTSP/1.0\s*\b");
    internal static readonly Regex TeardownPattern = new Regex(@"^TEARDOWN\s+(?<url>.+)\s+RTSP/1.0\s*\b");

    /// <summary>
    /// The first match wins. The tunnel patterns are tried first, and a POST that carries a base64
    /// body is still reported as HttpPost. The RTSP patterns use ^ without Multiline, so only a
    /// method at the very start of the content is recognised. Null or empty input gives Unknown.
    /// </summary>
    public static CommandTypes GetCommandType(string content) {
        if (String.IsNullOrEmpty(content)) {
            // ReSharper disable once RedundantNameQualifier
            return Gardalor.ClientServer.Rtsp.Requests.CommandTypes.Unknown;
        }

        if (HttpGetPattern.IsMatch(content)) {
            return CommandTypes.HttpGet;
        }

        if (HttpPostPattern.IsMatch(content)) {
            return CommandTypes.HttpPost; 
        }

        if (OptionsPattern.IsMatch(content)) {
            return CommandTypes.Options;
        }

        if (DescribePattern.IsMatch(content)) {
            return CommandTypes.Describe;
        }

        if (SetupPattern.IsMatch(content)) {
            return CommandTypes.Setup;
        }

        if (PlayPattern.IsMatch(content)) {
            return CommandTypes.Play;
        }

        if (TeardownPattern.IsMatch(content)) {
            return CommandTypes.Teardown;
        }

        // ReSharper disable once RedundantNameQualifier
        return Gardalor.ClientServer.Rtsp.Requests.CommandTypes.Unknown;
    }

    /// <summary>
    /// The given regex must define a group named "url". When it does not match, url is left empty
    /// and the method returns false.
    /// </summary>
    internal static bool TryGetUrl(Regex regex, string content, out string url) {
        url = string.Empty;

        var m = regex.Match(content);
        if (!m.Success) {
            return false;
        }

        url = m.Groups["url"].Value;
        return true;
    }

    /// <summary>
    /// Returns the first x-sessioncookie header's digits. When there is none, cookie is left empty
    /// and the method returns false.
    /// </summary>
    protected static bool TryGetSessionCookie(string content, out string cookie) {
        cookie = string.Empty;

        var m = XSessionCookieRegex.Match(content);
        if (!m.Success) {
            return false;
        }

        cookie = m.Groups["xsessioncookie"].Value;
        return true;
    }
}

/// <summary>
/// A parsed SETUP request: the full url, the stream path that comes before the track segment, the
/// track segment itself, and the interleaved RTP and RTCP channel numbers.
/// </summary>
class SetupRequest : RtspMessage {
    public readonly string Url;
    public readonly string StreamPath;
    public readonly string TrackId;
    public readonly byte RtpChannel;
    public readonly byte RtcpChannel;

    private static readonly Regex UrlRegex = new Regex(@".*/(?<track>\w+=\d+)\s*");
    /// <summary>
    /// Only TCP unicast interleaved transports match, with optional spaces around the two channel
    /// numbers.
    /// </summary>
    private static readonly Regex TransportRegex = new Regex(@".*Transport\s*:\s*RTP/AVP/TCP;unicast;interleaved=\s*(?<interleaved0>\d+)\s*-\s*(?<interleaved1>\d+).*");

    public SetupRequest(int seqNumber, string url, string streamPath, string trackId, byte rtpChannel, byte rtcpChannel) : base(seqNumber) {
        Url = url;
        StreamPath = streamPath;
        TrackId = trackId;
        RtpChannel = rtpChannel;
        RtcpChannel = rtcpChannel;
    }

    /// <summary>
    /// The channel numbers come from the caller, not from the parsed fields.
    /// </summary>
    public SetupResponse CreateReply(int sessionId, byte rtpChannel, byte rtcpChannel) {
        return new SetupResponse(CSeq, sessionId, rtpChannel, rtcpChannel);
    }

    static public SetupRequest Parse(string content) {
        string url;
        if (!RequestFactory.TryGetUrl(RequestFactory.SetupPattern, content, out url)) {
            return null;
        }

        int seqNumber;
        if (!RtspMessage.TryParseCSeq(content, out seqNumber)) {
            return null;
        }

        // FixUrl must run first so that UrlRegex can find a "/" before the track segment.
        url = FixUrl(url);

        var m = UrlRegex.Match(url);
        if (!m.Success) {
            return null;
        }

        var track = m.Groups["track"].Value;

        var index = url.IndexOf("/" + track, StringComparison.InvariantCulture);
        if (index <= 0) {
            return null;
        }

        var streamPath = url.Substring(0, index);

        var m2 = TransportRegex.Match(content);
        // Without a matching Transport header, channels 0 and 1 are used. A channel number above
        // 255 fails byte.TryParse and rejects the whole request.
        byte interleaved0 = 0;
        byte interleaved1 = 1;
        if (m2.Success) {
            var sInterleaved0 = m2.Groups["interleaved0"].Value;
            var sInterleaved1 = m2.Groups["interleaved1"].Value;

            if (!byte.TryParse(sInterleaved0, out interleaved0)) {
                return null;
            }
            if (!byte.TryParse(sInterleaved1, out interleaved1)) {
                return null;
            }
        }
        return new SetupRequest(seqNumber, url, streamPath, track, interleaved0, interleaved1);
    }

    private static string FixUrl(string url) {
        if (url.IndexOf("/trackID=", StringComparison.InvariantCulture) == -1) {
            var index = url.IndexOf("trackID=", StringComparison.InvariantCulture);
            if (index != -1) {
                url = url.Insert(index, "/");
            }
        }
        return url;
    }
}

/// <summary>
/// The url must match TeardownPattern, but only the CSeq is kept.
/// </summary>
class TeardownRequest : RtspMessage {
    public TeardownRequest(int seqNumber) : base(seqNumber) {
    }

    public OkResponse CreateReply() {
        return new OkResponse(CSeq);
    }

    static public TeardownRequest Parse(string content) {
        string url;
        if (!RequestFactory.TryGetUrl(RequestFactory.TeardownPattern, content, out url)) {
            return null;
        }

        int seqNumber;
        if (!RtspMessage.TryParseCSeq(content, out seqNumber)) {
            return null;
        }

        return new TeardownRequest(seqNumber);
    }
}
