/*
 * Agent module that depends on the sampler and Telegram modules, registers a
 * SingleServerConfigModifier as the ISingleServerConfigReader service and adds nothing to host
 * setup.
 */
using Gardalor.ConfigProviding;

internal class ConfigReaderModule : AgentModule
{
    public override void Configure(ModuleDependencies dependencies, ModuleContext context)
    {
        dependencies.DependsOn<SamplerModule>();
        dependencies.DependsOn<TelegramModule>();
    }

    public override void RegisterConfigReader(ServiceRegistry registry, ModuleContext context)
    {
        SingleServerConfigModifier reader = new SingleServerConfigModifier(false);
        registry.RegisterInstance<ISingleServerConfigReader>(reader);
    }

    public override void ConfigureHost(AgentHostOptions host, ModuleContext context)
    {
    }
}
