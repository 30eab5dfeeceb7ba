/// <summary>
/// Binds the registry-path, feature-flag and product-info interfaces to their fixed-value classes
/// when the module registers; teardown does nothing.
/// </summary>
internal class SetupModule : ModuleBase
{
	public override void Teardown(IModuleLoadContext context, IRegistrationScope scope)
	{
	}

	public override void Register(IServiceRegistry registry, IRegistrationScope scope)
	{
		registry.RegisterType<IRegistryPathSource, UpdateRegistryLocation>();
		registry.RegisterType<IFeatureFlags, FeatureFlags>();
		registry.RegisterType<IProductInfo, ProductVersionInfo>();
	}
}
