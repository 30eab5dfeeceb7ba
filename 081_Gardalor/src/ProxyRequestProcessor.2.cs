/*
 * Forwards the current request to a target server as a GET and relays the reply through a socket
 * writer. Cookies, content type, positive length, charset and any headers not already set are
 * copied from the remote response. The body streams through a buffer that starts at 4096 bytes and
 * can double up to 65536 when the writer reports slow provision. Web and IO errors are logged at
 * debug level and end the request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public class ProxyRequestProcessor : RequestProcessorBase
{
    private readonly string _targetUrl;
    private readonly int _timeout;
    private const int BufferLengthUnit = 500;

    public ProxyRequestProcessor(HttpListenerContext context, string targetUrl, int timeout) : base(context, null)
    {
        _targetUrl = targetUrl;
        _timeout = timeout;
    }

    public override void Process()
    {
        try
        {
            _rawRequest.InputStream.Close();
            using (var threadSocket = ChannelDirectory.GetInstance().GetSocketWriterFactory().CreateWriter(HttpResponse.OutputStream, 3, 0))
            {
                HttpWebRequest webRequest =
                    (HttpWebRequest)
                        WebRequest.Create($"{_targetUrl}{_rawRequest.RawUrl}&localrequest=true");
                webRequest.Method = "GET";
                // The same millisecond timeout covers getting the response and each stream read.
                webRequest.Timeout = _timeout;
                webRequest.ReadWriteTimeout = _timeout;
                webRequest.KeepAlive = false;

                if (_rawRequest.Cookies.Count > 0)
                {
                    webRequest.CookieContainer = new CookieContainer();
                    webRequest.CookieContainer.Add(webRequest.RequestUri, _rawRequest.Cookies);
                }

                if (ChannelDirectory.BypassProxy)
                {
                    webRequest.Proxy = null;
                }

                // отключаем алгоритм Nagle
                webRequest.ServicePoint.UseNagleAlgorithm = false;

                try
                {
                    HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                    var proxyStream = webResponse.GetResponseStream();
                    if (proxyStream == null)
                    {
                        AppLog.Debug("Не удалось получить прокси стрим (proxyStream is null)");
                        return;
                    }

                    HttpResponse.SendChunked = true;
                    HttpResponse.ContentType = webResponse.ContentType;
                    // Copied only when positive, since an unknown remote length is reported as -1.
                    if (webResponse.ContentLength > 0)
                    {
                        HttpResponse.ContentLength64 = webResponse.ContentLength;
                    }

                    if (!string.IsNullOrEmpty(webResponse.CharacterSet))
                    {
                        HttpResponse.ContentEncoding = Encoding.GetEncoding(webResponse.CharacterSet);
                    }

                    foreach (var name in webResponse.Headers.AllKeys)
                    {
                        // Headers already set locally are kept; only new names are copied.
                        if (!HttpResponse.Headers.AllKeys.Contains(name))
                        {
                            HttpResponse.AddHeader(name, webResponse.Headers[name]);
                        }
                    }

                    var buffer = new byte[4096];

                    double avgBufferProvisionTime = 0;
                    int lastTimeStamp = Environment.TickCount;
                    int actualBufferLength;
                    while ((actualBufferLength = proxyStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (!threadSocket.Write(buffer, 0, actualBufferLength, true))
                        {
                            break;
                        }

                        if (ChannelDirectory.IsTimeElapsed(ref lastTimeStamp, 5000))
                        {
                            // Every 5000 ms the writer's average provision time is sampled and
                            // divided by 4.
                            avgBufferProvisionTime = threadSocket.GetAvgFrameProvisionTime()/4;
                        }
                        // Grows only after a full read: at 4096 with an average of 10000, 8192 <
                        // 10000 doubles the buffer to 8192. Growth stops at 65536.
                        if (buffer.Length * 2 < avgBufferProvisionTime && actualBufferLength == buffer.Length && buffer.Length < 65536)
                        {
                            buffer = new byte[buffer.Length * 2];
                        }
                    }
                }
                finally
                {
                    // Runs on every exit, including the early return and a failed write, releasing
                    // the remote connection.
                    webRequest.Abort();
                }
            }
        }
        catch (WebException ex)
        {
            ErrorReporter.Debug(this, ex.Message);
        }
        catch (IOException ex)
        {
            ErrorReporter.Debug(this, ex.Message);
        }
    }
}
