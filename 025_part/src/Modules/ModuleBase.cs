/// <summary>
/// Base of a module. The host calls the module's load hook to register its services and the unload hook when it
/// lets the module go; a module overrides the pair it uses, the others do nothing.
/// </summary>
public abstract partial class ModuleBase
{
    public virtual void Register(IServiceRegistry registry, IRegistrationScope scope)
    {
    }

    public virtual void Teardown(IModuleLoadContext context, IRegistrationScope scope)
    {
    }

    public virtual void OnLoad(ServiceRegistry registry, ModuleContext moduleContext)
    {
    }

    public virtual void OnUnload(UnloadContext unloadContext, ModuleContext moduleContext)
    {
    }
}
