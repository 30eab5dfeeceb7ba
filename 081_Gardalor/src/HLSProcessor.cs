/*
 * Handles "hls" requests by passing them on to a gateway. OnInitialize builds the gateway base URL
 * from the request's local endpoint, and the forwarding URL is that base plus the raw request URL.
 * ProcessRequest then either redirects the client there or proxies a GET and copies the upstream
 * headers and fully buffered body back. Failure reasons go into _Rezult, and the finally block
 * passes them to the base class as Error. Trace and info logging happen only when log writing is
 * enabled.
 */
using System;
using System.Linq;
using System.Net;
using Gardalor.ClientServer.RawProcessors;
using System.Text;
using System.IO;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

[RawRequestProcessorRegInfo(RequestName = "hls", RequestProcessorType = typeof(HLSProcessor))]
class HLSProcessor : RequestProcessorBase {
    private string _Rezult;
    private string _RedirectUrl;
    private string _LocalAddress;
    private bool _IsGatewayForbidden;                            //флаг отключения работы Макроскоп Шлюза - настраивется на сервере
    private bool _UseRedidect;
    /// <summary>
    /// 60 * 1 * 1000 = 60000 ms, so one minute serves as both the connect and the read/write
    /// timeout.
    /// </summary>
    protected int TimeoutMilliseconds = 60*1*1000;

    public HLSProcessor() {
    }

    /// <summary>
    /// Read once per type load. ProcessExceptionTrace and LogInfo check it, but LogException always
    /// writes.
    /// </summary>
    private static readonly bool MacroscopLogWriting = AppLog.IsLogWritingEnabled();
    private static readonly IMcLogger Logger = AppLog.GetLogger("HlsWork");

    protected override void OnInitialize() {
        base.OnInitialize();
        try {
            _IsGatewayForbidden = !ChannelDirectory.GatewayEnabled;
            _UseRedidect = ChannelDirectory.GatewayRedirect;

            // This exception is caught below and only traced, so _LocalAddress and _RedirectUrl
            // stay null and ProcessRequest answers "No end point".
            if (Request.LocalEndPoint == null) {
                throw new RequestProcessorException("no end point");
            }
            var localAddress = Request.LocalEndPoint.Address;

            var rtSettings = GatewayLocatorFactory.Create();

            var url = localAddress.Equals(IPAddress.IPv6Loopback) ? IPAddress.Loopback.ToString() : localAddress.ToString();
            _LocalAddress = rtSettings.GetUrlBase(url);
            _RedirectUrl = _LocalAddress + Request.RawUrl;
        } catch (RequestProcessorException exp) {
            ProcessExceptionTrace(exp, "rpexffksdokowsdsseweas");
        } catch (Exception exp) {
            // Unlike the missing-endpoint case, any other failure is always logged and then
            // rethrown.
            LogException(exp, "Hls proxy Ctr.");
            throw;
        }
    }

    public override void ProcessRequest() {
        try {
            LogInfo("Source Url: {0}, LocalEndPoint {1}, Gateway Url {2}, Gateway redirect Url {3}", Request.RawUrl, Request.LocalEndPoint, _LocalAddress, _RedirectUrl);
            try {
                // The first matching reason wins. Returning from inside the try still runs the
                // finally block, which turns _Rezult into the error response.
                if (_IsGatewayForbidden) {
                    _Rezult = "SymeZo is forbidden";
                } else if (_LocalAddress == null) {
                    _Rezult = "No end point";
                } else if (_RedirectUrl == null) {
                    _Rezult = "No redirect";
                }
                if (!String.IsNullOrEmpty(_Rezult)) {
                    return;
                }
                if (_UseRedidect) {
                    noProxyRequest(_RedirectUrl);
                } else {
                    amProxyRequest(_RedirectUrl);
                }
            } finally {
                // When forwarding ends in an exception, _Rezult is still empty, so no error
                // response is sent here. For example, the "No content" RequestProcessorException
                // from HandleResult reaches the outer catch and is only traced.
                if (!String.IsNullOrEmpty(_Rezult)) {
                    Error = _Rezult;
                    base.ProcessRequest();
                }
            }
        } catch (RequestProcessorException exp) {
            ProcessExceptionTrace(exp, "rpexffsseweas");
        }
    }

    private void noProxyRequest(String url) {
        LogInfo("All request waw redirect {0}", url);
        HttpResponse.Redirect(_RedirectUrl);
    }

    private void amProxyRequest(String url) {
        LogInfo("All request waw proxy {0}", url);
        try {
            // The forwarded request is a bodyless GET, so the client's input is not needed.
            Request.InputStream.Close();
            // The flag is appended with '&', so the raw URL is expected to already carry a query
            // string.
            var newRequest = (HttpWebRequest)WebRequest.Create(url + "&localrequest=true");
            try {
                newRequest.Method = "GET";
                newRequest.Timeout = TimeoutMilliseconds;
                newRequest.ReadWriteTimeout = TimeoutMilliseconds;
                newRequest.KeepAlive = false;
                newRequest.SendChunked = false;
                newRequest.UserAgent = Context.Request.UserAgent;
                newRequest.ServicePoint.UseNagleAlgorithm = false;
                // An empty-proxy setting bypasses any proxy. Otherwise the default proxy gets the
                // process's default credentials.
                if (ChannelDirectory.UseEmptyWebProxy) {
                    newRequest.Proxy = null;
                } else {
                    newRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                GetResponseStreamAndSendItbackToOutput(HttpResponse, newRequest);
            } finally {
                LogInfo("req Aborted");
                // Abort runs after success as well as failure, and it releases the upstream
                // connection once the body has been copied.
                newRequest.Abort();
            }
        } catch (System.Net.WebException exp) {
            ProcessExceptionTrace(exp, "webexdksodkaoskdoa");  //редирект прогроммы 
        } catch (System.IO.IOException exp) {
            ProcessExceptionTrace(exp, "ioexdksodkaossalsklaplspkdoa");  //редирект прогроммы 
        } catch (System.Net.HttpListenerException exp) {
            ProcessExceptionTrace(exp, "helexdksodkaossalsklaplspkdoa");  //редирект прогроммы 
        }
    }

    private static void GetResponseStreamAndSendItbackToOutput(HttpListenerResponse localResponce, HttpWebRequest httpWebReq) {
        var res = (HttpWebResponse)httpWebReq.GetResponse();
        HandleResult(localResponce, res);
    }

    private static void HandleResult(HttpListenerResponse localResponce, HttpWebResponse res) {
        var sourceStream = res.GetResponseStream();
        if (sourceStream == null) {
            throw new RequestProcessorException("Не удалось получить пересылаемый поток");
        }
        // This also rejects -1, which is reported when the upstream omits Content-Length, so only
        // responses with a positive declared length are relayed.
        if (res.ContentLength <= 0) {
            throw new RequestProcessorException("No content");
        }
        localResponce.SendChunked = false;
        localResponce.ContentType = res.ContentType;

        // A header already present on the local response keeps its local value.
        foreach (var h in res.Headers.AllKeys) {
            if (!localResponce.Headers.AllKeys.Contains(h)) {
                localResponce.AddHeader(h, res.Headers[h]);
            }
        }

        // The whole body is buffered in contbuff before anything is written. Each read asks for at
        // most min(remaining, 51200) bytes. For a length of 120000, reads of 51200 and 51200 leave
        // 17600, the next read asks for 17600, and the one after that asks for 0, which returns 0
        // and ends the loop.
        var readLength = 0;
        var contLenght = (int)res.ContentLength;
        var contbuff = new byte[contLenght];

        var blockBufferLength = contLenght;
        var maxBufferSize = Math.Min(contLenght, 51200);
        var buffer = new byte[maxBufferSize];

        int br;
        while ((br = sourceStream.Read(buffer, 0, maxBufferSize)) > 0) {
            Buffer.BlockCopy(buffer, 0, contbuff, readLength, br);
            readLength += br;
            blockBufferLength -= br;

            maxBufferSize = Math.Min(maxBufferSize, blockBufferLength);
        }
        if (!String.IsNullOrEmpty(res.CharacterSet)) {
            localResponce.ContentEncoding = System.Text.Encoding.GetEncoding(res.CharacterSet);
        }
        // The length is set before writing because chunked sending is off.
        localResponce.ContentLength64 = contLenght;
        localResponce.OutputStream.Write(contbuff, 0, contLenght);
    }

    private static void ProcessExceptionTrace(Exception e, String pointName, params Object[] t) {
        if (MacroscopLogWriting == false) {
            return;
        }
        LogException(e, pointName, t);
    }

    private static void LogException(Exception e, String pointName, params Object[] t) {
        Logger.LogException(e, MessageString(pointName, t));
    }

    private static void LogInfo(String pointName, params Object[] t) {
        if (MacroscopLogWriting == false) {
            return;
        }
        Logger.LogInfo(MessageString(pointName, t));
    }

    private static String MessageString(String pointName, params Object[] t) {
        // The leading newline starts every logged message on its own line. pointName is used as a
        // composite format string, so a literal brace in it must be doubled.
        return String.Concat("", Environment.NewLine, String.Format(pointName, t));
    }
}
