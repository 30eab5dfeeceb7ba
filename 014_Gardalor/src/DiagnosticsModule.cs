/// <summary>
/// The server's diagnostics and its computer: a module of the server's start (ServiceModule, SingleServerConfigModule).
/// The run's terminator as the processors end or restart the program (IAppTerminator); the hardware watchdog's
/// session (no board is attached here: WatchdogSessionService); a client's requests about the watchdog
/// (WatchdogRequestProcessor), the computer's drives with their health or a drive's format
/// (DriveHardwareRequestProcessor), a restart of the server, the computer's shutdown or restart or a licence file
/// installed (NvrCommandsRequestProcessor), the computer's network adapters (NetworkAdaptersRequestProcessor) and
/// their settings (SetNetworkAdapterRequestProcessor).
/// </summary>
public class DiagnosticsModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<IAppTerminator, ApplicationTerminator>();
		registry.Register<IUserSessionService, WatchdogSessionService>();
	}

	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<Gardalor.ClientServer.WatchdogRequestProcessor>();
		registry.Register<Gardalor.ClientServer.DriveHardwareRequestProcessor>();
		registry.Register<Gardalor.ClientServer.NvrCommandsRequestProcessor>();
		registry.Register<Gardalor.ClientServer.NetworkAdaptersRequestProcessor>();
		registry.Register<Gardalor.ClientServer.SetNetworkAdapterRequestProcessor>();
	}
}
