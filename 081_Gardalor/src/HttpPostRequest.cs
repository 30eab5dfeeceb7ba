// ReSharper disable once ClassNeverInstantiated.Global
internal class HttpPostRequest : RtspCommandsBuilder
{
    public readonly string Url;
    public readonly string SessionCookie;
    public readonly string Body;

    private HttpPostRequest(string url, string sessionCookie, string body)
    {
        Url = url;
        SessionCookie = sessionCookie;
        Body = body;
    }

    /// <summary>
    /// Returns null instead of throwing when the text is not a tunnelled POST or lacks an
    /// x-sessioncookie header.
    /// </summary>
    public static HttpPostRequest Parse(string str)
    {
        string baseUrl, body;
        if (!TryGetBaseUrl(str, out baseUrl, out body))
            return null;
        string sessionCookie;
        if (!TryExtractSessionCookie(str, out sessionCookie))
            return null;
        return new HttpPostRequest(baseUrl, sessionCookie, body);
    }

    /// <summary>
    /// Succeeds once the POST pattern matches; body stays null when no text follows a blank line,
    /// otherwise it is the first line after the last blank line that has text after it.
    /// </summary>
    private static bool TryGetBaseUrl(string request, out string baseUrl, out string body)
    {
        baseUrl = string.Empty;
        body = null;
        var match = HttpPostRegex.Match(request);
        if (!match.Success)
            return false;
        baseUrl = match.Groups["url"].Value;

        match = HttpPostBodyRegex.Match(request);
        if (match.Success)
            body = match.Groups["base64"].Value;
        return true;
    }
}
