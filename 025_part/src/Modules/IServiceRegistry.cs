/// <summary>
/// Registration of a service contract to the class that implements it.
/// </summary>
public partial interface IServiceRegistry
{
    void RegisterType<TService, TImplementation>() where TImplementation : class, TService, new();
}
