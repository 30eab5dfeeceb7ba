/*
 * Builds HttpWebRequest objects from HttpRequestParameters with one shared setup, and each public
 * method then sets its own HTTP verb. The setup covers local socket binding, timeouts, optional
 * headers, proxy removal and one of three credential strategies chosen by AuthenticationType. The
 * returned request has not been sent yet.
 */
using System;
using System.Net;
using Basic.Utils.Cgi;

public static class WebRequestFactory
{
    private static WebRequest GenerateWebRequest(HttpRequestParameters parameters)
    {
        // The DontEscapeUrl branch uses the Uri constructor that keeps the string unescaped.
        HttpWebRequest result = parameters.DontEscapeUrl ? (HttpWebRequest)WebRequest.Create(new Uri(parameters.Url, true)) : (HttpWebRequest)WebRequest.Create(parameters.Url);
        SetSocketParameters(result, parameters.IsIpv6Enabled);
        result.KeepAlive = parameters.KeepAlive;
        result.AllowAutoRedirect = parameters.AllowAutoRedirect;
        result.Accept = "*/*";
        if (!string.IsNullOrEmpty(parameters.ContentType))
        {
            result.ContentType = parameters.ContentType;
        }
        if (!string.IsNullOrEmpty(parameters.Referer))
        {
            result.Referer = parameters.Referer;
        }
        if (!string.IsNullOrEmpty(parameters.UserAgent))
        {
            result.UserAgent = parameters.UserAgent;
        }
        // For example, Timeout 0 gives 15000 ms, or 45000 ms when narrow. Timeout 2000 gives 2000
        // ms, or 6000 ms when narrow.
        int num = ((parameters.Timeout != 0) ? parameters.Timeout : 15000);
        if (QueryStringHelper.IsWebProxyDisabled)
        {
            result.Proxy = null;
        }
        if (parameters.IsNarrow)
        {
            num *= 3;
        }
        // The same value limits both getting a response and each later read or write on the
        // stream.
        result.Timeout = num;
        result.ReadWriteTimeout = num;
        // The ServicePoint is shared by requests to the same host, so this setting and the bind
        // delegate also apply to them.
        result.ServicePoint.Expect100Continue = false;
        if (parameters.Credentials != null && !string.IsNullOrEmpty(parameters.Credentials.UserName) && parameters.Credentials.Password != null)
        {
            // Basic is written straight into the header, so the first request already carries it
            // without waiting for a challenge.
            if (parameters.AuthenticationType == WebRequestAuthenticationType.Basic)
            {
                string value = AuthenticationHelper.ComputeBasicAuthToken(parameters.Credentials.UserName, parameters.Credentials.Password);
                result.Headers.Add(HttpRequestHeader.Authorization, $"Basic {value}");
            }
            else if (parameters.AuthenticationType == WebRequestAuthenticationType.Digest)
            {
                Uri uri = new Uri(parameters.Url);
                CredentialCache credentialCache = new CredentialCache();
                // The cache entry is keyed by scheme, host and port and allows only Digest, so the
                // framework answers just a Digest challenge from that server.
                credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", parameters.Credentials);
                result.Credentials = credentialCache;
            }
            else
            {
                // Any other type hands the raw credential to the framework, which picks the scheme
                // from the server's challenge. PreAuthenticate lets later requests to the same URI
                // send it up front.
                result.PreAuthenticate = true;
                result.Credentials = parameters.Credentials;
            }
        }
        if (!string.IsNullOrEmpty(parameters.Cookie))
        {
            result.Headers.Add(HttpRequestHeader.Cookie, parameters.Cookie);
        }
        return result;
    }

    private static void SetSocketParameters(HttpWebRequest request, bool useIpv6)
    {
        // The socket is bound to the wildcard address of the chosen family with port 0, so the
        // operating system picks the local port. This binding is supplied only for the first
        // attempt; retries get null.
        Func<ServicePoint, IPEndPoint, int, IPEndPoint> bindIPEndPointDelegate = delegate(ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
        {
            if (retryCount >= 1)
            {
                return null;
            }
            return useIpv6 ? new IPEndPoint(IPAddress.IPv6Any, 0) : new IPEndPoint(IPAddress.Any, 0);
        };
        request.ServicePoint.BindIPEndPointDelegate = delegate(ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
        {
            return bindIPEndPointDelegate(servicePoint, remoteEndPoint, retryCount);
        };
    }

    public static WebRequest CreateGetRequest(HttpRequestParameters parameters)
    {
        WebRequest webRequest = GenerateWebRequest(parameters);
        webRequest.Method = "GET";
        return webRequest;
    }

    public static WebRequest CreatePostRequest(HttpRequestParameters parameters)
    {
        WebRequest webRequest = GenerateWebRequest(parameters);
        webRequest.Method = "POST";
        return webRequest;
    }

    public static WebRequest CreatePutRequest(HttpRequestParameters parameters)
    {
        WebRequest webRequest = GenerateWebRequest(parameters);
        webRequest.Method = "PUT";
        return webRequest;
    }
}
