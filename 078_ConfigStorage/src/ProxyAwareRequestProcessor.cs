/*
 * Wraps another IRequestProcessorLocator and intercepts requests flagged as proxy requests.
 * Non-proxy requests, direct calls, Start and Stop go straight to the wrapped locator. A proxy
 * request gets a proxy processor only when it names this server as proxy and its redirect URL
 * differs from its server URL. The processor type follows the request type, and it receives fresh
 * parameters that carry the original connection data and a ProxyServerStreamedRequest. In every
 * other case null is returned.
 */
using System;

using Gardalor;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.Config;

using ConfigStorage.RequestProcessors;


internal class ProxyAwareRequestProcessor : IRequestProcessorLocator
{
    private readonly IServiceInitializer _configStorageService;
    private readonly IConfigServiceHost _serverProvidingService;
    private readonly Gardalor.Config.IAuthorizator _authorizator;

    // реализация, которую декорируем
    private readonly IRequestProcessorLocator _innerProcessor;

    public ProxyAwareRequestProcessor(
        IRequestProcessorLocator requestProcessorLocator,
        Gardalor.Config.IAuthorizator authorizator,
        IServiceInitializer configStorageService,
        IConfigServiceHost serverProvidingService)
    {
        // All four dependencies are required; a null argument fails construction at once rather
        // than on the first request.
        if (requestProcessorLocator == null)
        {
            throw new ArgumentNullException("requestProcessorLocator");
        }

        if (configStorageService == null)
        {
            throw new ArgumentNullException("configStorageService");
        }

        if (serverProvidingService == null)
        {
            throw new ArgumentNullException("serverProvidingService");
        }

        if (authorizator == null)
        {
            throw new ArgumentNullException("authorizator");
        }

        if (authorizator == null)
        {
            throw new ArgumentNullException("authorizator");
        }

        _configStorageService = configStorageService;
        _authorizator = authorizator;
        _serverProvidingService = serverProvidingService;
        _innerProcessor = requestProcessorLocator;
    }

    // если подходит проксирующий процессор - возвращаем его
    // иначе берем настоящий процессор
    public IServerRequestProcessor ProcessRequest<T>(T request, IRequestParameters parameters) where T : ServerRequest
    {
        if (!request.IsProxy)
        {
            // Non-proxy requests are handed to the wrapped locator without the parameters.
            return _innerProcessor.ProcessRequestDirect(request);
        }

        ServerRequest serverRequest = (object)request as ServerRequest;

        if (serverRequest == null)
        {
            throw new RequestProcessorException("Проки запрос может быть только с использованием механизма клиент сервер Jalmevio.");
        }

        // Assumes the concrete RequestParameters type; any other IRequestParameters implementation
        // throws InvalidCastException here.
        RequestParameters requestParameters = (RequestParameters)parameters;

        return CreateProxyProcessor(serverRequest,
            requestParameters.GetClientData(),
            requestParameters.GetStream(),
            requestParameters.GetResponseWriter(),
            requestParameters.GetOptions(),
            requestParameters.GetAuthorizationContext());
    }

    public IServerRequestProcessor ProcessRequestDirect<T>(T request) where T : ServerRequest
    {
        // наш внутренний процессор
        return _innerProcessor.ProcessRequestDirect(request);
    }

    // the decorated locator serves the server's ports
    public void Start(params string[] prefixes)
    {
        _innerProcessor.Start(prefixes);
    }

    public void Stop()
    {
        _innerProcessor.Stop();
    }

    private IServerRequestProcessor CreateProxyProcessor<T>(
        T request,
        ClientConnection clientData,
        System.IO.Stream stream,
        IResponseWriter responseWriter,
        IRequestOptions options,
        IAuthorizationContext authorizationContext) where T : ServerRequest
    {
        // Example: a request whose ProxyServerId equals this server's id and whose
        // ProxyRedirectUrl differs from ServerUrl gets a processor. If either test fails, control
        // falls through to return null.
        if (request.ProxyServerId == _serverProvidingService.SingleServerConfigReader.TryGetServerId())
        {
            if (request.ProxyRedirectUrl != request.ServerUrl)
            {
                IConfigServiceHost host = _serverProvidingService;

                var cdp = host.ConfigStorageService;

                // A fresh config snapshot is read per proxy request, so the channel and
                // multi-server readers built from it reflect the config stored at this moment.
                // Only the live-stream processor uses them.
                var config = cdp.GetConfig();

                var cr = new CommonConfigHolder(config);
                var cfr = new ChannelsConfigReader(cr);
                var msr = new MultiServerConfigReader(cr);

                RequestAccessValidator h = new RequestAccessValidator(_authorizator, _configStorageService,
                    _serverProvidingService);

                ProxyServerStreamedRequest proxyServerReq = new ProxyServerStreamedRequest(request.ServerUrls,
                    request.ChannelId, request.AuthInfo, request);

                IServerRequestProcessor proc;
                // ProxyRequest is tested first, so a request type that would match more than one
                // branch gets the live-stream processor.
                if (request is ProxyRequest)
                {
                    proc = new ProxyServerLiveStreamedRequestProcessor(h, cfr, msr);
                }
                else if (request is MultipleObjectsRequest || request is SingleObjectRequest)
                {
                    proc = new ProxyServerStreamedRequestProcessor();
                }
                else if (request is CommandRequest)
                {
                    proc = new ProxyServerCommandProcessor();
                }
                else
                {
                    // нельзя проксировать запросы иного типа
                    return null;
                }

                // Reuses the connection, stream, writer, options and authorization context of the
                // incoming call but substitutes proxyServerReq for the original request. The
                // processor then gets these through a cast to ChannelHandle, so each of the three
                // processor types must derive from it or the cast throws.
                RequestParameters pr = new RequestParameters(clientData, stream, responseWriter, options, authorizationContext,
                    request.AuthInfo, proxyServerReq);

                // задаем параметры
                ((ChannelHandle)proc).SetParameters(pr);

                return proc;
            }
        }

        // Also reached when the request names a different server as proxy or its redirect URL
        // equals its server URL.
        return null;
    }
}
