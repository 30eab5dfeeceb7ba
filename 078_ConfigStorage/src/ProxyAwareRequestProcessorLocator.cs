/*
 * Chooses the processor for an incoming request. Requests that are not proxies go to a default
 * locator. Proxy requests addressed to this server are wrapped as a ProxyServerStreamedRequest and
 * get a processor matched to the request's type. The proxy path needs the request to be a
 * ServerRequest and its parameters to be ProxyRequestParameters. The result is null when the proxy
 * request names another server, redirects to its own URL, or has a type no branch handles.
 */
using System;
using System.IO;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

internal class ProxyAwareRequestProcessorLocator : IProcessorLocator
{
  private readonly ISingleServerConfigService _serverProvidingService;
  private readonly IAuthorizator _authorizator;
  private readonly IConfigStorageService _configStorageService;
  private readonly IProcessorLocator _defaultLocator;

  public ProxyAwareRequestProcessorLocator(IRequestProcessorLocator requestProcessorLocator, IAuthorizator authorizator,
    IConfigStorageService configStorageService, ISingleServerConfigService serverProvidingService)
  {
    if (requestProcessorLocator == null)
      throw new ArgumentNullException("requestProcessorLocator");
    if (configStorageService == null)
      throw new ArgumentNullException("configStorageService");
    if (serverProvidingService == null)
      throw new ArgumentNullException("serverProvidingService");
    if (authorizator == null)
      throw new ArgumentNullException("authorizator");

    _configStorageService = configStorageService;
    _authorizator = authorizator;
    _serverProvidingService = serverProvidingService;
    // The wrapped default locator serves all non-proxy requests and every LocateDefaultProcessor
    // call.
    _defaultLocator = new DefaultRequestProcessorLocator(requestProcessorLocator);
  }

  public ClientBase LocateProcessor<TRequest>(TRequest request, IRequestParameters parameters) where TRequest : RequestBase
  {
    if (!request.IsProxy)
      return _defaultLocator.LocateProcessor(request, parameters);

    var serverRequest = request as ServerRequest;

    if (serverRequest == null)
      throw new RequestProcessorException("Проки запрос может быть только с использованием механизма клиент сервер Ортекс.");

    // This is a direct cast, so parameters of any other type throw InvalidCastException here.
    var proxyParameters = (ProxyRequestParameters)parameters;

    return CreateProxyProcessor(serverRequest, proxyParameters.GetClientData(), proxyParameters.GetStream(),
      proxyParameters.GetResponseChannel(), proxyParameters.GetSessionContext(), proxyParameters.GetProcessingOptions());
  }

  public ClientBase LocateDefaultProcessor<TRequest>(TRequest request) where TRequest : RequestBase
  {
    return _defaultLocator.LocateDefaultProcessor(request);
  }

  private ISpecializingRequestProcessor<ProxyServerStreamedRequest> CreateProxyProcessor<TRequest>(TRequest request, ClientData clientData, Stream stream,
    ResponseChannel responseChannel, SessionContext sessionContext, ProcessingOptions processingOptions) where TRequest : ServerRequest
  {
    // Example: a request whose ProxyServerId is another server's id returns null, and so does one
    // whose redirect URL equals its server URL.
    if (request.ProxyServerId != ChannelRegistry.GetCurrentServerId() ||
      request.ProxyRedirectUrl == request.ServerUrl)
      return null;

    RequestProcessor<ProxyServerStreamedRequest> processor;
    // The config and access validator are built before the request type is checked, but only the
    // live-stream branch uses them.
    var config = _serverProvidingService.ConfigProvider.GetConfig();

    var accessValidator = new RequestAccessValidator(_authorizator, _configStorageService, _serverProvidingService);
    // The wrapper keeps the original server URL, channel and credentials and holds the original
    // request.
    var proxyRequest = new ProxyServerStreamedRequest(request.ServerUrl, request.ChannelId, request.AuthInfo, request);

    // ProxyRequest is tested first and gets live-stream handling with access validation and the
    // current config. Object and command requests get processors built without arguments.
    if (request is ProxyRequest)
      processor = new ConfigStorage.RequestProcessors.ProxyServerLiveStreamedRequestProcessor(accessValidator, config);
    else if (request is MultipleObjectsRequest || request is SingleObjectRequest)
      processor = new ConfigStorage.RequestProcessors.ProxyServerStreamedRequestProcessor();
    else if (request is CommandRequest)
      processor = new ConfigStorage.RequestProcessors.ProxyServerCommandProcessor();
    else
      return null;

    // The parameters are rebuilt from the caller's values but carry the wrapper request and the
    // original credentials. The cast expects every processor chosen above to derive from
    // ClientBase.
    var proxyParameters = new ProxyRequestParameters(clientData, stream, responseChannel, sessionContext, processingOptions, request.AuthInfo, proxyRequest);
    ((ClientBase)processor).SetParameters(proxyParameters);

    return processor;
  }
}
