/// <summary>
/// The server's licensing: a module of the server's start (ServiceModule, SingleServerConfigModule). The request processors read
/// the licence the server holds (ILicenseParametersReader) from the holder ServiceModule registers as ILicenseAware.
/// A client's request to unblock a locked server (UnblockServerRequestProcessor, behind the licence) and for the
/// features its platform leaves out (ServerLicensingDisabledFeaturesRequestProcessor).
/// </summary>
public class LicensingModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<Gardalor.Config.ILicenseParametersReader, LicensedReservingService>();
	}

	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<Gardalor.ClientServer.UnblockServerRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ServerLicensingDisabledFeaturesRequestProcessor>();
	}
}
