/*
 * Builds and sends one HTTP request to a bot service address and hands back the raw
 * HttpWebResponse for the caller to read and dispose. Each call reads the common config afresh and
 * creates the proxy from its bot service settings, adds a Basic Authorization header when
 * credentials are given, and writes a UTF-8 JSON body when needed. A malformed address is logged
 * and yields null. Other web errors are logged and return the error response carried by the
 * exception.
 */
using Gardalor;
using Gardalor.Client;
using Gardalor.Config;
using Gardalor.MessengerBotIntegrationDTO;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using JsonSerializer = ResponseSerializer;

class BotServiceClient2 : IService, IHttpRequestSender
{
    private readonly ICommonConfigReader _commonConfigReader;
    private readonly ProxyFactory _proxyFactory;
    private readonly IMcLogger _logger = LoggerFactory.GetLogger("RequestExecuter");

    public BotServiceClient2(
      ICommonConfigReader commonConfigReader,
      ProxyFactory proxyFactory)
    {
        this._commonConfigReader = commonConfigReader;
        this._proxyFactory = proxyFactory;
    }

    public async Task<HttpWebResponse> SendRequestAsync(
      string uri,
      string method,
      AccountCredential accountCredential,
      object data)
    {
        try
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.Method = method;
            httpWebRequest.SendChunked = false;
            httpWebRequest.UserAgent = "Gardalor/1.0";
            // Config is read on every call, so changed proxy settings apply from the next request
            // on.
            var botServiceSettings = _commonConfigReader.GetCommonConfig().BotServiceSettings;
            httpWebRequest.Proxy = _proxyFactory.CreateProxy(botServiceSettings.ProxySettings);

            if (accountCredential != null)
                httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, "Basic " + BasicAuthEncoder.EncodeBasic(accountCredential.UserName, accountCredential.PasswordHash));

            // A POST always gets a JSON body, serialized from data even when data is null. Other
            // methods get a body only when data is given.
            if (data != null || method.Equals("POST", StringComparison.InvariantCultureIgnoreCase))
            {
                httpWebRequest.ContentType = "application/json";
                string requestData = JsonSerializer.Serialize(data);

                using (Stream s = await httpWebRequest.GetRequestStreamAsync())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(requestData);
                    await s.WriteAsync(bytes, 0, bytes.Length);
                    await s.FlushAsync();
                }
            }

            // A non-success status code makes GetResponseAsync throw a WebException, which the
            // handler below turns into a returned response.
            return (HttpWebResponse)await httpWebRequest.GetResponseAsync();
        }
        catch (UriFormatException ex)
        {
            this._logger.LogException((Exception)ex, string.Format("Invalid bot service request address {0}", (object)uri));
            return null;
        }
        catch (WebException ex)
        {
            this._logger.LogException((Exception)ex, string.Format("Error while execute bot service request {0}", (object)uri));
            // ex.Response is null when no response arrived, for example on a connection failure,
            // so the caller can receive null here as well.
            return (HttpWebResponse)ex.Response;
        }
    }
}
