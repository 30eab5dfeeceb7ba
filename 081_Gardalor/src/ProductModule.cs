/*
 * Handles "hls" requests by turning the local endpoint into a gateway server URL and either
 * redirecting the client there or fetching that URL and relaying the reply. OnSetContext runs
 * first and stores the gateway flags, server address and redirect address in fields that
 * ProcessRequest later reads. Any error text left in ErrorMessage is written as an error response
 * once proxying has finished. The proxy path reads the whole upstream body into memory and then
 * copies it to the client with the upstream headers. A second processor serves a fixed
 * cross-domain access policy XML document.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

/// <summary>
/// Associates the request name "hls" with this processor type.
/// </summary>
[RawRequestProcessorRegInfo(RequestName = "hls", RequestProcessorType = typeof(HlsProxyRequestProcessor))]
class HlsProxyRequestProcessor : RequestProcessorBase
{
    readonly HlsServerProvider _provider;
    private readonly ServerSettings _serverSettings;
    /// <summary>
    /// Set by ProcessRequest's checks or by a failed upstream request; a non-empty value makes
    /// ProcessRequest's finally block send it as the error response.
    /// </summary>
    private string ErrorMessage;
    private string _redirectAddress;
    private string _serverAddress;
    private bool _gatewayForbidden;
    private bool _proxyAllowed;
    /// <summary>
    /// Read once when the type initializes, so later changes to the logging setting are not seen;
    /// only the TryLog and TryLogInfo paths check it.
    /// </summary>
    private static readonly bool IsHlsLogging = LoggerFactory.IsLoggingAllowed();
    private static readonly IMcLogger CameraLog = LoggerFactory.GetLogger("HlsWork");

    /// <summary>
    /// In milliseconds; used as both Timeout and ReadWriteTimeout of the upstream request.
    /// </summary>
    protected int RequestTimeout = 60000;

    public HlsProxyRequestProcessor(IServerSettingsCache serverSettingsCache, HlsServerProvider videoServerProvider)
    {
        _provider = videoServerProvider;
        _serverSettings = serverSettingsCache.GetCachedServerSettings();
    }

    protected override void OnSetContext()
    {
        base.OnSetContext();
        try
        {
            // With no cached server settings, the gateway is allowed and proxying is on.
            if (_serverSettings == null)
            {
                _gatewayForbidden = false;
                _proxyAllowed = true;
            }
            else
            {
                _gatewayForbidden = _serverSettings.GatewaySettings.ForbidGateway;
                _proxyAllowed = _serverSettings.GatewaySettings.ForbidProxy == false;
            }
            var localEndPoint = Context.LocalEndPoint;
            if (localEndPoint == null)
                throw new RequestProcessorException("no end point");
            var address = localEndPoint.Address;
            var dataProvider = _provider.GetSingle();
            // An IPv6 loopback endpoint is mapped to the IPv4 loopback string before asking the
            // provider for the server URL.
            var ipAdr = address.Equals(IPAddress.IPv6Loopback) ? IPAddress.Loopback.ToString() : address.ToString();
            _serverAddress = dataProvider.GetServerUrl(ipAdr);
            // The request suffix, which includes its query string, is appended to the server URL
            // to form the target address.
            _redirectAddress = _serverAddress + Context.Suffix;
        }
        catch (RequestProcessorException e)
        {
            // Swallowed after logging, so _serverAddress stays null and ProcessRequest then
            // reports "No end point".
            TryLog(e, "rpexffksdokowsdsseweas");
        }
        catch (Exception exception)
        {
            // Logged even when HLS logging is off, then rethrown.
            TryLogException(exception, "Hls proxy Ctr.");
            throw;
        }
    }

    public override void ProcessRequest()
    {
        try
        {
            TryLogInfo(
                "Source Url: {0}, LocalEndPoint {1}, Gateway Url {2}, Gateway redirect Url {3}",
                Context.Suffix, Context.LocalEndPoint,
                _serverAddress, _redirectAddress);
            try
            {
                // Checked in this order, so only the first failing condition sets the message.
                if (_gatewayForbidden)
                    ErrorMessage = "SymeZo is forbidden";
                else if (_serverAddress == null)
                    ErrorMessage = "No end point";
                else if (_redirectAddress == null)
                    ErrorMessage = "No redirect";
                if (!string.IsNullOrEmpty(ErrorMessage)) // проброс ошибки
                    return;
                if (_proxyAllowed == false)
                {
                    Redirect(_redirectAddress);
                }
                else
                {
                    AllRequestWawProxy(_redirectAddress);
                }
            }
            finally
            {
                // Runs after an early return too, and also after AllRequestWawProxy stored a
                // WebException message, so each error path ends in one error response.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    WriteErrorResponse(ErrorMessage);
                    base.ProcessRequest();
                }
            }
        }
        catch (RequestProcessorException e)
        {
            // A RequestProcessorException thrown while copying the upstream reply ends up here
            // after the finally block, so it is only logged and no error response is written.
            TryLog(e, "rpexffsseweas");
        }
    }

    private void Redirect(string cdnUrl)
    {
        TryLogInfo("All request waw redirect {0}", cdnUrl);
        Response.Redirect(_redirectAddress);
    }

    private void AllRequestWawProxy(string requestUrl)
    {
        TryLogInfo("All request waw proxy {0}", requestUrl);
        try
        {
            // The client's request body is closed unread; only a GET without a body is sent
            // upstream.
            Context.InputStream.Close();
            // The flag is joined with '&', so the target URL is expected to already carry a query
            // string.
            var redirectRequest = (HttpWebRequest) WebRequest.Create(requestUrl + @"&localrequest=true");
            try
            {
                redirectRequest.Method = @"GET";
                redirectRequest.Timeout = RequestTimeout;
                redirectRequest.ReadWriteTimeout = RequestTimeout;
                redirectRequest.SendChunked = false;
                redirectRequest.UserAgent = RequestContext.Context.UserAgent;
                // Nagle is turned off so small request packets are sent without delay, and a null
                // Proxy bypasses the system default proxy.
                redirectRequest.ServicePoint.UseNagleAlgorithm = false;
                redirectRequest.Proxy = null;
                ForwardResponse(Response, redirectRequest);
            }
            finally
            {
                TryLogInfo("req Aborted");
                // Runs whether forwarding succeeded or threw, releasing the upstream connection in
                // both cases.
                redirectRequest.Abort();
            }
        }
        catch (WebException e)
        {
            TryLog(e, "webexdksodkaoskdoa");
            // Only WebException produces an error response; IOException and HttpListenerException
            // below are only logged, and only when HLS logging is on.
            ErrorMessage = string.IsNullOrEmpty(e.Message) ? "Upstream request failed" : e.Message;
        }
        catch (IOException e)
        {
            TryLog(e, "ioexdksodkaossalsklaplspkdoa");
        }
        catch (HttpListenerException e)
        {
            TryLog(e, "helexdksodkaossalsklaplspkdoa");
        }
    }

    private static void ForwardResponse(IResponseSink response, HttpWebRequest request)
    {
        var webResponse = (HttpWebResponse) request.GetResponse();
        CopyResponseData(response, webResponse);
    }

    private static void CopyResponseData(IResponseSink response, HttpWebResponse webResponse)
    {
        var stream = webResponse.GetResponseStream();
        if (stream == null)
            throw new RequestProcessorException("Не удалось получить пересылаемый поток");
        // Also rejects a length of -1, which HttpWebResponse reports when the upstream sends no
        // Content-Length header.
        if (webResponse.ContentLength <= 0)
            throw new RequestProcessorException("No content");
        response.SendChunked = false;
        response.ContentType = webResponse.ContentType;
        foreach (var responseKey in webResponse.Headers.AllKeys)
        {
            // Headers already present on the outgoing response are kept and not overwritten by
            // upstream values.
            if (!response.Headers.AllKeys.Contains(responseKey))
                response.AddHeader(responseKey, webResponse.Headers[responseKey]);
        }
        var offset = 0;
        var responceLenght = (int) webResponse.ContentLength;
        // The whole body is held in memory so the full length can be declared before anything is
        // written.
        var buffer = new byte[responceLenght];
        var remaining = responceLenght;
        var bufSize = Math.Min(responceLenght, 51200);
        var bytesBuffer = new byte[bufSize];
        int len;
        while ((len = stream.Read(bytesBuffer, 0, bufSize)) > 0)
        {
            Buffer.BlockCopy(bytesBuffer, 0, buffer, offset, len);
            offset += len;
            remaining -= len;
            // Shrinking the read size to what is left keeps each block inside the buffer. For
            // example, with a length of 120000 the reads request 51200, 51200 and then 17600
            // bytes. After that remaining is 0, the requested count becomes 0, Read returns 0 and
            // the loop ends.
            bufSize = Math.Min(bufSize, remaining);
        }
        if (string.IsNullOrEmpty(webResponse.ContentEncoding) == false)
        {
            try
            {
                response.ContentEncoding = Encoding.GetEncoding(webResponse.ContentEncoding);
            }
            catch (ArgumentException)
            {
                // not a charset name (e.g. a compression scheme); the header itself is already forwarded
            }
        }
        // The declared upstream length is sent, not the count of bytes actually read.
        response.ContentLength64 = responceLenght;
        response.OutputStream.Write(buffer, 0, responceLenght);
    }

    private static void TryLog(Exception exception, string message, params object[] args)
    {
        if (IsHlsLogging == false)
            return;
        TryLogException(exception, message, args);
    }

    /// <summary>
    /// Logs unconditionally, unlike TryLog.
    /// </summary>
    private static void TryLogException(Exception exception, string message, params object[] args)
    {
        CameraLog.LogException(exception, GetLogString(message, args));
    }


    private static void TryLogInfo(string message, params object[] args)
    {
        if (IsHlsLogging == false)
            return;
        LogInfo(message, args);
    }

    private static void LogInfo(string message, params object[] args)
    {
        CameraLog.LogInfo(GetLogString(message, args));
    }

    private static string GetLogString(string message, params object[] args)
    {
        // Each entry starts on a new line, and the message is a string.Format pattern filled from
        // args.
        return "" + Environment.NewLine + string.Format(message, args);
    }
}

/// <summary>
/// Served without authentication or a license under the name "clientaccesspolicy.xml".
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "clientaccesspolicy.xml",
    RequestProcessorType = typeof(ClientAccessPolicyRequestProcessor))]
public class ClientAccessPolicyRequestProcessor : CrossDomainPolicyProcessor
{
    /// <summary>
    /// Silverlight-style access policy that allows requests with any headers from any http or https
    /// domain to every path under the root.
    /// </summary>
    private const string PolicyXml =
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>  \r\n" +
        "<access-policy>  \r\n" +
        "    <cross-domain-access>  \r\n" +
        "        <policy>  \r\n" +
        "            <allow-from http-request-headers=\"*\">  \r\n" +
        "                <!-- IMPORTANT! Include these lines -->\r\n" +
        "                <domain uri=\"http://*\"/>  \r\n" +
        "                <domain uri=\"https://*\"/>  \r\n" +
        "            </allow-from>  \r\n" +
        "            <grant-to>  \r\n" +
        "                <resource path=\"/\" include-subpaths=\"true\"/>  \r\n" +
        "            </grant-to>  \r\n" +
        "        </policy>  \r\n" +
        "    </cross-domain-access>  \r\n" +
        "</access-policy>";

    protected override string GetPolicyXml()
    {
        return PolicyXml;
    }
}
