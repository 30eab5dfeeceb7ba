/*
 * Sends a command path to the camera as a GET request with Basic authentication and returns
 * whatever the shared client's DownloadString gives back.
 */
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

internal static class CgiCommandHelper
{
    public static string ExecuteCgiCommand(ConnectionParameters connectionParameters, string commandQuery)
    {
        var cgiRequest = new RequestSettings(connectionParameters, commandQuery);
        cgiRequest.AuthenticationType = WebRequestAuthenticationType.Basic;

        WebRequest webRequest = WebRequestFactory.CreateGetRequest(cgiRequest);
        var answer = HttpCommandSender.DownloadString(webRequest, null, null, null);
        return answer;
    }

    /// <summary>
    /// One client instance, built with false, serves every call of ExecuteCgiCommand.
    /// </summary>
    private static readonly CgiWebClient HttpCommandSender = new CgiWebClient(false);
}
