/// <summary>
/// The server's updates: a module of the server's start (ServiceModule, SingleServerConfigModule): a client's request
/// for the server's update state (GetServerUpdateInfoRequestProcessor) and to run a received update package
/// (RunServerUpdateRequestProcessor), both over the server's ServerUpdateService (ServiceModule); an update archive a
/// configuring client sends, unpacked and handed to the updater (InstallUpdateRequestProcessor); the client update
/// package the updater registered: a client's download of its installer (DownloadUpdateRequestProcessor) and whether
/// the client updates on its own (AutoUpdateStatusRequestProcessor, behind the licence); a signed-in user's start of
/// the updater program already in the update folder, which ends the server (raw "update_server", UpdateServerProcessor).
/// </summary>
public class UpdateModule : RegistrationModule
{
	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<Gardalor.ClientServer.ServerUpdate.GetServerUpdateInfoRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ServerUpdate.RunServerUpdateRequestProcessor>();
		registry.Register<Gardalor.ClientServer.InstallUpdateRequestProcessor>();
		registry.Register<Gardalor.ClientServer.DownloadUpdateRequestProcessor>();
		registry.Register<Gardalor.ClientServer.RawProcessors.AutoUpdateStatusRequestProcessor>();
		registry.Register<global::UpdateServerProcessor>();
	}
}
