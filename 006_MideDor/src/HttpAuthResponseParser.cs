/*
 * Extracts the status code and the authenticate challenge from a raw HTTP response text and
 * returns both as an HttpResponseInfo; the status line is required, while the challenge is
 * optional.
 */
using System.Text.RegularExpressions;
using Basic.Exceptions;
using Basic.Protocols.Http;

public class HttpAuthResponseParser
{
    /// <summary>
    /// Anchored at the start, so the status line must open the text: "HTTP/1.1 401 Unauthorized"
    /// yields "401".
    /// </summary>
    private static readonly Regex StatusCodeRegex
        = new Regex("^HTTP/\\d\\.\\d\\s+(?<statusCode>\\d{3})", RegexOptions.IgnoreCase);
    private static readonly Regex AuthenticateHeaderRegex
        = new Regex(@"WWW-Authenticate:\s+(?<fieldValue>[^\r\n]+)", RegexOptions.IgnoreCase);

    public static HttpResponseInfo ParseChallenge(string response)
    {
        var statusMatch = StatusCodeRegex.Match(response);
        if (!statusMatch.Success)
        {
            throw new ParsingException(string.Format("Couldn't to determine a HTTP status code. {{905B5F81-B8D9-478C-8134-BDEC5E0B44FF}} The device returned response: {0}", response));
        }
        var statusCode = statusMatch.Groups["statusCode"].Value;
        var authenticate = string.Empty;
        // Only the first such header is used, and its value runs to the end of its line; if the
        // header is missing, the challenge stays an empty string.
        var authMatch = AuthenticateHeaderRegex.Match(response);
        if (authMatch.Success)
        {
            authenticate = authMatch.Groups["fieldValue"].Value;
        }
        return new HttpResponseInfo(statusCode, authenticate);
    }
}
