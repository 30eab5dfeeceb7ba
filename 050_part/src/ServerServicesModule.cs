/*
 * Fills the registries it is given: five modules, then one DecodeRequestHandler under
 * IRequestHandler, and the ClientRequest/ClientResponse message pair.
 */
using Gardalor.Config;

class ServerServicesModule : RegistrationModule
{
    public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
    {
        registry.Register<DecodingModule>();
        registry.Register<CacheModule>();
        registry.Register<ManagersModule>();
        // The common config module is closed over CommonConfigHolder as its settings type.
        registry.Register<CommonConfigModule<CommonConfigHolder>>();
        registry.Register<AccountsModule>();
    }

    public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
    {
        registry.RegisterHandler<IRequestHandler>(new DecodeRequestHandler());
        registry.RegisterMessage<ClientRequest, ClientResponse>();
    }
}
