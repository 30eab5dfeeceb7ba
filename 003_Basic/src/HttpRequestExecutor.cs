/*
 * Turns connection parameters, or ready request settings, into a GET, POST or PUT WebRequest
 * through WebRequestFactory. The request is then passed, with an optional body, to a CgiWebClient
 * or ICgiCommandExecutor, which returns text, bytes or a stream. The two trailing arguments of
 * every executor call are passed as null here.
 */
using System.IO;
using System.Net;
using Gardalor.RealTimeFrameProviding;

public static class HttpRequestExecutor
{
    /// <summary>
    /// A GET carries no body, so null is passed as the request data.
    /// </summary>
    public static string ExecuteGetRequest(CgiWebClient commandExecutor, ConnectionParameters connectionParameters, string query)
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, query));
        return ExecuteRequest(commandExecutor, request, null);
    }

    /// <summary>The same GET through any CGI executor (006 CgiDeviceClient hands its ICgiCommandExecutor).</summary>
    public static string ExecuteGetRequest(ICgiCommandExecutor commandExecutor, ConnectionParameters connectionParameters, string query)
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, query));
        return commandExecutor.ExecuteText(request, null, null, null);
    }

    public static byte[] ExecuteGetRequestBytes(CgiWebClient commandExecutor, ConnectionParameters connectionParameters, string query)
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, query));
        return ExecuteRequestBytes(commandExecutor, request, null);
    }
    
    /// <summary>
    /// Unlike the ConnectionParameters overloads, the PUT and body-taking POST variants take
    /// prepared RequestSettings, so the caller controls the request setup.
    /// </summary>
    public static string ExecutePutRequest(CgiWebClient commandExecutor, RequestSettings requestSettings, WebRequestData queryData)
    {
        var request = WebRequestFactory.CreatePutRequest(requestSettings);
        return ExecuteRequest(commandExecutor, request, queryData);
    }

    public static string ExecutePostRequest(CgiWebClient commandExecutor, ConnectionParameters connectionParameters, string query, WebRequestData queryData)
    {
        var requestSettings = new RequestSettings(connectionParameters, query);
        return ExecutePostRequestBody(commandExecutor, requestSettings, queryData);
    }

    public static string ExecutePostRequestBody(CgiWebClient commandExecutor, RequestSettings requestSettings, WebRequestData queryData)
    {
        var request = WebRequestFactory.CreatePostRequest(requestSettings);
        return ExecuteRequest(commandExecutor, request, queryData);
    }

    /// <summary>ExecutePostRequestBody under the name 006's BersanDeviceClient calls (HttpRequestHelper.ExecutePost), its body
    /// a RequestBody (WebRequestData's other name: the same bytes and content type).</summary>
    public static string ExecutePost(CgiWebClient commandExecutor, RequestSettings requestSettings, RequestBody body)
    {
        return ExecutePostRequestBody(commandExecutor, requestSettings, CgiWebClientNames.ToRequestData(body));
    }

    /// <summary>
    /// The string body is encoded as UTF-8 by WebRequestData and keeps its default form-urlencoded
    /// content type.
    /// </summary>
    public static string ExecutePostRequest(CgiWebClient commandExecutor, ConnectionParameters connectionParameters, string query, string postData)
    {
        var requestSettings = new RequestSettings(connectionParameters, query);
        var data = new WebRequestData(postData);
        var request = WebRequestFactory.CreatePostRequest(requestSettings);
        return ExecuteRequest(commandExecutor, request, data);
    }

    public static Stream ExecutePutRequestStream(CgiWebClient commandExecutor, RequestSettings requestSettings, WebRequestData queryData)
    {
        var request = WebRequestFactory.CreatePutRequest(requestSettings);
        return ExecuteRequestWithStreamResult(commandExecutor, request, queryData);
    }

    /// <summary>
    /// The private helpers below differ only in the client method they call, which decides whether
    /// the response comes back as a string, a byte array or an open stream.
    /// </summary>
    private static string ExecuteRequest(CgiWebClient commandExecutor, WebRequest request, WebRequestData data)
    {
        return commandExecutor.DownloadString(request, data, null, null);
    }

    private static byte[] ExecuteRequestBytes(CgiWebClient commandExecutor, WebRequest request, WebRequestData data)
    {
        return commandExecutor.DownloadBytes(request, data, null, null);
    }

    private static Stream ExecuteRequestWithStreamResult(CgiWebClient commandExecutor, WebRequest request, WebRequestData data)
    {
        return commandExecutor.OpenStream(request, data, null, null);
    }
}
