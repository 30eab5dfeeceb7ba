/*
 * Handles "hls" requests by passing them on to a gateway server, either by redirecting the client
 * or by fetching the reply itself and copying it back. Initialize reads the gateway rules from
 * cached server settings and builds the target URL from the local endpoint, and ProcessRequest
 * then picks redirect, proxy or an error reply. Errors found before or during proxying are kept in
 * _errorMessage and sent through the base ProcessRequest in a finally block. Failures that are
 * only logged leave the reply without an error message.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;

[RawRequestProcessorRegInfo(RequestName = "hls", RequestProcessorType = typeof(HlsProxyProcessor))]
class HlsProxyProcessor : RequestProcessorBase
{
  private static readonly bool DetailedLogging = LoggerFactory.IsDetailedLoggingEnabled();
  private static readonly IMcLogger Logger = LoggerFactory.GetLogger("HlsWork");

  private readonly ServerSettings _serverSettings;
  private readonly Gardalor.Config.ConfigProviding.IServerSettingsCache _serverSettingsCache;

  private string _errorMessage;
  private string _redirectUrl;
  private string _gatewayUrl;
  private bool   _gatewayForbidden;
  private bool   _proxyEnabled;

  protected int requestTimeout = 60000;

  public HlsProxyProcessor(Gardalor.Config.ConfigProviding.IServerSettingsCache serverSettingsCache)
  {
    _serverSettingsCache = serverSettingsCache;
    // Settings are read once per processor.
    _serverSettings = serverSettingsCache.GetCachedServerSettings();
  }

  protected override void Initialize()
  {
    base.Initialize();

    try
    {
      // Without settings, gateway use is allowed and proxying is on.
      if (_serverSettings == null)
      {
        _gatewayForbidden = false;
        _proxyEnabled = true;
      }
      else
      {
        _gatewayForbidden = _serverSettings.GatewaySettings.ForbidGateway;
        _proxyEnabled = !_serverSettings.GatewaySettings.ForbidProxy;
      }

      // This exception is caught below and only logged, so _gatewayUrl stays null and
      // ProcessRequest answers "No end point".
      if (HttpRequestContext.LocalEndPoint == null)
        throw new RequestProcessorException("no end point");

      var tmpIpAddress = HttpRequestContext.LocalEndPoint.Address;

      var tmpServLocator = new GatewayAddressProvider(_serverSettingsCache);

      // An IPv6 loopback local address is looked up as the IPv4 loopback text; any other address
      // is looked up by its own text.
      var tmpLoopBackString = tmpIpAddress.Equals(IPAddress.IPv6Loopback) ? IPAddress.Loopback.ToString() : tmpIpAddress.ToString();

      _gatewayUrl = tmpServLocator.GetGatewayAddress(tmpLoopBackString);

      // The redirect target is the gateway address followed by the original path and query.
      _redirectUrl = _gatewayUrl == null ? null : _gatewayUrl + HttpRequestContext.RawUrl;
    }
    catch (RequestProcessorException ex) //it has full information
    {
      LogExceptionIfEnabled(ex, "rpexffksdokowsdsseweas");
    }
    catch (Exception ex)//it is not to be happened
    {
      LogException(ex, "Hls proxy Ctr.");
      throw;
    }
  }

  public override void ProcessRequest()
  {
    try
    {
      LogInfoIfEnabled(
        "Source Url: {0}, LocalEndPoint {1}, Gateway Url {2}, Gateway redirect Url {3}",
        new object[]
        {
          HttpRequestContext.RawUrl,
          HttpRequestContext.LocalEndPoint,
          _gatewayUrl,
          _redirectUrl
        }
      );

      try
      {
        // The checks run in this order, so a forbidden gateway is reported even when no gateway
        // address exists.
        if (_gatewayForbidden)
        {
          _errorMessage = "SymeZo is forbidden";
        }
        else if (_gatewayUrl == null)
        {
          _errorMessage = "No end point";
        }
        else if (_redirectUrl == null)
        {
          _errorMessage = "No redirect";
        }

        // Returning here still runs the finally block, which sends the error.
        if (!string.IsNullOrEmpty(_errorMessage))
          return;

        if (!_proxyEnabled)
        {
          RedirectTo(_redirectUrl); // httpListenerResponse Redirected
        }
        else
        {
          ProxyTo(_redirectUrl);
        }
      }
      finally
      {
        // This also catches a message that ProxyTo set after a WebException.
        if (!string.IsNullOrEmpty(_errorMessage))
        {
          ErrorMessage = _errorMessage;
          base.ProcessRequest();
        }
      }
    }
    catch (RequestProcessorException ex) //it has full information
    {
      // A RequestProcessorException thrown by CopyResponse ends up here and is only logged, so no
      // error reply is sent for it.
      LogExceptionIfEnabled(ex, "rpexffsseweas");
    }
  }

  private void RedirectTo(string f)
  {
    LogInfoIfEnabled("All request waw redirect {0}", new object[] { f });

    HttpResponse.Redirect(_redirectUrl);
  }
  
  private void ProxyTo(string f)
  {
    LogInfoIfEnabled("All request waw proxy {0}", new object[] { f });

    try
    {
      // The client's request body is not forwarded, so its input stream is closed first.
      HttpRequestContext.InputStream.Close(); // force inputstream close

      var tmpHttpWebRequest = WebRequest.Create(f + "&localrequest=true") as HttpWebRequest;

      try
      {
        tmpHttpWebRequest.Method = "GET";
        tmpHttpWebRequest.Timeout = requestTimeout;
        tmpHttpWebRequest.ReadWriteTimeout = 
        requestTimeout;

        // With no keep-alive, each proxied request uses its own connection.
        tmpHttpWebRequest.KeepAlive = false;
        tmpHttpWebRequest.SendChunked = false;
        tmpHttpWebRequest.UserAgent = HttpRequestContext.UserAgent;

        tmpHttpWebRequest.ServicePoint.UseNagleAlgorithm = false;
        tmpHttpWebRequest.Proxy = null;

        ForwardResponse(HttpResponse, tmpHttpWebRequest);
      }
      finally
      {
        LogInfoIfEnabled("req Aborted");
        // Abort runs after success as well, which releases the connection.
        tmpHttpWebRequest.Abort();
      }
    }
    catch (WebException ex)
    {
      // Only a WebException leaves a message for the error reply; the IO and listener errors below
      // are just logged.
      _errorMessage = ex.Message;
      LogExceptionIfEnabled(ex, "webexdksodkaoskdoa");
    }
    catch (IOException ex)
    {
      LogExceptionIfEnabled(ex, "ioexdksodkaossalsklaplspkdoa");
    }
    catch (HttpListenerException ex)
    {
      LogExceptionIfEnabled(ex, "helexdksodkaossalsklaplspkdoa");
    }
  }

  private static void ForwardResponse(HttpListenerResponse f, HttpWebRequest t)
  {
    // GetResponse throws WebException for error statuses such as 404, and ProxyTo turns that into
    // an error reply.
    var tmpHttpWebResponse = t.GetResponse() as HttpWebResponse;

    CopyResponse(f, tmpHttpWebResponse);
  }

  private static void CopyResponse(HttpListenerResponse f, HttpWebResponse t)
  {
    var tmpResponseStream = t.GetResponseStream();

    // This exception and the next one pass through ProxyTo uncaught.
    if (tmpResponseStream == null)
      throw new RequestProcessorException("Не удалось получить пересылаемый поток");

    // The body size must be known in advance, because the whole body is buffered to that length.
    if (t.ContentLength <= 0)
      throw new RequestProcessorException("No content");

    f.SendChunked = false;
    f.ContentType = t.ContentType;

    #region Add headers

    foreach (var key in t.Headers.AllKeys)
    {
      // Copies only the headers that the listener response does not already have and that are not
      // restricted for responses.
      if (!f.Headers.AllKeys.Contains(key) && !WebHeaderCollection.IsRestricted(key, true))
        f.AddHeader(key, t.Headers[key]);
    }
    #endregion

    var tmpOffset = 0;

    var tmpMax = (int)t.ContentLength;

    var tmpTotal = tmpMax;
    var tmpBytes = new byte[tmpMax];
    // Reads in pieces of at most 51200 bytes; for a 120000-byte body the pieces are 51200, 51200
    // and 17600, then tmpLen becomes 0 and the next Read returns 0, which ends the loop.
    var tmpLen = Math.Min(tmpMax, 51200);
    var tmpBuf = new byte[tmpLen];
    int tmpBytesRead;
    while ((tmpBytesRead = tmpResponseStream.Read(tmpBuf, 0, tmpLen)) > 0)
    {
      Buffer.BlockCopy(tmpBuf, 0, tmpBytes, tmpOffset, tmpBytesRead);

      tmpOffset += tmpBytesRead;
      tmpTotal -= tmpBytesRead;
      tmpLen = Math.Min(tmpLen, tmpTotal);
    }

    if (!string.IsNullOrEmpty(t.CharacterSet))
      f.ContentEncoding = Encoding.GetEncoding(t.CharacterSet);

    // Length and body are written only after the full copy, so the client receives nothing until
    // the gateway reply has been read in full.
    f.ContentLength64 = tmpMax;
    f.OutputStream.Write(tmpBytes, 0, tmpMax);
  }


  private static void LogExceptionIfEnabled(Exception f, string t, params object[] x)
  {
    if (!DetailedLogging)
      return;

    LogException(f, t, x);
  }

  private static void LogException(Exception f, string t, params object[] x)
    => Logger.LogException(f, FormatMessage(t, x));

  private static void LogInfoIfEnabled(string f, params object[] t)
  {
    if (!DetailedLogging)
      return;

    LogInfo(f, t);
  }

  private static void LogInfo(string f, params object[] t)
    => Logger.LogInfo(FormatMessage(f, t));

  /// <summary>
  /// Puts a line break first and applies string.Format, so any braces in the text are read as
  /// format placeholders.
  /// </summary>
  private static string FormatMessage(string f, params object[] t)
    => string.Concat("", Environment.NewLine, string.Format(f, t));
}
