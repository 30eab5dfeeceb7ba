/// <summary>
/// The modules' service registry under the name the edition modules give it: the host's ServiceRegistry2
/// (014_Gardalor/src/Hosting), one framework under two names; each contract maps to the class registered last for it.
/// </summary>
public partial class ServiceRegistry : ServiceRegistry2, IServiceRegistry
{
    void IServiceRegistry.RegisterType<TService, TImplementation>()
    {
        Register<TService, TImplementation>();
    }
}
