/*
 * Registration module for the host: maps IUserInteractiveService, which the constructor resolves,
 * to UserInteractiveService, and registers the log viewer, path and elevated-service modules
 * alongside this one.
 */
using Gardalor.IoC;
using Gardalor.Util;
using GUISDK;
using LogPackUtil.Logalizer.ElevatedService;

namespace LogPackUtil
{
    internal class LogPackUtilModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 serviceRegistrator, ExecutionContext environment)
        {
            serviceRegistrator.Register<IUserInteractiveService, UserInteractiveService>();
        }
        public override void RegisterModules(ModuleRegistry moduleRegistrator, ExecutionContext environment)
        {
            moduleRegistrator.Register<LogViewerModule>();
            moduleRegistrator.Register<PathModule>();
            moduleRegistrator.Register<ElevatedServiceModule>();
        }
    }
}
