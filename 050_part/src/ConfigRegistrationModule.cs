/*
 * Registers three startup configuration types and a common configuration module, then registers a
 * local service factory instance and an interface-to-implementation mapping as components.
 */
using Gardalor.Config;

internal class ConfigRegistrationModule : ConfigModuleBase
{
	public override void RegisterConfigurations(IConfigRegistry factory, IConfigContext context)
	{
		factory.Register<StartupConfigOne>();
		factory.Register<StartupConfigTwo>();
		factory.Register<StartupConfigThree>();
		factory.Register<CommonConfigModule<CommonConfigHolder>>();
	}

	public override void RegisterComponents(IServiceRegistry factory, IConfigContext context)
	{
		factory.RegisterInstance<IServiceInstance>(new LocalServiceFactory());
		factory.RegisterType<ServiceInterface, ServiceImplementation>();
	}
}
