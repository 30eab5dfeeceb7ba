/*
 * Sends a CGI command query to a device with Basic authentication and returns the response body as
 * text. The camera settings code and the PTZ code send their commands through it.
 */
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

internal static class CgiCommandClient
{
    /// <summary>
    /// One requester instance is shared by every call from all callers.
    /// </summary>
    private static readonly HttpRequester Requester =
        new HttpRequester(false);

    public static string ExecuteCgiCommand(ConnectionParameters connectionParameters, string commandQuery)
    {
        RequestSettings webRequestParameters = new RequestSettings(connectionParameters,
            commandQuery);
        webRequestParameters.SetAuthenticationType(WebRequestAuthenticationType.Basic);
        WebRequest request = WebRequestFactory.CreateWebRequest(webRequestParameters);
        string result = Requester.DownloadString(request, null, null, null);
        return result;
    }
}
