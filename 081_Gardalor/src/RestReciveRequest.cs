/*
 * Forwards an incoming HttpListener request to DestinationUrl and streams the reply back to the
 * client. The outgoing URL is DestinationUrl plus the incoming raw URL plus a localrequest=true
 * query parameter, with the same method and cookies; a POST also forwards its body and content
 * headers. The reply is copied through a writer that wraps the listener's output stream, along
 * with its content type, length, charset and unrestricted headers. The read buffer for the reply
 * grows while throughput stays high. Web and IO exceptions are logged, not rethrown, so the client
 * may receive a partial reply.
 */
using System;
using System.Linq;

public class RestReciveRequest : RequestProcessorBase
{
    private readonly PlatformServicesProvider RemoteRequestor;
    private readonly string DestinationUrl;
    private readonly int TimeOut;

    /// <summary>
    /// Chunk size for copying the POST body only; the reply copy uses its own buffer.
    /// </summary>
    private const int BufferSize = 500;

    public RestReciveRequest(PlatformServicesProvider remoteRequestor, System.Net.HttpListenerContext context, string destinationUrl, int timeOut)
        : base(context, null)
    {
        RemoteRequestor = remoteRequestor;
        DestinationUrl = destinationUrl;
        TimeOut = timeOut;
    }

    public override void Process()
    {
        try
        {
            using (var stream = RemoteRequestor.GetWriterFactory().CreateWriter(HttpResponse.OutputStream, 3, 0))
            {

                // The query separator depends on the raw URL: "/a?x=1" becomes
                // "/a?x=1&localrequest=true", while "/a" becomes "/a?localrequest=true".
                var request =
                    (System.Net.HttpWebRequest)(System.Net.WebRequest.Create(new System.Uri(DestinationUrl + HttpRequestContext.RawUrl + (HttpRequestContext.RawUrl.Contains("?") ? "&" : "?") + "localrequest=true")));
                request.Method = HttpRequestContext.HttpMethod;

                // The same TimeOut value bounds both waiting for the response and each stream read
                // or write.
                request.Timeout = TimeOut;
                request.ReadWriteTimeout = TimeOut;

                request.KeepAlive = false;

                if (HttpRequestContext.Cookies.Count > 0)
                {
                    request.CookieContainer = new System.Net.CookieContainer();
                    // Incoming cookies are re-scoped to the destination URI so the container
                    // accepts them.
                    request.CookieContainer.Add(request.RequestUri, HttpRequestContext.Cookies);
                }

                // A null proxy makes the request go directly to the destination.
                request.Proxy = null;

                request.ServicePoint.UseNagleAlgorithm = false;
                if (HttpRequestContext.HttpMethod == "POST")
                {
                    // ContentLength64 is -1 when the client sent no length; the body is then sent
                    // chunked.
                    if (HttpRequestContext.ContentLength64 >= 0)
                    {
                        request.ContentLength = HttpRequestContext.ContentLength64;
                    }
                    else
                    {
                        request.SendChunked = true;
                    }
                    request.ContentType = HttpRequestContext.ContentType;
                    var buffer = new byte[BufferSize];
                    var reqStream = request.GetRequestStream();
                    using (var stream1 = HttpRequestContext.InputStream)
                    {
                        int bytesCount;
                        while ((bytesCount = stream1.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            reqStream.Write(buffer, 0, bytesCount);
                        }
                    }
                    reqStream.Close();

                }

                // Closes the client input for every method, including requests with no body.
                HttpRequestContext.InputStream.Close();
                try
                {
                    var response = (System.Net.HttpWebResponse) request.GetResponse();

                    var proxyStream = response.GetResponseStream();
                    if (proxyStream == null)
                    {
                        // No body or headers are written to the client on this path.
                        LoggerFactory.Write("Не удалось получить прокси стрим (proxyStream is null)");
                        return;
                    }

                        HttpResponse.SendChunked = true;
                        HttpResponse.ContentType = response.ContentType;

                        // A content length is copied only when the destination declared a positive
                        // one.
                        if (response.ContentLength > 0)
                        {
                            HttpResponse.ContentLength64 = response.ContentLength;
                        }
                        if (!string.IsNullOrEmpty(response.CharacterSet))
                        {
                            HttpResponse.ContentEncoding =
                                System.Text.Encoding.GetEncoding(response.CharacterSet);
                        }

                    foreach (var headerKey in response.Headers.AllKeys)
                    {
                        // Headers already on the client response and those restricted for
                        // responses are skipped, since adding them would conflict or throw.
                        if (!HttpResponse.Headers.AllKeys.Contains(headerKey) && !System.Net.WebHeaderCollection.IsRestricted(headerKey, true))
                        {
                            HttpResponse.AddHeader(headerKey, response.Headers[headerKey]);
                        }
                    }

                    var buffer = new byte[4096];
                    int count;

                    var sizeAvrg = 0d;

                    int start = Environment.TickCount;
                    // Copying stops at the end of the reply or as soon as the writer reports a
                    // failed write.
                    while ((count = proxyStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (!stream.Write(buffer, 0, count, true))
                        {
                            break;
                        }
                        // When TimeHelper.AccumTimer reports that the 5000 ms interval has passed,
                        // sizeAvrg is set to the writer's size divided by 4.
                        if (TimeHelper.AccumTimer(ref start, 5000))
                        {
                            sizeAvrg = stream.Size() / 4d;
                        }

                        // The buffer doubles only after a read fills it and sizeAvrg exceeds twice
                        // its length, and only while it is under 64 KiB. For example, with
                        // sizeAvrg 10000 and a full 4096-byte read, 8192 < 10000 gives an
                        // 8192-byte buffer; growth tops out at 65536 bytes.
                        if (buffer.Length * 2 < sizeAvrg && count == buffer.Length)
                        {
                            if (buffer.Length < 64 * 1024)
                            {
                                buffer = new byte[buffer.Length*2];
                            }
                        }
                    }
                }
                finally
                {
                    // Aborting in finally releases the destination connection whether copying
                    // finished, stopped early or threw.
                    request.Abort();
                }
            }
        }
        catch (System.Net.WebException ex)
        {
            ErrorLogger.Write(this, ex.Message);
        }
        catch (System.IO.IOException ex)
        {
            ErrorLogger.Write(this, ex.Message);
        }
    }
}
