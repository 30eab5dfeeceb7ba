using Gardalor.Config;

class ServerServicesModule : ContainerModuleBase
{
    public override void RegisterModules(ComponentRegistry registry, LoadContext context)
    {
        registry.RegisterModule<DecodingModule>();
        registry.RegisterModule<CachingModule>();
        registry.RegisterModule<ManagersModule>();
        registry.RegisterModule<CommonConfigModule<CommonConfigHolder>>();
        registry.RegisterModule<AccountsModule>();
    }

    public override void RegisterDecoders(HandlerRegistry registry, LoadContext context)
    {
        // Handler and message pairing are registered together for decode requests.
        registry.RegisterHandler<IRequestHandler>(new DecodeRequestHandler());
        // ClientResponse is registered as the reply type for ClientRequest.
        registry.RegisterMessage<ClientRequest, ClientResponse>();
    }
}
