using System;
using System.Collections.Generic;
using System.Net;

public class HttpCookieFetcher : CameraHttpClient3
{
    /// <summary>
    /// Posts a form body and returns the raw Set-Cookie header as a one-element array; the element
    /// is null when the response sends no cookie.
    /// </summary>
    public static string[] PostForCookies(NetworkCredential nc, string url, string datapar,
      System.Text.Encoding encoding,
      string cookie)
    {
        var data = encoding.GetBytes(datapar);

        var webreq = (HttpWebRequest)WebRequest.Create(url);

        webreq.Method = "POST";
        webreq.KeepAlive = true;
        webreq.Accept = "*/*";
        // ContentLength must equal the bytes written below, or the request stream write fails.
        webreq.ContentLength = data.Length;
        webreq.ContentType = "application/x-www-form-urlencoded";
        webreq.Headers.Add(HttpRequestHeader.Cookie, cookie);

        webreq.Timeout = 15000;
        webreq.ReadWriteTimeout = 15000;
        // Turning off Expect: 100-continue sends the body at once instead of waiting for a 100
        // reply.
        webreq.ServicePoint.Expect100Continue = false;

        if (nc != null)
        {
            webreq.PreAuthenticate = true;
            webreq.Credentials = nc;
        }

        var reqStream = webreq.GetRequestStream();
        reqStream.Write(data, 0, data.Length);
        reqStream.Close();

        // Non-success status codes throw WebException here, so no cookies are returned for them.
        var webresp = (HttpWebResponse)webreq.GetResponse();
        var result = new List<string>();

        try
        {
            result.Add(webresp.Headers["Set-Cookie"]);
        }
        catch (Exception)
        {
        }
        webresp.Close();
        return result.ToArray();
    }

    public static string PostForCookieString(NetworkCredential nc, string url, string datapar,
     System.Text.Encoding encoding,
     string cookie)
    {
        string[] cookies = PostForCookies(nc, url, datapar, encoding, cookie);
        // Concatenates the entries with no separator; a null entry adds nothing.
        string resultCookie = string.Empty;
        foreach (var a in cookies)
        {
            resultCookie += a;
        }
        return resultCookie;
    }

    public static string PostForCookieString(NetworkCredential nc, string url, string datapar)
    {
        // Same joining rule, but uses the HttpsPost helper with no extra cookie or encoding.
        string[] cookies = HttpsPost(nc, url, datapar);
        string resultCookie = string.Empty;
        foreach (var a in cookies)
        {
            resultCookie += a;
        }
        return resultCookie;
    }
}
