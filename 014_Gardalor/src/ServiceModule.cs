/// <summary>
/// Assembles the server's services in three groups: nested registration modules, contracts bound to
/// their implementing classes, and the request processors for server updates. Several classes back
/// more than one contract. ServerUpdateService serves the update contracts, ChannelAnalyserRegistry
/// the analyser ones and RealTimeChannelManager the live-channel ones.
/// </summary>
public class ServiceModule : RegistrationModule
{
	public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
	{
		registry.Register<CacheModule>();
		registry.Register<LoggingModule>();
		registry.Register<ChannelModule>();
		registry.Register<FrameModule>();
		registry.Register<ArchiveModule>();
		registry.Register<ConnectionModule>();
		registry.Register<SecurityModule>();
		registry.Register<LicensingModule>();
		registry.Register<DiagnosticsModule>();
		registry.Register<Gardalor.ConfigStorageModule>();
		registry.Register<UpdateModule>();
		registry.Register<DependencyRegistrationVisitor>();
		// The common-config module takes CommonConfigService as its type argument, the same class
		// bound below to ICommonConfigController.
		registry.Register<Gardalor.Config.CommonConfigModule<CommonConfigService>>();
	}

	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<IFlagHolder, FlagHolder>();
		// ServerUpdateService is bound to three contracts here: the frame channel key, the
		// update-info source and the update controller.
		registry.Register<FrameChannelKey, ServerUpdateService>();
		registry.Register<Gardalor.ServerUpdate.IUpdateInfoSource, ServerUpdateService>();
		registry.Register<Gardalor.ServerUpdate.ServerUpdateController, ServerUpdateService>();
		registry.Register<ArchiveInfoSender, RtChannelsSynchronizer>();
		// ChannelAnalyserRegistry backs both the analyser host and the analyser list, as
		// RealTimeChannelManager backs both the provider and the controller of live channels.
		registry.Register<IAnalyserHost, ChannelAnalyserRegistry>();
		registry.Register<IChannelAnalysers, ChannelAnalyserRegistry>();
		registry.Register<ServerStateHolder, ServerStateManager>();
		registry.Register<Gardalor.Config.IServerReserving, ReservingService>();
		registry.Register<Gardalor.RealTimeFrameProviding.IRtChannelsProvider, RealTimeChannelManager>();
		registry.Register<Gardalor.RealTimeFrameProviding.IRtChannelsController, RealTimeChannelManager>();
		// The Client API's channels (REST "/api/channels": a channel's description and its live status), over the live channels.
		registry.Register<Gardalor.Rest.IRestResourcesResolver, ChannelRestResourceResolver>();
		registry.Register<Gardalor.Config.ICommonConfigController, CommonConfigService>();
		// LicensedReservingService is bound to ILicenseAware, apart from ReservingService, which
		// serves IServerReserving.
		registry.Register<ILicenseAware, LicensedReservingService>();
	}

	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<Gardalor.ClientServer.ServerUpdate.PushServerUpdatePacketRequestProcessor>();
		// A revert to the previous server, asked by a user who may configure (ServerUpdateService runs it).
		registry.Register<Gardalor.ClientServer.ServerUpdate.RunServerRevertRequestProcessor>();
	}
}
