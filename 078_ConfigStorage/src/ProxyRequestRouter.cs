/*
 * Routes incoming requests to processors. Non-proxy requests go to a RequestProcessorDispatcher
 * that wraps the given locator. A proxy request must be a ServerRequest, and it is handled here
 * only when this server is the proxy named in the request and the destination is a different
 * server. In that case a processor is chosen by the request's concrete type, given the stream
 * parameters and user from the context, and returned; in every other proxy case the result is
 * null.
 */
using System;
using System.IO;


using Gardalor;
using Gardalor.Common.ClientServer;

using Gardalor.Config;
using Gardalor.Logging;
using Gardalor.Services;
using Gardalor.ClientServer;
using Gardalor.Util;
using ConfigStorage.RequestProcessors;

/// <summary>
/// Фабрика обработчиков запросов с поддержкой проксирования.
/// </summary>
internal class ProxyRequestRouter : IRequestProcessorFactory
{
    private readonly IRequestProcessorFactory _requestProcessorLocator;
	private readonly IAuthorizator _authorizator;
	private readonly IConfigSynchronizer _configStorageService;
	private readonly IConfigService _serverProvidingService;

	public ProxyRequestRouter(RequestProcessorLocator requestProcessorLocator, 
		IAuthorizator authorizator,
		IConfigSynchronizer configStorageService,
		IConfigService serverProvidingService)
	{
		// All four dependencies are required; a null one fails construction.
		if (requestProcessorLocator == null)
		{
			throw new ArgumentNullException(nameof(requestProcessorLocator));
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
			throw new ArgumentNullException(nameof(authorizator));
		}

        _configStorageService = configStorageService;
		_authorizator = authorizator;
		_serverProvidingService = serverProvidingService;
		// Non-proxy and CreateProcessor requests are served through this dispatcher rather than
		// directly by the locator.
		_requestProcessorLocator = new RequestProcessorDispatcher(requestProcessorLocator);
	}

	public ChannelBase CreateProcessorForContext<T>(T request, RequestContext context) where T : RequestBase
	{
        if (!request.IsProxy)
		{
			return _requestProcessorLocator.CreateProcessorForContext(request, context);
		}
		
		var basicServerRequest = request as ServerRequest;
		if (basicServerRequest == null)
		{
			throw new RequestProcessorException("Проки запрос может быть только с использованием механизма клиент сервер Ксенорис.");
		}

		// For proxy requests the context must be a ProxyRequestParameters; any other context type
		// makes this cast throw.
		var serverClientData = (ProxyRequestParameters)context;

		return GetProxyRequestProcessor<ServerRequest>(basicServerRequest, serverClientData.GetClientData(),
			serverClientData.GetOutputStream(), serverClientData.GetSerializer(), serverClientData.GetCipher(),
			context.User, serverClientData.GetClosingChecker(), context.GetNetworkType());
	}

	public ChannelBase CreateProcessor<T>(T request) where T : RequestBase
	{
		return _requestProcessorLocator.CreateProcessor(request);
	}

    private ISpecializingRequestProcessor<ProxyServerStreamedRequest> GetProxyRequestProcessor<TRequestType>(TRequestType serverRequest, 
																											ClientData clientData,
																											Stream outputStream, 
																											IRequestSerializer serializer, 
																											IRequestCipher cipher, 
																											User user, 
																											ClosingChecker isClosing,
																											NetworkType networkType)
		where TRequestType : ServerRequest
	{
		var isThatProxyNetworkType = isThatProxyNetworkServerRequest(serverRequest);
        // Both conditions must hold: the request names this server as its proxy, and the
        // destination is judged to be a different server.
        if (serverRequest.ProxyServerId == CameraStatisticsContextFactory.GetLocalServerId()
            && isThatProxyNetworkType)
        {
            // Each proxy request builds its config readers from a fresh config read, not from a
            // shared instance.
            var commonConfigHolder = new CommonConfigHolder(_serverProvidingService.ServerConfigReader.GetConfig());
            var channelsConfigReader = new ChannelsConfigReader(commonConfigHolder);
            var multiServerConfigReader = new MultiServerConfigReader(commonConfigHolder);
            var networkSourceFactory = new AccessValidator(_authorizator,
                                                           _configStorageService,
                                                           _serverProvidingService);
            // Wraps the original request together with its URLs, channel and auth info, for the
            // chosen processor to use.
            var proxyServerStreamedRequest = new ProxyServerStreamedRequest(
                serverRequest.ServerUrls,
                serverRequest.ChannelId,
                serverRequest.AuthInfo,
                serverRequest);

            RequestProcessor<ProxyServerStreamedRequest> processor;
            // Live ProxyRequest gets a processor backed by access validation and the config
            // readers; object and command requests get processors built with no dependencies.
            if (serverRequest is ProxyRequest)
            {
                processor = new ProxyServerLiveStreamedRequestProcessor(networkSourceFactory,
                                                                        channelsConfigReader,
                                                                        multiServerConfigReader);
            }
            else if (serverRequest is MultipleObjectsRequest || serverRequest is SingleObjectRequest)
            {
                processor = new ProxyServerStreamedRequestProcessor();
						}
            else if (serverRequest is CommandRequest)
						{
                processor = new ProxyServerCommandProcessor();
						}
            else
						{
                // Other ServerRequest types are not proxied, and the null result tells the caller
                // so.
                return null;
            }
                
            // Transport parameters from the incoming context, with the wrapped request and the
            // user attached, are given to the processor before it is returned.
            var proxyProcessor = new ProxyRequestParameters(
                clientData,
                outputStream,
                serializer,
                cipher,
                isClosing,
                networkType,
                proxyServerStreamedRequest) 
						{
                User = user
						};
            ((ChannelBase)processor).SetParameters(proxyProcessor);

            return processor;
        }
			// Reached when this server is not the named proxy or the destination equals the proxy.
			return null;
		}
	
	private static bool isThatProxyNetworkServerRequest(ServerRequest request)
	{
		// When both ids are known, only the ids decide, and the result is true when they differ.
		// Otherwise the URLs decide. For example, proxy local "a", destination local "b" and an
		// empty proxy external URL give true, while matching local URLs give false.
		var sameProxyId = request.ProxyServerId != Guid.Empty && request.ServerUrls.DestinationServerId != Guid.Empty;
		if (sameProxyId)
		{
			return request.ProxyServerId != request.ServerUrls.DestinationServerId;
		}
		var proxyUrls = request.ProxyRedirectUrls;
		var destinationUrls = request.ServerUrls;

		var localUrl = proxyUrls.LocalUrl;
		var externalUrl = proxyUrls.ExternalUrl;

		// Despite the names, these flags are true when the URLs differ. An empty proxy external
		// URL counts as differing.
		var sameLocalUrl = !destinationUrls.LocalUrl.Equals(localUrl);
		var sameExternalUrls = string.IsNullOrEmpty(externalUrl) || (
			!externalUrl.Equals(destinationUrls.LocalUrl) &&
			!externalUrl.Equals(destinationUrls.ExternalUrl));
		return sameLocalUrl && sameExternalUrls;
	}
}
