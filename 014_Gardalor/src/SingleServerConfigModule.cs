public class SingleServerConfigModule : RegistrationModule
{
	public override void RegisterModules(ModuleRegistry builder, ExecutionContext context)
	{
	    builder.Register<ModuleA>();
		builder.Register<ModuleB>();
		builder.Register<ModuleC>();
		builder.Register<ModuleD>();
		builder.Register<ModuleE>();
		builder.Register<ModuleF>();
		builder.Register<ModuleG>();
		builder.Register<ModuleH>();
		builder.Register<ModuleI>();
		builder.Register<Gardalor.ConfigStorageModule>();
		builder.Register<ModuleJ>();
		builder.Register<Gardalor.Config.CommonConfigModule>();
	}

	public override void RegisterServices(ServiceRegistry2 builder, ExecutionContext context)
	{
		builder.Register<ServiceContract, ServiceImplementation>();
		builder.Register<ComponentContract, ServerStatusService>();

		// The modifier is built once here, outside the container's type registration, so both
		// registrations share it.
		var i = CreateSingleServerModifier(true);
		// One modifier instance is registered under both the writer and reader contracts, so
		// anything written through the writer is seen by every reader resolving the same object.
		builder.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigWriter>(i);
		builder.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigReader>(i);
	}

	internal static Gardalor.ConfigProviding.SingleServerConfigModifier CreateSingleServerModifier(bool b) => new Gardalor.ConfigProviding.SingleServerConfigModifier(b);
}
