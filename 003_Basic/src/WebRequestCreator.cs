/*
 * RequestSettings collects options for one HTTP call, and WebRequestFactory turns them into a
 * configured HttpWebRequest; the public create methods differ only in the Method they set
 * afterwards. CreateWebRequestCommon applies address escaping, local endpoint binding, headers,
 * timeouts, one of three credential schemes and the cookie, in that order. RequestBody separately
 * carries payload bytes and a content type that defaults to form-urlencoded.
 */
using Basic.Utils.Cgi;
using System;
using System.Net;
using System.Text;

/// <summary>
/// Mutable option bag; nothing in it is checked until CreateWebRequestCommon reads it.
/// </summary>
public class RequestSettings
{
    public int Index { get; set; }
    public string ContentType { get; set; }
    public string Address { get; set; }
    public bool IsNarrow { get; set; }
    public NetworkCredential Credentials
    {
        get { return _credentials; }
        set { _credentials = value; }
    }

    NetworkCredential _credentials;

    public WebRequestAuthenticationType AuthenticationType { get { return _authenticationType; } set { _authenticationType = value; } }

    WebRequestAuthenticationType _authenticationType;

    public bool KeepAlive
    {
        get { return _keepAlive; }
        set { _keepAlive = value; }
    }

    bool _keepAlive;

    public string Referer { get; set; }
    public string Cookie { get; set; }
    public string UserAgent { get; set; }
    public bool IsIpv6Enabled { get; set; }
    public bool DontEscape { get; set; }

    public bool AllowAutoRedirect
    {
        get { return _allowAutoRedirect; }
        set { _allowAutoRedirect = value; }
    }

    /// <summary>
    /// Redirects are followed unless turned off; KeepAlive and IsPost start false.
    /// </summary>
    bool _allowAutoRedirect = true;


    [Obsolete("Устарело от 24.02.2014", false)]
    public RequestSettings(string url, NetworkCredential credentials, bool isNarrow, bool isIpv6Enabled = false)
    {
        Address = url;
        Credentials = credentials;
        IsNarrow = isNarrow;
        IsIpv6Enabled = isIpv6Enabled;
    }


    public RequestSettings(string url , bool isIpv6Enabled)
    {
        Address = url;
        IsIpv6Enabled = isIpv6Enabled;
    }

    /// <summary>AuthenticationType under the name the 006 drivers set it by (CgiRequest2.SetAuthenticationType).</summary>
    public void SetAuthenticationType(WebRequestAuthenticationType authenticationType)
    {
        AuthenticationType = authenticationType;
    }

    /// <summary>AllowAutoRedirect and Cookie under the names the 006 drivers set them by (CgiRequest2.SetAllowRedirect,
    /// CgiRequest2.SetCookie).</summary>
    public void SetAllowRedirect(bool allowAutoRedirect)
    {
        AllowAutoRedirect = allowAutoRedirect;
    }

    public void SetCookie(string cookie)
    {
        Cookie = cookie;
    }

    /// <summary>The request goes as POST (used by GardalorCameraEmulator's relay command).</summary>
    public bool IsPost { get; set; }

    public void SetPost(bool isPost)
    {
        IsPost = isPost;
    }

    public RequestSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, string queryPath)
    {
        Address = string.Format("http://{0}{1}{2}", connectionParameters.Address, queryPath.StartsWith("/")?string.Empty:"/", queryPath);
        Credentials = new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
        IsNarrow = connectionParameters.IsNarrow;
        IsIpv6Enabled = connectionParameters.IsIpv6Enabled;
    }

    /// <summary>The one option 006's AxisCameraCommands sets on its requests (CgiRequest2.SetOption(false)): its other
    /// version (CameraStreaming/PtzCamera.cs, AxisHttpClient) sets UseAuthentication = false there, so with false the
    /// request goes out without the channel's credentials.</summary>
    public void SetOption(bool useAuthentication)
    {
        // True leaves Credentials as they are, so a later SetOption(true) does not restore
        // credentials dropped by false.
        if (!useAuthentication)
            Credentials = null;
    }
}

public static class WebRequestFactory
{
    static WebRequest CreateWebRequestCommon(RequestSettings settings)
    {
        System.Net.HttpWebRequest httpWebRequest;
        // With DontEscape the address goes through the Uri constructor that skips escaping, so
        // already-encoded characters are kept as given.
        if (settings.DontEscape) httpWebRequest = (System.Net.HttpWebRequest)HttpWebRequest.Create(new Uri(settings.Address, true));
        else httpWebRequest = (System.Net.HttpWebRequest)HttpWebRequest.Create(settings.Address);

        // The bind delegate goes onto the ServicePoint, which the framework shares among requests
        // to the same host, so it also applies to them.
        BindRequestToAddress(httpWebRequest, settings.IsIpv6Enabled);

        httpWebRequest.KeepAlive = settings.KeepAlive;
        httpWebRequest.AllowAutoRedirect = settings.AllowAutoRedirect;
        httpWebRequest.Accept = "*/*";
        if (!string.IsNullOrEmpty(settings.ContentType))
            httpWebRequest.ContentType = settings.ContentType;
        if (!string.IsNullOrEmpty(settings.Referer))
            httpWebRequest.Referer = settings.Referer;
        if (!string.IsNullOrEmpty(settings.UserAgent))
		    httpWebRequest.UserAgent = settings.UserAgent;
        // Clearing Proxy makes the request connect directly, bypassing any system proxy.
        if (UrlQueryBuilder.IsSupported)
            httpWebRequest.Proxy = null;

        // Timeout and ReadWriteTimeout are in milliseconds: 15000 normally, 45000 when IsNarrow.
        int timeout = 15000; // 15 секунд
        if (settings.IsNarrow) timeout *= 3;
        httpWebRequest.Timeout = timeout;
        httpWebRequest.ReadWriteTimeout = timeout;

        // Sends the body without first waiting for a 100-Continue reply; this setting also sits on
        // the shared ServicePoint.
        httpWebRequest.ServicePoint.Expect100Continue = false;
        // Credentials are applied only with a non-empty user name and a non-null password;
        // otherwise the request goes without authentication, whatever AuthenticationType says.
        if (settings.Credentials != null && !string.IsNullOrEmpty(settings.Credentials.UserName) &&
            settings.Credentials.Password != null)
        {
            if (settings.AuthenticationType == WebRequestAuthenticationType.Basic)
            {
                // Basic sends the header on the first request, without waiting for a challenge.
                string authInfo = AuthenticationHelper.ComputeBasicAuthToken(settings.Credentials.UserName, settings.Credentials.Password);
                httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authInfo));
            }
            else if (settings.AuthenticationType == WebRequestAuthenticationType.Digest)
            {
                var uri = new Uri(settings.Address);
                var credentialCache = new CredentialCache();
                credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", settings.Credentials);
                httpWebRequest.Credentials = credentialCache;
            }
            else
            {
                // For other types, PreAuthenticate lets later requests to the same URI send the
                // credentials without waiting for a new challenge; the first request still waits
                // for one.
                httpWebRequest.PreAuthenticate = true;
                httpWebRequest.Credentials = settings.Credentials;
            }
        }
        // The cookie is added as a raw Cookie header, so it must already be in header format.
        if (!string.IsNullOrEmpty(settings.Cookie))
            httpWebRequest.Headers.Add(HttpRequestHeader.Cookie, settings.Cookie);
        return httpWebRequest;
    }

    // устанавливает localEndPoint, на компьютерах с включенным протоколом v6 это означает биндинг к адресу фамилии v6
    static void BindRequestToAddress(HttpWebRequest httpWebRequest, bool ipv6Enabled)
	{
        httpWebRequest.ServicePoint.BindIPEndPointDelegate =
            (servicePoint, remoteEndPoint, retryCount) =>
                {
                    if (retryCount >= 1) return null; // повторную попытку не делаем

                    // Port 0 lets the system pick any free local port; only the address family is
                    // chosen here.
                    if (ipv6Enabled) return new IPEndPoint(IPAddress.IPv6Any, 0);
                    else return new IPEndPoint(IPAddress.Any, 0);
                };
	}

    /// <summary>The GET request under the name the 006 drivers create it by (WebRequestFactory.CreateWebRequest).</summary>
    public static WebRequest CreateWebRequest(RequestSettings settings)
    {
        return CreateGetRequest(settings);
    }

    public static WebRequest CreateGetRequest(RequestSettings settings)
    {
        var request = CreateWebRequestCommon(settings);
        // IsPost turns this into a POST, so CreateGetRequest and CreateWebRequest don't always
        // send GET.
        request.Method = settings.IsPost ? "POST" : "GET";

        return request;
    }

    public static WebRequest CreatePostRequest(RequestSettings settings)
    {
        var request = CreateWebRequestCommon(settings);
        request.Method = "POST";

        return request;
    }

    public static WebRequest CreatePutRequest(RequestSettings settings)
    {
        var request = CreateWebRequestCommon(settings);
        request.Method = "PUT";

        return request;
    }
}
public class RequestBody
{
    byte[] _bytes;

    public string ContentType
    {
        get { return _contentType; }
        set { _contentType = value; }
    }
    public byte[] Data
    {
        get { return _bytes; }
        set { _bytes = value; }
    }

    /// <summary>
    /// An empty string gives a zero-length Data, not null.
    /// </summary>
    public RequestBody() : this(String.Empty)
    {
        
    }

    /// <summary>
    /// Field initializers run before any constructor body, so every constructor starts with this
    /// type and only the XElement one replaces it.
    /// </summary>
    string _contentType = "application/x-www-form-urlencoded";

    public RequestBody(byte[] content)
    {
        Data = content;
    }


    public RequestBody(string content)
        : this(Encoding.UTF8.GetBytes(content))
    {
        
    }


    public RequestBody(string content, Encoding encoding)
        : this(encoding.GetBytes(content))
    {
            
    }


    public RequestBody(System.Xml.Linq.XElement xml)
    {
        _contentType = "application/xml";
        System.IO.MemoryStream stream = new System.IO.MemoryStream();
        // Data holds the bytes exactly as XElement.Save writes them to the stream.
        xml.Save(stream);
        Data = stream.ToArray();
    }

}
