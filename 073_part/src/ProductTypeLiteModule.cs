/// <summary>
/// Binds update settings, camera capabilities and version info to the fixed implementations in this
/// document; Prepare does nothing, so this module's only work is those three container
/// registrations.
/// </summary>
internal class ProductTypeLiteModule : ServiceModuleBase
{
    public override void Prepare(ModuleHost host, RegistrationContext context)
    {
    }

    public override void RegisterServices(ServiceContainer container, RegistrationContext context)
    {
        container.Register<ClientUpdateSettingsBase, ClientUpdateRegistry>();
        container.Register<ICameraCapabilities, CameraCapabilities>();
        container.Register<IVersionInfo, ProductVersionInfo>();
    }
}
