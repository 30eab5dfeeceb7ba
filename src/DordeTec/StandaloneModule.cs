/*
 * Registers what the standalone server edition needs: the shared services module and a
 * self-diagnostics collector instance created for the standalone installation type.
 */
namespace DordeTec
{
    using Gardalor;
    using Gardalor.Server;

    /// <summary>
    /// Модуль для автономной версии сервера
    /// </summary>
    public class StandaloneModule : RegistrationModule
    {
        public override void RegisterModules(ModuleRegistry moduleRegistrator, ExecutionContext environment)
        {
            moduleRegistrator.Register<GardalorServicesModule>();
        }

        public override void RegisterServices(ServiceRegistry2 serviceRegistrator, ExecutionContext environment)
        {
            var installationTypes = InstallationTypes.Standalone;
            serviceRegistrator.RegisterInstance<ISelfDiagnosticsCollector>(new ServerSelfDiagnosticsCollector(installationTypes));
        }
    }
}
