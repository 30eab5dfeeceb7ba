/*
 * Opens an HTTP GET stream to ContentBase in up to three attempts: first with no credentials, then
 * with a preemptive Basic Authorization header, then with Digest credentials through a
 * CredentialCache. The next attempt runs only when the caught exception's message contains "401".
 * Any other failure returns false, and a 401 on the Digest attempt throws UnauthorizedException.
 * On success, Request, Response and DataStream are kept for derived classes to read, and
 * ReleaseResources disposes of them.
 */
using Basic.Exceptions;
using System;
using System.IO;
using System.Net;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpStreamSourceBase : FrameProviderBase9
{
    protected HttpWebRequest Request;
    protected HttpWebResponse Response;
    protected Stream DataStream;

    protected int TimeoutMs;

    protected HttpStreamSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // 15000 ms, tripled to 45000 ms on a slow connection, and used as both the response
        // timeout and the read/write timeout.
        TimeoutMs = 15000;
        if (IsSlowConnection())
        {
            TimeoutMs *= 3;
        }
    }

    protected override bool OpenStream()
    {
        try
        {
            Logger.Info("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
            Request = (HttpWebRequest)WebRequest.Create(ContentBase);
            Request.Method = "GET";
            Request.UserAgent = QueryStringBuilder.UserAgent;
            Request.Timeout = TimeoutMs;
            Request.ReadWriteTimeout = TimeoutMs;
            // With Proxy set to null the request goes straight to the camera instead of through
            // the system proxy.
            if (QueryStringBuilder.IsProxyDisabled())
            {
                Request.Proxy = null;
            }
            Response = (HttpWebResponse)Request.GetResponse();
            DataStream = Response.GetResponseStream();
            return true;
        }
        catch (Exception ex)
        {
            // The 401 check is made on the message text, so only failures whose message includes
            // "401" fall through to the authenticated attempts.
            if (!ex.Message.Contains("401"))
            {
                return false;
            }
        }
        try
        {
            Logger.Info("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
            Request = (HttpWebRequest)WebRequest.Create(ContentBase);
            Request.Method = "GET";
            Request.UserAgent = QueryStringBuilder.UserAgent;
            Request.Timeout = TimeoutMs;
            Request.ReadWriteTimeout = TimeoutMs;
            if (QueryStringBuilder.IsProxyDisabled())
            {
                Request.Proxy = null;
            }
            // The Basic header is added only when the user name or the password is non-empty; with
            // both empty, this attempt repeats the anonymous request.
            if (!string.IsNullOrEmpty(CameraCredentials.UserName) || !string.IsNullOrEmpty(CameraCredentials.Password))
            {
                string value = BasicAuthEncoder.Encode(CameraCredentials.UserName, CameraCredentials.Password);
                Request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", value));
            }
            Response = (HttpWebResponse)Request.GetResponse();
            DataStream = Response.GetResponseStream();
            return true;
        }
        catch (Exception ex2)
        {
            if (!ex2.Message.Contains("401"))
            {
                return false;
            }
        }
        try
        {
            Request = (HttpWebRequest)WebRequest.Create(ContentBase);
            Request.Method = "GET";
            Request.UserAgent = QueryStringBuilder.UserAgent;
            Request.Timeout = TimeoutMs;
            Request.ReadWriteTimeout = TimeoutMs;
            if (QueryStringBuilder.IsProxyDisabled())
            {
                Request.Proxy = null;
            }
            if (!string.IsNullOrEmpty(CameraCredentials.UserName) || !string.IsNullOrEmpty(CameraCredentials.Password))
            {
                Uri requestUri = new Uri(ContentBase);
                var credentialCache = new CredentialCache
                {
                    { new Uri(requestUri.GetLeftPart(UriPartial.Authority)), "Digest", CameraCredentials }
                };
                // The Digest exchange is left to HttpWebRequest, which answers the server's
                // challenge with these credentials.
                Request.Credentials = credentialCache;
            }
            Logger.Info("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
            Response = (HttpWebResponse)Request.GetResponse();
            DataStream = Response.GetResponseStream();
            return true;
        }
        catch (Exception ex3)
        {
            // Only this last attempt turns a 401 into an exception; the earlier ones move on to
            // the next scheme.
            if (ex3.Message.Contains("401"))
            {
                throw new UnauthorizedException();
            }
            return false;
        }
    }

    protected override void ReleaseResources()
    {
        // The request is aborted first to end any pending transfer, then the stream and the
        // response are closed; each field is nulled, so a repeated call skips what is already
        // released.
        if (Request != null)
        {
            Request.Abort();
            Request = null;
        }
        if (DataStream != null)
        {
            DataStream.Close();
            DataStream = null;
        }
        if (Response != null)
        {
            Response.Close();
            Response = null;
        }
    }
}
