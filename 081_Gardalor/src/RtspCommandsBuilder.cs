/*
 * Holds the parsing helpers and regular expressions shared by RTSP requests and HTTP tunnel
 * requests. GetCommandType picks the command kind, then a derived Parse reads fields with
 * ExtractUrl, TryExtractSessionCookie and the same patterns. No pattern uses IgnoreCase, so method
 * and header names must match case.
 */
using System.Text.RegularExpressions;
using Gardalor.ClientServer.Rtsp.Exceptions;
using Gardalor.ClientServer.Rtsp.Requests;

internal class RtspCommandsBuilder
{
    #region Public Methods

    /// <summary>
    /// Unanchored, so RTSP/1.0 anywhere in the text counts, not only on the request line.
    /// </summary>
    public static bool IsRtspRequest(string str)
    {
        return RtspVersionRegex.IsMatch(str);
    }

    /// <summary>
    /// Tunnel checks come first, and GET or POST only match with the tunnelled Accept or
    /// Content-Type header. GET needs whitespace after it, so GET_PARAMETER never counts as
    /// HttpGet. Null or empty text throws RtspException; no match gives Unknown.
    /// </summary>
    public static CommandTypes GetCommandType(string str)
    {
        if (string.IsNullOrEmpty(str))
            throw new RtspException("Can't read command from network.");
        if (HttpGetRegex.IsMatch(str))
            return CommandTypes.HttpGet;
        if (HttpPostRegex.IsMatch(str))
            return CommandTypes.HttpPost;
        if (GetParameterRegex.IsMatch(str))
            return CommandTypes.GetParameter;
        if (OptionsRegex.IsMatch(str))
            return CommandTypes.Options;
        if (DescribeRegex.IsMatch(str))
            return CommandTypes.Describe;
        if (SetupRegex.IsMatch(str))
            return CommandTypes.Setup;
        if (PlayRegex.IsMatch(str))
            return CommandTypes.Play;
        if (PauseRegex.IsMatch(str))
            return CommandTypes.Pause;
        if (TeardownRegex.IsMatch(str))
            return CommandTypes.Teardown;
        return CommandTypes.Unknown;
    }
    #endregion Public Methods

    #region Protected Methods

    /// <summary>
    /// The regex must define a url group; no match throws RtspBadRequestException rather than
    /// returning null.
    /// </summary>
    protected static string ExtractUrl(Regex regex, string str)
    {
        var match = regex.Match(str);
        if (!match.Success)
            throw new RtspBadRequestException("Can't parse url from command string.");
        var urlStr = match.Groups["url"].Value;
        return urlStr;
    }

    /// <summary>
    /// On failure value is empty; the cookie is the run of letters, digits or underscores after the
    /// colon.
    /// </summary>
    protected static bool TryExtractSessionCookie(string str, out string value)
    {
        value = string.Empty;
        var match = SessionCookieRegex.Match(str);
        if (!match.Success)
            return false;
        value = match.Groups["xsessioncookie"].Value;
        return true;
    }

    protected static readonly Regex CseqRegex = new Regex(".*CSeq\\s*:\\s*(?<CSeq>\\d+)");
    /// <summary>
    /// The greedy url group cannot cross a line, so it runs to the last whitespace before HTTP/1;
    /// [\s\S]* lets the required header sit on any later line.
    /// </summary>
    protected static readonly Regex HttpGetRegex = new Regex("^GET\\s+(?<url>.+)\\s+HTTP/1.*[\\s\\S]*Accept\\s*:\\s*application/x-rtsp-tunnelled\\b");
    protected static readonly Regex HttpPostRegex = new Regex("^POST\\s+(?<url>.+)\\s+HTTP/1.*[\\s\\S]*Content-Type\\s*:\\s*application/x-rtsp-tunnelled");
    protected static readonly Regex  HttpPostBodyRegex = new Regex("^POST\\s+(?<url>.+)\\s+HTTP/1.*[\\s\\S]*Content-Type\\s*:\\s*application/x-rtsp-tunnelled[\\s\\S]*\\r\\n\\r\\n(?<base64>.+)");
    private static readonly Regex SessionCookieRegex = new Regex(".*x-sessioncookie\\s*:\\s*(?<xsessioncookie>[\\d\\w]+)\\b");

    /// <summary>
    /// Each request-line pattern is anchored to the start of the text, so the method must be its
    /// first word.
    /// </summary>
    protected static readonly Regex OptionsRegex = new Regex("^OPTIONS\\s+(?<url>.+)\\s+RTSP/1.0\\s*\\b");
    protected static readonly Regex DescribeRegex = new Regex("^DESCRIBE\\s+(?<url>.+)\\s+RTSP/1.0\\s*\\b");
    protected static readonly Regex SetupRegex = new Regex("^SETUP\\s+(?<url>.+)\\s+RTSP/1.0\\s*\\b");
    protected static readonly Regex PlayRegex = new Regex("^PLAY\\s+(?<url>.+)\\s+RTSP/1.0\\s*\\b");
    protected static readonly Regex PauseRegex = new Regex("^PAUSE\\s+(?<url>.+)\\s+RTSP/1.0\\s*\\b");
    protected static readonly Regex TeardownRegex = new Regex("^TEARDOWN\\s+(?<url>.+)\\s+RTSP/1.0\\s*\\b");
    protected static readonly Regex GetParameterRegex = new Regex("^GET_PARAMETER\\s+(?<url>.+)\\s+RTSP/1.0\\s*\\b");
    protected static readonly Regex RtspVersionRegex = new Regex("RTSP/1.0\\s*\\b");

    #endregion Protected Methods
}
