/*
 * Posts a form-encoded body with a caller-supplied Cookie header and optional credentials, then
 * returns the raw Set-Cookie value of the response. The one static method keeps no state, so each
 * call opens, uses and closes its own connection.
 */
using System.Text;
using System.Net;
using System.IO;

using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Basic.Reflection;
using Basic;
using Basic.Data;
using Basic.Utils;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

public class CookieHttpClient
{
    private const string SetCookieHeader = "Set-Cookie";

    public static string PostFormAndReadSetCookie(NetworkCredential credentials, string url, string commandStr, Encoding stringEncoding, string cookie)
    {
        byte[] bytes = stringEncoding.GetBytes(commandStr);
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "POST";
        req.KeepAlive = false;
        req.Accept = "*/*";
        req.ContentLength = bytes.Length;
        req.ContentType = "application/x-www-form-urlencoded";
        // Both limits are 15 seconds: Timeout bounds getting the request stream and the response,
        // while ReadWriteTimeout bounds writing the body.
        req.Timeout = 15000;
        req.ReadWriteTimeout = 15000;
        req.ServicePoint.Expect100Continue = false;
        req.Headers.Add(HttpRequestHeader.Cookie, cookie);
        
        if (credentials != null)
        {
            req.PreAuthenticate = true;
            req.Credentials = credentials;
        }

        Stream stream = req.GetRequestStream();
        try
        {
            stream.Write(bytes, 0, bytes.Length);
        }
        finally
        {
            stream.Close();
        }

        // A response without a Set-Cookie header yields null, and a non-success status makes
        // GetResponse throw, so that exception reaches the caller.
        HttpWebResponse wres = (HttpWebResponse)req.GetResponse();
        string rCookie = wres.Headers[SetCookieHeader];
        wres.Close();
        req.Abort();
        return rCookie;
    }
}
