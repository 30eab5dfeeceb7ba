public class SingleServerConfigModule : ModuleBase
{
	public override void RegisterDefaultModules(ServiceBuilder builder, LoadContext context)
	{
	    builder.RegisterModule<ModuleA>();
		builder.RegisterModule<ModuleB>();
		builder.RegisterModule<ModuleC>();
		builder.RegisterModule<ModuleD>();
		builder.RegisterModule<ModuleE>();
		builder.RegisterModule<ModuleF>();
		builder.RegisterModule<ModuleG>();
		builder.RegisterModule<ModuleH>();
		builder.RegisterModule<ModuleI>();
		builder.RegisterModule<Gardalor.ConfigStorageModule>();
		builder.RegisterModule<ModuleJ>();
		builder.RegisterModule<Gardalor.Config.CommonConfigModule>();
	}

	public override void RegisterComponents(ComponentBuilder builder, LoadContext context)
	{
		builder.RegisterType<ServiceContract, ServiceImplementation>();
		builder.RegisterType<ComponentContract, ServerStatusService>();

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
