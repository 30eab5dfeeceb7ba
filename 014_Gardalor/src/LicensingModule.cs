/// <summary>
/// The server's licensing: a module of the server's start (ServiceModule, SingleServerConfigModule). The request processors read
/// the licence the server holds (ILicenseParametersReader) from the holder ServiceModule registers as ILicenseAware.
/// A client's request to unblock a locked server (UnblockServerRequestProcessor, behind the licence) and for the
/// features its platform leaves out (ServerLicensingDisabledFeaturesRequestProcessor); the plate recognition plug-in's
/// licence, read or activated through the plug-ins' licence controllers (none in this source), behind the licence.
/// </summary>
public class LicensingModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<Gardalor.Config.ILicenseParametersReader, LicensedReservingService>();
		registry.Register<Gardalor.PluginsLicensing.IPluginLicenseControllersStorage, Gardalor.PluginsLicensing.PluginLicenseControllersStorage>();
	}

	public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
		registry.Register<Gardalor.ClientServer.UnblockServerRequestProcessor>();
		registry.Register<Gardalor.ClientServer.ServerLicensingDisabledFeaturesRequestProcessor>();
		registry.Register<Gardalor.ClientServer.PluginLicensing.PlateRecognitionLicenseInfoRequestProcessor>();
		registry.Register<Gardalor.ClientServer.PluginLicensing.ActivateTrialPlateRecognitionLicenseRequestProcessor>();
	}
}
