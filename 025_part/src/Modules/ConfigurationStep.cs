/// <summary>
/// A configuration step: prepared first, then registers its services.
/// </summary>
public abstract class ConfigurationStep
{
    public abstract void Prepare(ServiceContext context, ExecutionScope scope);

    public abstract void RegisterServices(ServiceRegistry registry, ExecutionScope scope);
}
