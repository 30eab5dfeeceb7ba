/// <summary>
/// Wires this module into the host through overridden registration hooks. The core step adds a
/// configuration visitor. The main step maps each service interface to its implementation:
/// ServerConfigStorage serves three interfaces, and ConcurrencyLimiter backs the media stream
/// controller. The remote and secondary steps register and then start the module under the name
/// that ModuleConstants supplies. The handler step adds the channel and stream REST resource
/// resolvers. The video analytics connector is the one registration chosen at runtime: in cloud
/// mode the cloud connector is registered and the method returns early, otherwise the remote
/// connector is registered.
/// </summary>
public class ServiceRegistrationModule : ConfigurationVisitorBase
{
  public override void RegisterCoreServices(IContainerBuilder builder, IModuleContext context)
  {
    builder.AddVisitor<ConfigurationVisitor>();
  }

  public override void RegisterServices(IServiceRegistrar registrar, IModuleContext context)
  {
    registrar.Register<IStreamRecorder, StreamRecorder>();
    registrar.Register<IFrameSink, FrameSink>();
    registrar.Register<IServerSetupService, ServerConfigStorage>();
    registrar.Register<Gardalor.ConfigProviding.ISingleServerConfigReader, ServerConfigStorage>();
    registrar.Register<Gardalor.Config.ConfigProviding.IServerSettingsCache, ServerConfigStorage>();
    registrar.Register<ICommandProcessor, CommandProcessorRegistry>();
    registrar.Register<IArchiveQueryService, RawQueryChannelRegistry>();
    registrar.Register<CommandResponseFactory, DefaultCommandResponseFactory>();
    registrar.Register<IPlaybackController, PlaybackController>();
    registrar.Register<IMediaStreamController, ConcurrencyLimiter>();
    registrar.Register<IResponseBuilder, ResponseConstructor>();
    registrar.Register<ISessionManager, EventSubscriptionManager2>();
    registrar.Register<IEventSubscriptionService, EventSenderCommandProcessorService>();
    registrar.Register<IRemoteAnalyticsManager, RemoteAnalyticsManager>();
    registrar.Register<ICameraAnalyserFactory, CameraAnalyserFactory>();
    registrar.Register<IVideoAnalyticsEventSink, AnalyticsEventRouter>();
    registrar.Register<ICameraStatisticsService, StreamsStatisticsService>();
    if (context.IsCloudMode())
    {
      registrar.Register<IVideoAnalyticsConnector, CloudVideoAnalyticsConnector>();
      return;
    }
    registrar.Register<IVideoAnalyticsConnector, RemoteVideoAnalyticsConnector>();
  }

  public override void RegisterRemoteServices(IRegistrationContext registrationContext, IModuleContext context)
  {
    registrationContext.RegisterModule(ModuleConstants.GetModuleName());
  }

  public override void RegisterSecondaryServices(IStartupContext startupContext, IModuleContext context)
  {
    startupContext.StartModule(ModuleConstants.GetModuleName());
  }

  public override void RegisterHandlers(IHandlerRegistry handlerRegistry, IModuleContext context)
  {
    handlerRegistry.AddHandler<ChannelRestResourceResolver>();
    handlerRegistry.AddHandler<StreamRestResourceResolver>();
  }
}
