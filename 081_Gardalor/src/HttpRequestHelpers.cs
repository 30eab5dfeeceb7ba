/*
 * Helpers that choose a response style from a request: a substring test on one header's values, a
 * lowercase comparison of one query value, and a JSONP test built on that comparison.
 */
using System.Net;
using System.Collections.Generic;
using System.Collections.Specialized;

using Newtonsoft.Json;
using System;

internal static class HttpRequestHelpers
{
    public static bool HeaderContains(NameValueCollection headers, HttpRequestHeader header, string value)
    {
        // The WebHeaderCollection is only used to turn the enum into its header name, such as
        // Accept into "Accept", so the plain NameValueCollection can be searched by that name.
        var named = new WebHeaderCollection();
        named.Add(header, string.Empty);
        string[] values = headers.GetValues(named.GetKey(0));
        if (values != null)
        {
            foreach (string headerValue in values)
            {
                // The match is a case-sensitive substring test, so "Application/JSON" does not
                // match "application/json".
                if (headerValue.Contains(value))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool HasQueryValue(Dictionary<string, string> query, string key, string value)
        => query.TryGetValue(key, out string actual) && actual.ToLowerInvariant() == value;
    public static bool IsJsonpRequest(Dictionary<string, string> query)
        => HasQueryValue(query, "responsetype", "jsonp") || query.ContainsKey("callback");
}
