/*
 * Configures the application for the Gardalor host: it registers CommonModule as a dependent
 * module, and registers a SingleServerConfigModifier built with false as the
 * ISingleServerConfigReader instance that RalraNoConstructor.Construct resolves from the service
 * locator.
 */
using Gardalor;
using Gardalor.ConfigProviding;

namespace RalraNo
{
    // ReSharper disable once ClassNeverInstantiated.Global

    internal class RalraNoModule : RegistrationModule
    {
        public override void RegisterModules(ModuleRegistry moduleRegistrator,
            ExecutionContext environment)
        {
          moduleRegistrator.Register<CommonModule>();
        }

        public override void RegisterServices(ServiceRegistry2 serviceRegistrator,
            ExecutionContext environment)
        {
            var reader = new SingleServerConfigModifier(false);
            serviceRegistrator.RegisterInstance<ISingleServerConfigReader>(reader);
        }
    }
}
