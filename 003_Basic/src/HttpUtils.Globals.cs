/*
 * Builds URL query strings from name-value collections and holds process-wide values: the product
 * name used as user agent, a proxy-bypass flag, the default HTTP port and the byte sequence that
 * ends an HTTP header block. Most members are aliases that return BuildQueryString or
 * DoNotUseProxy unchanged.
 */
using System;
using System.Collections.Specialized;
using System.Web;

/// <summary>
/// Содержит набор утилит, для работы с http
/// </summary>
public static class UrlQueryBuilder
{
    public const int DefaultHttpPortNumber = 80;

    public static string BuildQueryString(NameValueCollection parameters)
    {
        if (parameters.Count == 0)
            return "";
        // Keys and values are URL-encoded separately. A key with several values yields them joined
        // by commas. For example, a="1 2" and b="x" give "?a=1+2&b=x".
        string[] pairs = Array.ConvertAll(parameters.AllKeys, delegate(string key)
        {
            return string.Format("{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(parameters[key]));
        });

        return "?" + string.Join("&", pairs);
    }

    public static bool IsSupported
    {
        get { return true; }
    }
    /// <summary>
    /// This is a mutable static field. UserAgent and Product read it on every access, so assigning
    /// it changes both.
    /// </summary>
    public static string ProductName = "Macroscop";

    /// <summary>
    /// When set, the device HTTP helpers send their requests without the system proxy.
    /// </summary>
    public static bool DoNotUseProxy;

    // The names the camera drivers call these members by (as ClientInfo).
    public static string UserAgent { get { return ProductName; } }
    public static string Product { get { return ProductName; } }
    public static string ToQueryString(NameValueCollection parameters) { return BuildQueryString(parameters); }
    public static string ToURLParameterString(NameValueCollection parameters) { return BuildQueryString(parameters); }
    public static string ToUrl(NameValueCollection parameters) { return BuildQueryString(parameters); }
    public static string CreateQueryUrlParam(NameValueCollection parameters) { return BuildQueryString(parameters); }
    public static string ArrayToWebUrlQueryString(NameValueCollection parameters) { return BuildQueryString(parameters); }
    /// <summary>
    /// All ten proxy methods, including GetProxy and IsProxyUse, return DoNotUseProxy as is, so
    /// true always means skip the proxy.
    /// </summary>
    public static bool IsProxyDisabled() { return DoNotUseProxy; }
    public static bool ShouldBypassProxy() { return DoNotUseProxy; }
    public static bool IgnoreProxySettings() { return DoNotUseProxy; }
    public static bool BypassProxy() { return DoNotUseProxy; }
    public static bool UseNoProxy() { return DoNotUseProxy; }
    public static bool NoProxyForRtp() { return DoNotUseProxy; }
    public static bool NoProxyForReadingFrames() { return DoNotUseProxy; }
    public static bool CamerasWithoutProxy() { return DoNotUseProxy; }
    public static bool GetProxy() { return DoNotUseProxy; }
    public static bool IsProxyUse() { return DoNotUseProxy; }

    /// <summary>
    /// CR LF CR LF is the empty line that ends an HTTP header block.
    /// </summary>
    public static readonly byte[] HeaderTerminator = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A };
}
