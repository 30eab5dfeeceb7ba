/*
 * Shared base for raw request processors that act on one configured channel. It validates the
 * request parameters, finds the requested channel in the common config, and rejects channels that
 * are missing or disabled. It can also proxy the whole request to the server that hosts the
 * channel. ValidateChannel stores the found channel in SecChannel, and subclasses read it after a
 * successful call.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;

internal abstract class ChannelRequestProcessorBase : RawRequestProcessor
{
    #region Поля
    private readonly IPlatformServicesProvider _platformServicesProvider;
    private readonly ICommonConfigReader _serverProvidingService;
    /// <summary>
    /// Timeout in milliseconds for proxied requests; it is protected so a subclass can change it
    /// before forwarding.
    /// </summary>
    protected int requestTimeoutMs = 15000;
    #endregion

    #region Конструкторы
    public ChannelRequestProcessorBase(IPlatformServicesProvider platformServicesProvider,
        IRequestValidator requestValidator, IAuthorizator authorizator,
        ICommonConfigReader serverProvidingService, IChannelsConfigReader channelsConfigReader)
        : base(requestValidator, authorizator, channelsConfigReader)
    {
        _platformServicesProvider = platformServicesProvider;
        _serverProvidingService = serverProvidingService;
    }
    #endregion

    #region Методы
    /// <summary>
    /// Each failure path writes its own text response and returns false, so a caller only has to
    /// stop processing.
    /// </summary>
    protected override bool ValidateChannel()
    {
        try
        {
            RequestValidator.ValidateParameters(RequestParameters);
        }
        catch (ParameterParseException pex)
        {
            SendTextResponse(pex.Message);
            return false;
        }
        
        SecChannel = _serverProvidingService.GetCommonConfig().ChannelsConfig.GetChannel(GetRequestedChannelId());
        if (SecChannel == null)
        {
            SendTextResponse("Channel is not found");
            return false;
        }

        if (SecChannel.IsDisabled)
        {
            SendTextResponse("Channel is disabled. Check your configuration");
            return false;
        }

        return true;
    }

    protected bool ForwardToServerIfNeeded()
    {
        // A channel served by this server returns false so the caller handles it locally. True
        // means the proxied response has already been sent.
        if (ServerContext.HasServerChannel(GetRequestedChannelId()))
        {
            return false;
        }

        var serverConfigInfo = _serverProvidingService.GetCommonConfig().GetServerByChannel(GetRequestedChannelId());
        var url = serverConfigInfo.GetServerUrl();
        HttpProxyHelper.ProxyRequestTo(RequestContext, url, requestTimeoutMs, System.Threading.CancellationToken.None);
        return true;
    }
    #endregion
}
