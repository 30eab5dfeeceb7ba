/// <summary>
/// Module whose OnLoad maps each of three interfaces to the constant provider class above in the
/// service registry, one Register call per pair; OnUnload is empty.
/// </summary>
internal class UpdaterModule : ModuleBase
{
    public override void OnUnload(
        UnloadContext unloadContext,
        ModuleContext moduleContext)
    {
    }

    public override void OnLoad(
        ServiceRegistry registry,
        ModuleContext moduleContext)
    {
        registry.Register<
            IRegistryKey,
            RegistryKeyProvider>();

        registry.Register<
            IUpdateFlags,
            UpdateFlags>();

        registry.Register<
            IProductInfo,
            ProductInfo>();
    }
}
