using ConfigStorage.RequestProcessors.Reader;
using ConfigStorage.RequestProcessors.Server;
using ConfigStorage.RequestProcessors.Storage;
using ConfigStorage.RequestProcessors.Writer;
using Gardalor.ConfigProviding;

namespace Gardalor
{
	/// <summary>
	/// The configuration store's part of the server: the store's service (IConfigSynchronizer, set up over the
	/// store's files by SynchronizeServerConfig), the build's description it reads, and the binary requests the
	/// store answers (the configuration's readers and writers pass a request on to the store's own server when this
	/// server is not the store: IStorageService, StorageAccessService over the storage's location this server keeps),
	/// and the configuration's REST API (/configure/...).
	/// </summary>
	public class ConfigStorageModule : RegistrationModule
	{
		public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
		{
			registry.Register<ConnectionSettings, ConnectionSettings>();
			registry.Register<IConfigSynchronizer, VideowallService>();
			registry.Register<IStorageService, StorageAccessService>();
			registry.Register<IConfigServiceHost, ServerConfigService>();
			registry.Register<IServiceInitializer, ConfigStorageServiceInitializer>();
			registry.Register<IPlatformServicesProvider, PlatformServicesProvider>();
			registry.Register<Gardalor.Frozen.ConfigStorage.IPluginConfigDataService, PluginConfigStorage>();
			registry.Register<IServerConfigProviderSource, ConfigStoragePlugin>();
			// The videowall and monitoring are features the licence gives; until a licence says so they are left out.
			registry.RegisterInstance(new DisabledFeaturesInfo(true, true));
			registry.Register<DisabledFeaturesInfoProvider, DisabledFeaturesInfoProvider>();
			// The channel commands of the raw "command"/"cmd" requests (ExternalCommandInjectConfigurator's bindings).
			registry.RegisterInstance<CommandContext>(new ChannelCommandService(ErrorLogger.GetLogger("ExternalCommands")));
			registry.Register<IVideoServerBehaviour, VideoserverBehaviour>();
			// The Client API's cameras (/api/cameras/{id}: a camera's analytics settings for the clients).
			registry.Register<Gardalor.Rest.IRestResourcesResolver, CameraResourceResolver>();
			registry.Register<Gardalor.ClientServer.SelfDiagnostics.ISelfDiagnostics, SelfDiagnostics2>();
			registry.Register<ISingleUserConfigHashService, SingleUserConfigHashProvider>();
		}

		public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
		{
			registry.Register<GetStorageDateTimeLabelRequestProcessor>();
			registry.Register<SaveServerLicenseToStorageRequestProcessor>();
			registry.Register<SaveClientsInfoToStorageRequestProcessor>();
			registry.Register<SaveServerPortRequestProcessor>();
			registry.Register<GetFullZippedConfigRequestProcessor>();
			registry.Register<GetFullConfigRequestProcessor>();
			registry.Register<GetStorageCommonConfigInfoRequestProcessor>();
			registry.Register<ModifyStorageLocationRequestProcessor>();
			registry.Register<GetStorageLocationRequestProcessor>();
			registry.Register<GetStorageUrlRequestProcessor>();
			registry.Register<GetStorageIdRequestProcessor>();
			registry.Register<DeactivateStorageRequestProcessor>();
			registry.Register<ActivateStorageRequestProcessor>();
			registry.Register<ServerAttachmentStatusRequestProcessor>();
			registry.Register<SystemRemoteClientsInfoRequestProcessor>();
			registry.Register<GetVideowallConfigRequestProcessor>();
			registry.Register<GetNonExistedPlansRequestProcessor>();
			registry.Register<GetPlanRequestProcessor>();
			registry.Register<SavePlanRequestProcessor>();
			registry.Register<SaveConfigRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.RemoteClients.RedirectClientSideProcessorRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.RemoteClients.ClientResponseRequestProcessor>();
			registry.Register<ConfigStorage.Messenger.SendMessageRequestProcessor>();
			registry.Register<ConfigStorage.Messenger.ConfirmMessageRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.RemoteClients.SetGridInfoRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.RemoteClients.SetViewInfoRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.RemoteClients.SetMessageOnMonitorRequestProcessor>();
			registry.Register<SaveServerPlatformInformationRequestProcessor>();
			registry.Register<SaveServerIpRequestProcessor>();
			registry.Register<SaveServerNetworkInfoRequestProcessor>();
			registry.Register<ChangeUserPasswordRequestProcessor>();
			registry.Register<SaveVideowallConfigRequestProcessor>();
			registry.Register<DetachServerRequestProcessor>();
			registry.Register<GetConfigForConfigureRequestProcessor>();
			registry.Register<GetStorageStatusRequestProcessor>();
			registry.Register<GetTimedServersConnectionsInfoRequestProcessor>();
			registry.Register<GetSingleServerCommonConfigInfoRequestProcessor>();
			registry.Register<GetSingleServerConfigFromStorageRequestProcessor>();
			registry.Register<FaceRecognDatabaseSizeRequestProcessor>();
			registry.Register<RunUserScenarioRequestProcessor>();
			registry.Register<AttachSystemToStorageRequestProcessor>();
			registry.Register<GetMultiServerBackupCommonConfigInfoRequestProcessor>();
			registry.Register<EmergencyCreateStorageRequestProcessor>();
			registry.Register<MergeTwoSystemsRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.ArchiveInfo.GetMultiServerArchiveInfoRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.ArchiveInfo.PushArchiveServerInfoCommandProcessor>();
			registry.Register<CommandRequestProcessor>();
			registry.Register<CmdRequestProcessor>();
			// The configuration's REST API (raw request "configure"): the store's users, groups, channels, servers, ...
			registry.Register<ConfigureRequestProcessor>();
			registry.Register<ServerInfoRequestProcessor>();
			registry.Register<MultiServerFeaturesInfoProcessor>();
			registry.Register<PlateEventsExportProcessor>();
			// The HTTP "ptz": a user's PTZ command on a channel's camera (its presets and capabilities asked, as XML or JSON).
			registry.Register<PtzRequestProcessor>();
			// The HTTP "activateuserscenario": a user runs one of a channel's user scenarios (its event goes to the server).
			registry.Register<ActivateUserScenarioHandler>();
			// The HTTP "configex": the configuration as the signed-in user may see it (its servers and channels, XML or JSON).
			registry.Register<ConfigExRawRequestProcessor>();
			// A client's info channel (065's InfoChannel): its channels' and the system events, and its subscriptions.
			registry.Register<Gardalor.ClientServer.InfoChannelRequestProcessor>();
			registry.Register<Gardalor.ClientServer.SubscribeEventsRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.Reader.GetSingleUserConfigRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.Reader.GetSingleUserConfigHashRequestProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.SelfDiagnostics.ConfigStorage.RequestProcessors.ArchiveInfo.GetIssuesProcessor>();
			registry.Register<ConfigStorage.RequestProcessors.SelfDiagnostics.ForceRemoveIssueProcessor>();
		}
	}
}
