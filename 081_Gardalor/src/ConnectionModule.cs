using Gardalor.ClientServer;

/// <summary>
/// The server's client connections: the raw (HTTP) request manager and the raw request processors it serves.
/// </summary>
public class ConnectionModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<ClientServerMgr, ClientServerMgr>();
	}

	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<EmptyRequestProcessor>();
		registry.Register<FaviconRequestProcessor>();
		registry.Register<ClientAccessPolicyProcessor>();
		registry.Register<SessionKeepAliveRequestProcessor>();
		registry.Register<DeleteSessionRequestProcessor>();
	}
}
