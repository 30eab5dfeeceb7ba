/*
 * Hooks the server's behaviour, push subsystem, config store and default settings into the
 * container during the registrar's setup stages.
 */
using Gardalor.ConfigProviding;

/// <summary>
/// Registers the server's components, config readers and default settings.
/// </summary>
public class ServerLibRegistrar : ServiceRegistrarBase
{
    public override void RegisterTransport(ContainerSetup setup, RegistrationContext context)
    {
        // Declares a dependency on the mobile push registrar; no transport of its own is
        // registered.
        setup.DependsOn<MobilePushServiceRegistrar>();
    }

    public override void RegisterConfigReaders(ServiceContainer container, RegistrationContext context)
    {
        container.Register<VideoServerBehaviour, VideoServerBehaviourImpl>();
        container.Register<PushSubsystem, PushSubsystemImpl>();
        // ServerConfigStore is registered for three interfaces: the settings service, the
        // single-server config reader and the settings cache.
        container.Register<IServerSettingsService, ServerConfigStore>();

        container.Register<ISingleServerConfigReader, ServerConfigStore>();
        container.Register<Gardalor.Config.ConfigProviding.IServerSettingsCache, ServerConfigStore>();
    }

    public override void RegisterDefaultSettings(DefaultSettingsCollection settings, RegistrationContext context)
    {
        settings.Add(ServerDefaultSettings.Create());
    }
}
