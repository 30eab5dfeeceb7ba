/*
 * Sends HTTP GET and POST requests for CGI queries to the device described by the connection
 * parameters and returns either the response body as UTF-8 text or the raw response. Before the
 * first request, the client probes the device once to decide between HTTP and HTTPS, and later
 * requests reuse that decision. Each request goes through GetResponse, which builds the request
 * settings, sends them by method and turns failures into this library's exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Protocols.Http;

public class CgiClient {
    /// <summary>
    /// Appended to every error message raised or logged here, so those messages can be traced back
    /// to this client.
    /// </summary>
    private const string ExecutorId = "{0EA15F24-51CE-43E9-8E2D-E2402AB60B96}";
    private readonly ConnectionParameters _connParams;
    /// <summary>
    /// With PublicationOnly, threads that race on first access may each run the probe, but only one
    /// result is kept; if the probe throws, nothing is cached and the next access probes again.
    /// </summary>
    private readonly Lazy<bool> _usesHttps;

    public CgiClient(ConnectionParameters connParams)
    {
        _connParams = connParams;
        _usesHttps = new Lazy<bool>(DetectHttps, LazyThreadSafetyMode.PublicationOnly); // http request is expensive.
    }

    public string SendGetRequest (string query)
    {
        return ExecuteRequest(query, HttpRequestType.Get, String.Empty);
    }

    public string SendPostRequest (string query, string postData)
    {
        return ExecuteRequest(query, HttpRequestType.Post, postData);
    }

    public HttpWebResponse GetRawResponse (string query)
    {
        return GetResponse(query, HttpRequestType.Get, String.Empty);
    }

    private string ExecuteRequest (string query, HttpRequestType method, string postData)
    {
        HttpWebResponse response = GetResponse(query, method, postData);
        return ReadResponse(response);
    }

    /// <summary>
    /// Failures from the HTTPS probe (reached through CreateRequest) and from sending are both
    /// caught here: any exception whose message contains "401" becomes UnauthorizedException, and
    /// all others are wrapped with the query text.
    /// </summary>
    private HttpWebResponse GetResponse (string query, HttpRequestType method, string postData)
    {
        try {
            RequestSettings request = CreateRequest(query);
            switch (method) {
            case HttpRequestType.Get:
              return SendGet(request);
            case HttpRequestType.Post:
              return SendPost(request, postData);
            }
        } catch (Exception ex) {
            if (ex.Message.Contains("401")) {
                throw new UnauthorizedException();
            }
            throw new CgiCommandExecutorException(String.Format("Failed to execute samsung cgi request. {0}. Cgi query: {1}", CgiClient.ExecutorId, query), ex);
        }
        // Reached only when the method is neither Get nor Post, because both switch cases return.
        throw new CgiCommandExecutorException(String.Format("Unsupported http request method: {0}. {1}", method, CgiClient.ExecutorId));
    }

    private RequestSettings CreateRequest(string query)
    {
        RequestSettings request = new RequestSettings(_connParams, query);
        if (_usesHttps.Value) {
            request.Address = request.Address.Replace("http", "https");
        }
        return request;
    }

    private bool DetectHttps()
    {
        RequestSettings request = new RequestSettings(_connParams, String.Empty);
        // Redirects are not followed, so a 301 from the device stays visible. Only a 301 whose
        // Location starts with "https" yields true; any other status yields false.
        request.AllowAutoRedirect = false;
        RequestSettings probeRequest = request;
        try {
            using (HttpWebResponse httpWebResponse = SendGet(probeRequest)) {
                if (httpWebResponse.StatusCode != HttpStatusCode.MovedPermanently) {
                    return false;
                }
                string text = httpWebResponse.Headers["Location"];
                bool result = text.StartsWith("https");
                return result;
            }
        } catch (Exception) {
            ErrorLogger.LogError(String.Format("Failed to determine whether the device uses HTTPS. {0}", CgiClient.ExecutorId));
            throw;
        }
    }

    private static HttpWebResponse SendGet(RequestSettings request)
    {
        WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
        HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
        return httpWebResponse;
    }

    private static HttpWebResponse SendPost(RequestSettings request, string postData)
    {
        // The body is encoded as UTF-8, and the content type is set before the request stream is
        // opened. The stream is closed before GetResponse is called.
        byte[] bytes = Encoding.UTF8.GetBytes(postData);
        WebRequest webRequest = WebRequestFactory.CreatePostRequest(request);
        webRequest.ContentType = "application/x-www-form-urlencoded";
        using (Stream requestStream = webRequest.GetRequestStream()) {
            requestStream.Write(bytes, 0, bytes.Length);
        }
        HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
        return httpWebResponse;
    }

    private static string ReadResponse(HttpWebResponse response)
    {
        Stream responseStream = response.GetResponseStream();
        using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8)) {
            return streamReader.ReadToEnd();
        }
    }
}
