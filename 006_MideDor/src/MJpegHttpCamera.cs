/*
 * Opens an HTTP GET connection to the camera address held in auxiliaryLabel and holds the request,
 * response and response stream in protected fields for the frame-reading code. OpenStream sets the
 * timeouts, can bypass the proxy and can add Basic credentials, then blocks on GetResponse.
 * ClearSources aborts and closes all three handles and nulls them, so a later OpenStream starts
 * from nothing.
 */
using System;
using System.Net;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Aviosys.Basic;
using MideDor.DevCon.Aviosys.Basic.Parser;

#region Definition of MJpegHttpCamera
public abstract class MJpegHttpCamera : LegacyFrameProvider
{
    protected HttpWebRequest Request;
    protected HttpWebResponse m_response;
    protected Stream ResponseStream;
    protected int TimeoutMilliseconds;
    public MJpegHttpCamera(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
        : base(connectionParameters, subStreamParameters)
    {
        // 15 s for both connect and each read; three times that, 45 s, when IsNarrow holds.
        TimeoutMilliseconds = 15000;
        if (IsNarrow) { TimeoutMilliseconds *= 3; }
    }

    protected override bool OpenStream(System.Threading.CancellationToken ct)
    {
        sessionId = Guid.NewGuid();
        startTicks = 0L;
        LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);

        Request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
        Request.Method = "GET";
        Request.UserAgent = QueryStringHelper.ProductName;
        Request.Timeout = TimeoutMilliseconds;
        Request.ReadWriteTimeout = TimeoutMilliseconds;
        if (UrlQueryBuilder.DoNotUseProxy)
        {
            Request.Proxy = null;
        }
        // A header is sent when either the name or the password is non-empty, so a password with
        // an empty user name still produces one.
        if (!string.IsNullOrEmpty(credentials.UserName) ||
                !string.IsNullOrEmpty(credentials.Password))
        {
            string auth = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName,
                                                       credentials.Password);

            Request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", auth));
        }
        // GetResponse blocks for up to Timeout; a failure throws out of OpenStream, so true is
        // returned only once a response exists.
        m_response = (HttpWebResponse)Request.GetResponse();
        ResponseStream = m_response.GetResponseStream();
        return true;
    }

    protected override void ClearSources()
    {
        // Each handle is nulled after release, so a second ClearSources call finds nothing to
        // close.
        if (Request != null) { Request.Abort(); Request = null; }
        if (ResponseStream != null) { ResponseStream.Close(); ResponseStream = null; }
        if (m_response != null) { m_response.Close(); m_response = null; }
    }
}
#endregion
