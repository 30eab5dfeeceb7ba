/// <summary>
/// A module of the application: it names the modules it needs, binds its services and adds its
/// request processors. A module registers nothing in a step it does not override.
/// </summary>
public abstract class RegistrationModule
{
	public virtual void RegisterModules(ModuleRegistry registry, ExecutionContext context)
	{
	}

	public virtual void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
	}

	public virtual void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
	{
	}
}
