using System.Collections.Generic;
using System.Net;

// The names the 006 drivers call 003's CgiWebClient.DownloadString by (the response text of the request):
// SendRequestAndGetResponce(request) (CameraCgiSession: no body, no headers or cookies wanted back) and
// RequestDataAsString(request, body, headers, cookies) (CameraConfig); SendRequest/Execute(request, body, headers,
// cookies) (CameraVideoConfigurator, BersanDeviceClient), whose body is a RequestBody: 003's RequestBody and
// WebRequestData are one thing under two names (the same constructors, content type and bytes), so the body goes on as
// a WebRequestData of the same bytes and content type.
public static class CgiWebClientNames
{
    public static string SendRequestAndGetResponce(this CgiWebClient client, WebRequest request)
    {
        return client.DownloadString(request);
    }

    public static string RequestDataAsString(this CgiWebClient client, WebRequest request, WebRequestData command, Dictionary<string, string> headers, List<Cookie> cookies)
    {
        return client.DownloadString(request, command, headers, cookies);
    }

    public static string SendRequest(this CgiWebClient client, WebRequest request, RequestBody body, Dictionary<string, string> headers, List<Cookie> cookies)
    {
        return client.DownloadString(request, ToRequestData(body), headers, cookies);
    }

    public static string Execute(this CgiWebClient client, WebRequest request, RequestBody body, Dictionary<string, string> headers, List<Cookie> cookies)
    {
        return client.DownloadString(request, ToRequestData(body), headers, cookies);
    }

    internal static WebRequestData ToRequestData(RequestBody body)
    {
        return body == null ? null : new WebRequestData(body.Data) { ContentType = body.ContentType };
    }
}
