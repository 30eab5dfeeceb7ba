/*
 * Opens an HTTP GET stream to ContentBase for a frame provider and keeps the request, response and
 * response stream open for the provider to read. It tries three ways in order: no authorization, a
 * Basic Authorization header, then Digest credentials. Each later attempt runs only when the
 * previous one threw an exception whose message contains "401"; any other failure returns false at
 * once. Disconnect releases all three objects so that a later Connect starts fresh.
 */
using System;
using System.Net;
using System.Threading;
using System.IO;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpStreamSourceBase2 : FrameProviderBase3
{
    protected HttpWebRequest Request;
    protected HttpWebResponse response;
    protected Stream ResponseStream;
    /// <summary>
    /// Milliseconds, used for both the connect timeout and the read/write timeout; it is tripled to
    /// 45000 when UseExtendedTimeout is true.
    /// </summary>
    protected int Timeout = 15000;

    public HttpStreamSourceBase2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        if (this.UseExtendedTimeout())
            Timeout *= 3;
    }

    protected override bool Connect(CancellationToken cToken)
    {
        // Every connection attempt gets a new stream id and a zeroed frame timestamp.
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        // Установка соединения без авторизации.
        try
        {
            Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);

            Request = (HttpWebRequest)HttpWebRequest.Create(ContentBase);
            Request.Method = "GET";
            Request.UserAgent = ClientInfo.UserAgent;
            Request.Timeout = Timeout;
            Request.ReadWriteTimeout = Timeout;
            // A null Proxy sends the request straight to the host when BypassProxy is true.
            if (ClientInfo.BypassProxy())
                Request.Proxy = null;

            // This first attempt also sets ResponseStream.
            response = (HttpWebResponse)Request.GetResponse();
            ResponseStream = response.GetResponseStream();
            return true;
        }
        catch (Exception ex)
        {
            // An error response is closed so its connection is released before the next attempt.
            if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Close();
            // Only an authorization challenge leads on to the Basic attempt.
            if (!ex.Message.Contains("401"))
                return false;
        }

        // Установка соединения через Basic-авторизацию.
        try
        {
            Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);

            Request = (HttpWebRequest)HttpWebRequest.Create(ContentBase);
            Request.Method = "GET";
            Request.UserAgent = ClientInfo.UserAgent;
            Request.Timeout = Timeout;
            Request.ReadWriteTimeout = Timeout;
            if (ClientInfo.BypassProxy())
                Request.Proxy = null;

            // If both the user name and the password are empty, no header is added and this
            // attempt repeats the anonymous one.
            if (!string.IsNullOrEmpty(Credentials2.UserName) || !string.IsNullOrEmpty(Credentials2.Password))
            {
                string ci = AuthenticationHelper.ComputeBasicAuthToken(Credentials2.UserName, Credentials2.Password);
                Request.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", ci));
            }
            response = (HttpWebResponse)Request.GetResponse();
            ResponseStream = response.GetResponseStream();
            return true;
        }
        catch (Exception ex)
        {
            if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Close();
            if (!ex.Message.Contains("401"))
                return false;
        }

        // Установка соединения через Digest-авторизацию.
        try
        {
            Request = (HttpWebRequest)HttpWebRequest.Create(ContentBase);
            Request.Method = "GET";
            Request.UserAgent = ClientInfo.UserAgent;
            Request.Timeout = Timeout;
            Request.ReadWriteTimeout = Timeout;
            if (ClientInfo.BypassProxy())
                Request.Proxy = null;


            if (!string.IsNullOrEmpty(Credentials2.UserName) || !string.IsNullOrEmpty(Credentials2.Password))
            {
                // The Digest credential is registered for the scheme, host and port of ContentBase
                // only, so it answers a Digest challenge for any path on that server.
                Uri uri = new Uri(ContentBase);
                CredentialCache credentialCache = new CredentialCache();
                credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", Credentials2);
                Request.Credentials = credentialCache;
            }

            Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);

            response = (HttpWebResponse)Request.GetResponse();
            ResponseStream = response.GetResponseStream();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    protected override void Disconnect()
    {
        // Each object is set to null after release, so calling Disconnect twice, or before
        // Connect, does nothing further.
        if (Request != null)
        {
            Request.Abort();
            Request = null;
        }

        if (ResponseStream != null)
        {
            ResponseStream.Close();
            ResponseStream = null;
        }

        if (response != null)
        {
            response.Close();
            response = null;
        }
    }

}
