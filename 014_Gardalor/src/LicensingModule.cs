/// <summary>
/// The server's licensing: a module of the server's start (ServiceModule, SingleServerConfigModule). The request processors read
/// the licence the server holds (ILicenseParametersReader) from the holder ServiceModule registers as ILicenseAware.
/// </summary>
public class LicensingModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<Gardalor.Config.ILicenseParametersReader, LicensedReservingService>();
	}
}
