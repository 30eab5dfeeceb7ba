/*
 * Plugs the messenger-bot integration into the hosting framework. The aliases above give the
 * framework's base class and registries the contract names used here. RegisterServices binds each
 * contract interface to one implementation type, and RegisterProcessors adds the command names and
 * then the request processors that handle them. RegisterModules adds nothing.
 */
using MessengerBotIntegration;
// The plug-in's base and registries are the hosting framework's (014/src/Hosting); its contracts stand under these names in 090.
using PluginBase = RegistrationModule;
using StartContext = ModuleRegistry;
using TypeRegistry = ServiceRegistry2;
using CommandRegistry = ProcessorRegistry;
using IFrameSnapshotService = IFaceImagePreparingService;
using IMessengerBotService = IServicesUrlsHolder;
using IBotServiceClientExtension = IUserService;
using CommandNames = ServiceCommandNames;

class MessengerBotPlugin : PluginBase
{
    /// <summary>
    /// Left empty, so this plug-in adds no modules and contributes only services and processors.
    /// </summary>
    public override void RegisterModules(StartContext startContext, ExecutionContext context)
    {
    }

    public override void RegisterServices(TypeRegistry registry, ExecutionContext context)
    {
        // Each Register<TContract, TImpl> call binds one contract to the implementation the
        // registry returns for it.
        registry.Register<IResponseWorker, StatusCodeMapper>();
        registry.Register<IHttpRequestSender, BotServiceClient2>();
        // BotServiceClient3 is bound both here and on the next line, so BotServiceClient and
        // IBotServiceClientExtension (the IUserService alias) both resolve to that one type.
        registry.Register<BotServiceClient, BotServiceClient3>();
        registry.Register<IBotServiceClientExtension, BotServiceClient3>();
        registry.Register<IBotConnectionFactory, MessengerRequestRouter>();
        registry.Register<ISessionControl, MessengerChannelsMonitor>();
        registry.Register<IMessengerBotConnector, MessengerBotService3>();
        registry.Register<IMessengerConfigChangeListener, MessengerBotService>();
        registry.Register<IMessengerBotService, MessengerBotService2>();
        registry.Register<IBotUserStore, BotUserService>();
        registry.Register<ISmartAssistantRequestHandler, SmartAssistantService>();
        registry.Register<ISmartAssistantClient, SmartAssistantService2>();
        registry.Register<IChannelSubscriptionService, KeepAliveManager>();
        registry.Register<IFaceClientProvider, FaceDataService>();
        registry.Register<IQueueClientProvider, QueueDataProviderFactory>();
        registry.Register<IMultiServerConfigProvider, MultiServerConfigProvider>();
        registry.Register<IFrameEventSink, FaceNotificationService>();
        registry.Register<IRealTimeFrameProvider, ChannelEventSubscriber>();
        registry.Register<IFrameSnapshotService, FrameSnapshotService>();
        // FrameSnapshotService and DecodingFrameProvider ask this server's own address of it.
        registry.Register<IDaemonService, DaemonService>();
        registry.Register<IMobilePushDeviceProvider, MobilePushDeviceProvider>();
    }

    public override void RegisterProcessors(CommandRegistry registry, ExecutionContext context)
    {
        // Registers every name returned by ServiceCommandNames.GetAll() before the processor types
        // below are added.
        registry.RegisterCommands(CommandNames.GetAll());
        registry.Register<ConnectToSmartAssistantRequestProcessor>();
        // The full namespace names this processor type explicitly.
        registry.Register<MessengerBotIntegration.SmartAssistant.RequestProcessors.ServerDiagnosticInfoRequestProcessor>();
        registry.Register<WebSocketCommandHandler>();
    }
}
