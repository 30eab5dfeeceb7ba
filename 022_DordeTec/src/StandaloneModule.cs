namespace DordeTec
{
    using Gardalor;
    using Gardalor.Server;

    /// <summary>
    /// Модуль для автономной версии сервера
    /// </summary>
    public class StandaloneModule : GardalorServiceModule
    {
        public override void RegisterSubModules(ISubModuleRegistrator moduleRegistrator, IEnvironment environment)
        {
            // Loads the shared server services before this module registers its own.
            moduleRegistrator.LoadModule<GardalorServicesModule>();
        }

        public override void RegisterServices(IServiceRegistrator serviceRegistrator, IEnvironment environment)
        {
            var installationTypes = InstallationTypes.Standalone;
            // Self-diagnostics are tagged as a standalone installation.
            serviceRegistrator.RegisterService<ISelfDiagnosticsCollector>(new ServerSelfDiagnosticsCollector(installationTypes));
        }
    }
}
