/// <summary>
/// Maps the update-settings, capabilities and version-info interfaces to their fixed
/// implementations during service registration; Initialize performs no work.
/// </summary>
internal class ConfigurationModule : ModuleBase
{
    public override void Initialize(StartupContext context, ServiceRegistry registry)
    {
    }

    public override void RegisterServices(ServiceBuilder builder, ServiceRegistry registry)
    {
        builder.Register<IUpdateSettings, UpdateRegistrySettings>();
        builder.Register<ICapabilities, Capabilities>();
        builder.Register<IVersionInfo, VersionInfo>();
    }
}
