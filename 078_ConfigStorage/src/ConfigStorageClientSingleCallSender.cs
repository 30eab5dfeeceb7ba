using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.ClientServer;

/// <summary>
/// Passes one REST request on to the server that keeps the configuration (its method, path with the query as the
/// processor left it, headers and body) and writes that server's answer back as this request's answer.
/// </summary>
internal class ConfigStorageClientSingleCallSender
{
    /// <summary>How long the other server has to answer (a value chosen).</summary>
    private const int TimeoutMs = 30000;

    private readonly ApiRequestContext _requestContext;

    public ConfigStorageClientSingleCallSender(ApiRequestContext requestContext)
    {
        _requestContext = requestContext;
    }

    /// <summary>False when the server could not be reached (or its location is no HTTP address).</summary>
    public Task<bool> ProxyRestRequest(ServerUrls serverUrls)
    {
        return Task.Run(() =>
        {
            Uri url;
            if (!Uri.TryCreate((serverUrls.LocalUrl ?? string.Empty).TrimEnd('/') + _requestContext.Request.PathAndQuery, UriKind.Absolute, out url)
                || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
                return false;
            try
            {
                HttpProxyHelper.ProxyRequestTo(_requestContext.Context, url.ToString(), TimeoutMs, CancellationToken.None);
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        });
    }
}
