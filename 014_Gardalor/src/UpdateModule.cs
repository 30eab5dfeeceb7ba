/// <summary>
/// The server's updates: a module of the server's start (ServiceModule, SingleServerConfigModule): a client's request
/// for the server's update state (GetServerUpdateInfoRequestProcessor) and to run a received update package
/// (RunServerUpdateRequestProcessor), both over the server's ServerUpdateService (ServiceModule).
/// </summary>
public class UpdateModule : RegistrationModule
{
	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<Gardalor.ClientServer.ServerUpdate.GetServerUpdateInfoRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ServerUpdate.RunServerUpdateRequestProcessor>();
	}
}
