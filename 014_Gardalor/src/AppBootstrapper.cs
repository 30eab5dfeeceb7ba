/// <summary>
/// Root registration module: pulls in ServiceModule as a nested module and registers one
/// installation-type provider instance fixed to the Standard installation type.
/// </summary>
public class AppBootstrapper : RegistrationModule
{
	public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
	{
		registry.Register<ServiceModule>();
	}

	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.RegisterInstance<IInstallationTypeProvider>(new InstallationTypeHolder(Gardalor.Server.InstallationTypes.Standard));
	}
}
