/// <summary>
/// Configuration step whose Prepare does nothing; RegisterServices maps each of three interfaces to
/// its concrete flags, product or registry-path class.
/// </summary>
internal class UpdateSettingsBuilder : ConfigurationStep
{
  public override void Prepare(ServiceContext context, ExecutionScope scope)
  {
  }

  public override void RegisterServices(ServiceRegistry registry, ExecutionScope scope)
  {
    registry.Register<IRegistryPathProvider, RegistryPathProvider>();
    registry.Register<IFeatureFlags, FeatureFlags>();
    registry.Register<IProductInfo, ProductInfo>();
  }
}
