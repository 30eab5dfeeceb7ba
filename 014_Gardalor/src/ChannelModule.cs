/// <summary>
/// The server's channels: the push subsystem push channels' streams arrive from (no setting names the port its
/// links come on, so it is registered over any free port and not started), the registry of the mobile clients'
/// devices with its daily sweep of inactive ones (the server's cleanup task), and the mobile push service that sends
/// the devices their notifications; a client leaving a channel's multicast stream (ExitMulticastRequestProcessor);
/// the server's archive info for the clients (ArchiveServerInfoRequestProcessor); a client's command to channels
/// (ChannelCommandRequestProcessor); the archive's replication state (ReplicationInfoRequestProcessor); system events
/// a client has the server distribute (GenerateSystemEventsRequestProcessor); who the server is, for anyone who asks
/// (ServerInfoRequestProcessor); a super user's request that the server set its clock by the client's computer
/// (SyncTimeRequestProcessor); a client's batch of events its channels are to raise (MultipleCommandsRequestProcessor);
/// a client still taking a channel's multicast stream (KeepAliveMulticastRequestProcessor); the stream sizes of the
/// running cameras (CameraStreamsInfoRequestProcessor); the push messages another server forwards, handed to the mobile
/// push service (MobilePushRequestProcessor); a channel shown in the alarm monitors (ShowInAlarmMonitorRequestProcessor)
/// and whether this server is up, for the servers watching it (ServerIsAvailableRequestProcessor), a client's sound sent
/// to a channel's camera (OutputSoundRequestProcessor) and a client's command to the channels' analytics plug-ins
/// (ExecutePluginCommandRequestProcessor, and its older form PluginCommandRequestProcessor, through
/// AnalystPluginCommandSender and the channels' analysers), another server's receiver of a channel's live video or sound
/// (ProxyRequestProcessor), what a plug-in's analyst tells its settings editor (AdditionalPluginInfoRequestProcessor), the
/// fragments and the frames of the archive a channel's device keeps (ProxyDeviceArchiveFragments/FramesRequestProcessor),
/// all behind the licence.
/// </summary>
public class ChannelModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.RegisterInstance<IPluginSettings>(new PushSubsystemImpl(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0)));
		registry.Register<IMobilePushDeviceRegistry, MobileDeviceStorage>();
		registry.Register<IDisposableService, InactiveDeviceSweeper>();
		registry.Register<Gardalor.MobilePush.IMobilePushService, Gardalor.MobilePush.MobilePush>();
		registry.Register<IMobilePushSender, MessageSender>();
		registry.Register<IMessageHolder, MobilePushMessageHolder>();
		registry.Register<Gardalor.Analysis.IAnalystPluginCommandSender, Gardalor.Analysis.AnalystPluginCommandSender>();
	}

	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<Gardalor.ClientServer.ExitMulticastRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ArchiveServerInfoRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ChannelCommandRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ReplicationInfoRequestProcessor>();
		registry.Register<Gardalor.ClientServer.GenerateSystemEventsRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ServerInfoRequestProcessor>();
		registry.Register<Gardalor.ClientServer.SyncTimeRequestProcessor>();
		registry.Register<Gardalor.ClientServer.MultipleCommandsRequestProcessor>();
		registry.Register<Gardalor.ClientServer.KeepAliveMulticastRequestProcessor>();
		registry.Register<Gardalor.ClientServer.CameraStreamsInfoRequestProcessor>();
		registry.Register<Gardalor.ClientServer.MobilePushRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ShowInAlarmMonitorRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ServerIsAvailableRequestProcessor>();
		registry.Register<Gardalor.ClientServer.OutputSoundRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ExecutePluginCommandRequestProcessor>();
		registry.Register<Gardalor.ClientServer.PluginCommandRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ProxyRequestProcessor>();
		registry.Register<Gardalor.ClientServer.AdditionalPluginInfoRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ProxyDeviceArchiveFragmentsRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ProxyDeviceArchiveFramesRequestProcessor>();
	}
}
