using Gardalor.IoC;
using Gardalor.Util;
using GUISDK;
using LogPackUtil.Logalizer.ElevatedService;

namespace LogPackUtil
{
    /// <summary>
    /// Registers the user interaction service and the log viewer, path and elevated service
    /// sub-modules.
    /// </summary>
    internal class LogPackUtilModule : LogPackUtilBaseModule
    {
        public override void RegisterServices(IServiceRegistrator serviceRegistrator, IEnvironment environment)
        {
            serviceRegistrator.RegisterLocalService<IUserInteractiveService, UserInteractiveService>();
        }
        public override void RegisterSubModules(IModuleRegistrator moduleRegistrator, IEnvironment environment)
        {
            moduleRegistrator.RegisterSubModule<LogViewerModule>();
            moduleRegistrator.RegisterSubModule<PathModule>();
            moduleRegistrator.RegisterSubModule<ElevatedServiceModule>();
        }
    }
}
