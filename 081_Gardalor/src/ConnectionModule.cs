using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.CloudProviding;

/// <summary>
/// The server's client connections: the server's channels as the processors read them (and which server holds a channel); the authorizator of its users over the configuration and the validator of their requests' rights (RequestAccessValidator); the raw (HTTP) request manager and the raw request processors it serves (the Client API's REST resources by their resolvers);
/// the binary requests' processors (the server's status, its drives for the archive, the check of a drive's folder for an archive and the server's settings); the clients connected (ClientConnectionsService); the monitoring pushes it passes on as the monitoring's proxy (SaveMonitoringInfo, SaveMonitoringServers); the web-socket command processors' registry, their factory and the messages to clients (a keep-alive; the cameras' stream statistics, StreamsStatisticsService; the remote clients' connections another
/// server counts here, ClientConnectionManager).
/// </summary>
public class ConnectionModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.RegisterInstance<IServiceLocator>(registry);
		registry.Register<ClientServerMgr, ClientServerMgr>();
		registry.Register<IRequestProcessorLocator, ClientServerMgr>();
		registry.Register<CommandResponseFactory, ResponseHelperService>();
		registry.Register<ICommandProcessorsFactory, CommandProcessorsFactory>();
		registry.Register<ICommandProcessor, CommandProcessorRegistry>();
		registry.Register<Gardalor.Config.IChannelsConfigReader, Gardalor.Config.ChannelsConfigReader>();
		registry.Register<Gardalor.Config.ConfigProviding.IServerForChannelResolver, Gardalor.Config.ConfigProviding.ServerForChannelResolver>();
		registry.Register<Gardalor.Config.IAuthorizator, Gardalor.Config.Authorizator>();
		registry.Register<Gardalor.Config.IAuthenticator, Gardalor.Config.Authorizator>();
		registry.Register<RequestValidator, RequestAccessValidator>();
		registry.Register<ConnectedClientsInfoStorage, ClientConnectionsService>();
		registry.Register<Gardalor.Rest.RestResourceContext, Gardalor.Rest.RestResourceContext>();
		registry.Register<Gardalor.Rest.IRestResourcesResolver, ConfigDescriptionRestResourcesResolver>();
		// Where the gateway is, for the raw requests passed on to it.
		registry.Register<VideoServerProvider, VideoServerProvider>();
		registry.Register<IVideoServerProvider, VideoServerProvider>();
		// The analytics servers' balancer an analytics server asks before it takes a camera.
		registry.Register<RemoteVideoAnalyticsServerProvider, RemoteVideoAnalyticsServerProvider>();
		// The cameras' stream statistics a web-socket client asks for, read from this server's own HTTP API.
		registry.Register<ICameraStatisticsService, StreamsStatisticsService>();
		// The remote clients' connections other servers count here, per user, against the group's limit.
		registry.Register<IRemoteClientRegistry, ClientConnectionManager>();
		// A web-socket client's media streams: the queries of the channels' streams (each read from this server's own
		// "mobile"/"video" requests), the connection's overload control and the servers' configuration for the rights.
		registry.Register<IArchiveQueryService, RawQueryChannelRegistry>();
		registry.Register<IMediaStreamController, ConcurrencyLimiter>();
		registry.Register<Gardalor.ConfigProviding.IServersConfigReader, CommonConfigServersReader>();
		// A web-socket client's subscription to a channel's events: the sessions (each a worker on the live channel, their
		// events in one queue), the event responses (the plug-ins' DTOs or the raw events) and the connection's sender.
		registry.Register<ISessionManager, EventSubscriptionManager2>();
		registry.Register<IResponseBuilder, ResponseConstructor>();
		registry.Register<IEventSubscriptionService, EventSenderCommandProcessorService>();
		registry.Register<ConnectionManager, WebSocketRawFramesDistributor>();
		registry.Register<IExternalBinaryFramesProvider, ExternalBinaryFramesProvider>();
		registry.Register<Gardalor.ClientServer.WebSockets.MainWebSocketHost, Gardalor.ClientServer.WebSockets.MainWebSocketHost>();
	}

	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<EmptyRequestProcessor>();
		registry.Register<FaviconRequestProcessor>();
		registry.Register<ClientAccessPolicyProcessor>();
		registry.Register<SessionKeepAliveRequestProcessor>();
		registry.Register<DeleteSessionRequestProcessor>();
		registry.Register<CheckCanConfigureRequestProcessor>();
		registry.Register<UpdateServerUrlRequestProcessor>();
		registry.Register<WebSocketSupportRequestProcessor>();
		// The web client's files under Web/ beside the program (raw request "web") and its cross-domain policy.
		registry.Register<WebRequestProcessor>();
		// "silverlight": answered by the same static files' processor (StaticFileRequestProcessor).
		registry.Register<SilverlightRequestProcessor>();
		registry.Register<CrossDomainPolicyProcessor>();
		// The raw requests the gateway answers ("site", "video", "mobile", "archiveevents", "archivefragments", "events",
		// "flv", "channelstatus").
		registry.Register<RawRequestProcessorBase>();
		registry.Register<VideoRequestProcessor>();
		registry.Register<MobileRawRequestProcessor>();
		// A channel's live (or archive, "mode=archive") pictures as a stream of JPEG parts, its sound too when asked
		// ("mjpeg").
		registry.Register<MjpegRequestProcessor>();
		// A stretch of a channel's archive as an MP4 file ("downloadarchivefile").
		registry.Register<DownloadArchiveFileProcessor>();
		// A stretch of a channel's archive as an MP4 file for a signed-in user ("exportarchive").
		registry.Register<ExportArchiveProcessor>();
		// A mobile device subscribing to the server's push notifications, unsubscribing, or asking whether it is
		// subscribed (raw request "mobilepush").
		registry.Register<global::MobilePushRequestProcessor>();
		// Several channels' live or archive video in one answer for a client session ("data"): a session is opened, and
		// its channels are set by the session's updates.
		registry.Register<DataRawRequestProcessor>();
		registry.Register<ArchiveEventsRequestProcessor>();
		// A signed-in user's search of the archive's events of one type, as the HTTP API's event JSON ("specialarchiveevents").
		registry.Register<Gardalor.ClientServer.SpecialArchiveEventsRequestProcessor>();
		// The stretches of motion in the archives of the channels a signed-in user may see, merged within a tolerance
		// ("motionfragments"), or the same request passed on to another server.
		registry.Register<MotionFragmentsRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ArchiveFragmentsRequestProcessor>();
		registry.Register<EventsProcessor>();
		// The live events of the channels a signed-in user may watch, as the HTTP API's event JSON, one a line ("event").
		registry.Register<EventStreamRequestProcessor>();
		registry.Register<FlvProcessor>();
		registry.Register<ChannelStatusProcessor>();
		// A channel's HLS video ("hls"): passed on to the gateway, or the client sent there when the proxy is forbidden.
		registry.Register<HlsProxyProcessor>();
		registry.Register<ServerConfigurationInfoRequestProcessor>();
		registry.Register<SetOrGetTimeRequestProcessor>();
		registry.Register<ClientApiResourceController>();
		registry.Register<GetLogsRequestProcessor>();
		registry.Register<ChannelStatisticRequestProcessor>();
		registry.Register<Gardalor.Network.WebSockets.CommandProcessors.LoadCommandProcessor>();
		registry.Register<Gardalor.Network.WebSockets.CommandProcessors.KeepAliveCommandProcessor>();
		registry.Register<Gardalor.ClientServer.Owin.WebSockets.CommandProcessors.GetStreamsStatisticsCommandProcessor>();
		registry.Register<Gardalor.Network.WebSockets.Dto.TryAddClientConnectionCommandProcessor>();
		registry.Register<Gardalor.Network.WebSockets.ForceAddClientConnectionsCommandProcessor>();
		registry.Register<Gardalor.Network.WebSockets.RemoveClientsConnectionsCommandProcessor>();
		registry.Register<Gardalor.Network.WebSockets.CommandProcessors.StartMediaStreamCommandProcessor>();
		registry.Register<Gardalor.Network.WebSockets.CommandProcessors.StopMediaStreamsCommandProcessor>();
		registry.Register<Gardalor.Network.WebSockets.CommandProcessors.ReceivedMessagesReportCommandProcessor>();
		// A web-socket client subscribing to a channel's events and unsubscribing (EventSenderCommandProcessorService).
		registry.Register<Gardalor.Network.WebSockets.CommandProcessors.SubscribeEventsCommandProcessor>();
		registry.Register<Gardalor.Network.WebSockets.CommandProcessors.UnsubscribeEventsCommandProcessor>();
		// A web-socket client's command to a channel's analytics plug-in, answered with the analyst's result.
		registry.Register<Gardalor.Network.WebSockets.Dto.ExecutePluginCommandCommandProcessor>();
		// Another server's camera to analyse, added to this analytics server's configuration for the connection's life.
		registry.Register<Gardalor.Network.WebSockets.Dto.CreateVideoAnalyticsServerCameraCommandProcessor>();
		registry.Register<StatusRequestProcessor>();
		registry.Register<DrivesInfoRequestProcessor>();
		registry.Register<CheckLogicDriveRequestProcessor>();
		// The server's settings, its archive drives' statuses refreshed, for a user who may configure.
		registry.Register<Gardalor.ClientServer.ServerSettingsRequestProcessor>();
		// The sound codec a channel's device takes for playback (asked of the device's plug-in when it is dynamic).
		registry.Register<GetOutputSoundCodecRequestProcessor>();
		// A client's PCM sound (raw request "sendsound") for a channel's loudspeaker, encoded in the device's codec.
		registry.Register<SendSoundProcessor>();
		registry.Register<Gardalor.ClientServer.ClientSession.ClientSessionKeepAliveRequestProcessor>();
		// The XML queries (raw request "xml"): a client's version check, whether an update is there, a people counter.
		registry.Register<XmlRequestProcessor>();
		// New settings a configuring client sends the server (its drives checked, its certificate installed).
		registry.Register<ApplyServerSettingsRequestProcessor>();
		// The channels' ids and names for a configuring user (raw request "config", kept for older clients) and the
		// archive drives' health (raw request "hddstatus").
		registry.Register<ChannelsConfigRequestProcessor>();
		registry.Register<HddStatusRequestProcessor>();
		// The monitoring pushes this server passes on to the monitoring server when it is the monitoring's proxy.
		registry.Register<SaveMonitoringInfoProcessor>();
		registry.Register<SaveMonitoringServersProcessor>();
		// The Dortevik integration's requests (on when the server's settings and its licence allow it): the server as a
		// device, a channel's live and archive RTSP addresses and its archive's stretches.
		registry.Register<GetDeviceInfoRequestProcessor>();
		registry.Register<LiveVideoRtspLinkRequestProcessor>();
		registry.Register<ArchiveUrlProcessor>();
		registry.Register<ArchiveRangesProcessor>();
		// The enabled cameras' numbers and whether their signal comes ("getcameras").
		registry.Register<CamerasProcessor>();
		registry.Register<PtzExecuteProcessor>();
		// The cameras this server runs with their devices, as XML (raw request "cameras").
		registry.Register<CamerasRequestProcessor>();
		// The server's cameras with the analytics modules attached to each, as JSON for a signed-in user.
		registry.Register<GetCamerasWithAnalystModulesProcessor>();
	}
}
