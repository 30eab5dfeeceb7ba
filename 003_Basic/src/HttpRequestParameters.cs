/*
 * Mutable settings bag that WebRequestFactory reads to configure an HttpWebRequest: URL, timeouts,
 * headers, credentials with their scheme, keep-alive, redirects, IPv6 binding and URL escaping.
 * The ConnectionParameters constructor derives the URL, credentials and narrow and IPv6 flags from
 * a device connection description. The other setters stay at their defaults unless the caller
 * changes them.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

public class HttpRequestParameters
{
    private int _timeout;
    private string _contentType;
    private string _referer;
    private string _url;
    private bool _isNarrow;
    private NetworkCredential _credential;
    private WebRequestAuthenticationType _authenticationType;
    private bool _keepAlive;
    private string _cookieValue;
    private string _userAgent;
    private bool _isIpv6Enabled;
    private bool _dontEscapeUrl;

    /// <summary>
    /// Milliseconds. Zero leaves WebRequestFactory to use 15000, which is tripled when IsNarrow is
    /// set.
    /// </summary>
    public int Timeout
    {
        get => _timeout;
        set => _timeout = value;
    }

    public string ContentType
    {
        get => _contentType;
        set => _contentType = value;
    }

    public string Referer
    {
        get => _referer;
        set => _referer = value;
    }

    public string Url
    {
        get => _url;
        set => _url = value;
    }

    /// <summary>
    /// When set, WebRequestFactory multiplies the effective timeout by three.
    /// </summary>
    public bool IsNarrow
    {
        get => _isNarrow;
        set => _isNarrow = value;
    }

    /// <summary>
    /// Authentication is applied only when this is not null, UserName is non-empty and Password is
    /// not null.
    /// </summary>
    public NetworkCredential Credentials
    {
        get => _credential;
        set => _credential = value;
    }

    public WebRequestAuthenticationType AuthenticationType
    {
        get => _authenticationType;
        set => _authenticationType = value;
    }

    public bool KeepAlive
    {
        get => _keepAlive;
        set => _keepAlive = value;
    }

    public string Cookie
    {
        get => _cookieValue;
        set => _cookieValue = value;
    }

    public string UserAgent
    {
        get => _userAgent;
        set => _userAgent = value;
    }

    public bool IsIpv6Enabled
    {
        get => _isIpv6Enabled;
        set => _isIpv6Enabled = value;
    }

    /// <summary>
    /// When set, the URL is handed to Uri without escaping, so it must already be valid as written.
    /// </summary>
    public bool DontEscapeUrl
    {
        get => _dontEscapeUrl;
        set => _dontEscapeUrl = value;
    }

    public bool AllowAutoRedirect
    {
        get => _allowAutoRedirect;
        set => _allowAutoRedirect = value;
    }

    /// <summary>
    /// Redirects are followed unless a caller turns this off.
    /// </summary>
    private bool _allowAutoRedirect = true;

    /// <summary>
    /// The second argument false makes use of this constructor a compiler warning, not an error.
    /// </summary>
    [Obsolete("Устарело от 24.02.2014", false)]
    public HttpRequestParameters(string url, NetworkCredential credential, bool isNarrow, bool isIpv6Enabled = false)
    {
        Url = url;
        Credentials = credential;
        IsNarrow = isNarrow;
        IsIpv6Enabled = isIpv6Enabled;
    }

    /// <summary>
    /// Credentials stay null here, so requests built from these parameters carry no authentication
    /// until a caller sets them.
    /// </summary>
    public HttpRequestParameters(string url, bool isIpv6Enabled)
    {
        Url = url;
        IsIpv6Enabled = isIpv6Enabled;
    }

    /// <summary>
    /// Port falls back to 80 when the address carries none; GetNetworkPortFromAddress turns that
    /// into 443 when the secure flag selects https.
    /// </summary>
    public HttpRequestParameters(ConnectionParameters connectionParameters, string queryPath)
    {
        var ip = connectionParameters.GetIpAddress();
        var port = connectionParameters.GetNetworkPortFromAddress(80);
        Url = GetHttpServerUrl(ip, port, queryPath, connectionParameters.IsSecureConnectionEnabled());
        Credentials = connectionParameters.GetCredential();
        IsNarrow = connectionParameters.IsNarrow;
        IsIpv6Enabled = connectionParameters.IsIpv6Enabled;
    }

    private static string GetHttpServerUrl(string ip, int port, string queryPath, bool useSecureConnection)
    {
        var protocol = useSecureConnection ? "https" : "http";
        return AddressParser.CombineUrl(string.Format("{0}://{1}:{2}", protocol, ip, port), queryPath);
    }
}
