using System.Collections.Generic;
using System.Net;

// The names the 006 drivers call 003's CgiWebClient.DownloadString by (the response text of the request):
// SendRequestAndGetResponce(request) (CameraCgiSession: no body, no headers or cookies wanted back) and
// RequestDataAsString(request, body, headers, cookies) (CameraConfig).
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
}
