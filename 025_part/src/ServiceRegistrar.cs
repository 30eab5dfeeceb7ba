/*
 * Maps three interfaces to their constant-value implementations when services are registered;
 * Initialize does no work.
 */
using OnVif;
using Macroscop;
using Server;
using System.Windows.Forms;


class ServiceRegistrar : RegistrarBase
{
    public override void Initialize(IInitializationContext initializationContext, IRegistrationContext registrationContext)
    {
    }

    public override void RegisterServices(IComponentRegistry registry, IRegistrationContext registrationContext)
    {
        // Each Register call binds an interface to a concrete class, so code resolving that
        // interface gets these implementations.
        registry.Register<IRegistryPathProvider, RegistryPathProvider>();
        registry.Register<IFeatureFlags, FeatureFlags>();
        registry.Register<IProductInfo, ProductInfo>();
    }
}
