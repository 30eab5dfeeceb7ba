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
        string[] array = Array.ConvertAll(parameters.AllKeys, delegate(string key)
        {
            return string.Format("{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(parameters[key]));
        });

        return "?" + string.Join("&", array);
    }

    public static bool IsSupported
    {
        get { return true; }
    }
    public static string ProductName = "Macroscop";

    /// <summary>
    /// When set, the device HTTP helpers send their requests without the system proxy.
    /// </summary>
    public static bool DoNotUseProxy;

    public static readonly byte[] HeaderTerminator = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A };
}
