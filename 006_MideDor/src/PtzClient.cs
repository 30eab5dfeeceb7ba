/*
 * Queries a device over HTTP for its PTZ capability and for the authentication id that PTZ
 * commands need, parsing each reply with a regular expression. Both public methods send a GET
 * through a static CGI client shared by all instances and hand the reply to a static parse method.
 * PTZ support defaults to true when the reply is empty or the value is absent, while a missing
 * authentication id raises an exception.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using HttpRequestSender = CgiWebClient;

internal class PtzClient
{
    private readonly ConnectionParameters _conParams;

    public PtzClient(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    /// <summary>
    /// An empty or null reply is treated as PTZ present rather than absent.
    /// </summary>
    public bool HasPtz()
    {
        var ptzSupport = HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, _conParams, @"/kdsapi/getcap?ptz=true");
        if (string.IsNullOrEmpty(ptzSupport))
        {
            return true;
        }

        //<CapList>
        //    <Capability ptz="false" />
        //    <metadata>true</metadata>
        //</CapList>

        var ptz = ParsePtzCapability(ptzSupport);
        return ptz;
    }

    /// <summary>
    /// Only text directly after "ptz&gt;" is matched, as in "&lt;ptz&gt;false&lt;/ptz&gt;"; the
    /// attribute form ptz="false" has no "ptz&gt;" and falls to the no-match branch.
    /// </summary>
    internal static bool ParsePtzCapability(string parse)
    {
        var match = Regex.Match(
            parse,
            "(?<=ptz>)\\s*\\w+",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        // A matched value that is neither true nor false still returns false through TryParse.
        if (!match.Success) //Если строка не найдена, считаем, что PTZ есть.
            return true;

        bool result;
        bool.TryParse(match.Value, out result);
        return result;
    }

    /// <summary>
    /// An empty reply throws ConnectionException, so callers needing PTZ must handle a failure here
    /// instead of receiving a null id.
    /// </summary>
    public string GetAuthenticationId()
    {
        var authenticationID = HttpRequestHelper.ExecuteGetRequest(HttpCommandSender, _conParams, @"/kdsapi/link/authenticationid");
        if (string.IsNullOrEmpty(authenticationID))
            throw new ConnectionException("Can't parse empty authenticationID. PTZ won't work without it");

        //<id>57be287b-d79c-4037-af8b-c9b3d3a998c7</id>
        var returnedAuthenticationID = ParseAuthenticationId(authenticationID);
        return returnedAuthenticationID;
    }

    /// <summary>
    /// Captures the shortest text between "id&gt;" and the next "&lt;", so
    /// "&lt;id&gt;abc&lt;/id&gt;" yields "abc"; an empty element or no match throws
    /// ParsingException carrying the whole reply.
    /// </summary>
    internal static string ParseAuthenticationId(string parse)
    {
        var match = Regex.Match(
            parse,
            "(?<=id>).*?(?=<)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        if (string.IsNullOrEmpty(match.Value))
        {
            throw new ParsingException(string.Format("Can't parse authID for PTZ commands. Unexpected xml format: {0}", parse));
        }

        return match.Value;
    }

    /// <summary>
    /// Static, so every PtzClient shares one sender.
    /// </summary>
    private static readonly HttpRequestSender HttpCommandSender = new HttpRequestSender(false);
}
