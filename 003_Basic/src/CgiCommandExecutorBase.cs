using System.Collections.Generic;
using System.IO;
using System.Net;

/// <summary>
/// Base of the CGI command executors: the ICgiCommandExecutor calls, carried out by the executor's
/// own request operations (text, bytes, stream, lines, headers).
/// </summary>
public abstract class CgiCommandExecutorBase : ICgiCommandExecutor
{
    public abstract string DownloadString(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null);

    public abstract byte[] DownloadBytes(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null);

    public abstract Stream OpenStream(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null);

    public abstract List<string> ReadResponseLines(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null);

    public abstract Dictionary<string, string> GetHeaders(WebRequest request, WebRequestData command);

    public string ExecuteText(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null)
    {
        return DownloadString(request, options, requestParams, cookies);
    }

    public byte[] ExecuteBytes(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null)
    {
        return DownloadBytes(request, options, requestParams, cookies);
    }

    public Stream ExecuteStream(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null)
    {
        return OpenStream(request, options, requestParams, cookies);
    }

    public List<string> ExecuteLines(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null)
    {
        return ReadResponseLines(request, options, requestParams, cookies);
    }

    public Dictionary<string, string> ExecuteHeaders(WebRequest request, WebRequestData options)
    {
        return GetHeaders(request, options);
    }

    // The names the 006 camera clients (SurveonCameraClient, IpCardDigitalOutputs) call these by: the reply's text, the
    // reply's headers, and a command whose reply is not read.
    public string ExecuteRequestGetStringResponse(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null)
    {
        return DownloadString(request, options, requestParams, cookies);
    }

    public Dictionary<string, string> ExecutePostRequestGetHeaders(WebRequest request, WebRequestData options)
    {
        return GetHeaders(request, options);
    }

    public void Send(WebRequest request, WebRequestData options)
    {
        DownloadString(request, options);
    }

    public Dictionary<string, string> ExecuteHeadersWithCookies(WebRequest request, WebRequestData options = null, Dictionary<string, string> requestParams = null, List<Cookie> cookies = null)
    {
        Dictionary<string, string> headers = requestParams ?? new Dictionary<string, string>();
        DownloadString(request, options, headers, cookies);
        return headers;
    }
}
