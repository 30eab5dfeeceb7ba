/*
 * Declares what the archive player application loads at startup. RegisterModules adds the startup,
 * logging, WCF, archive, common config, GUI and remote transport modules. RegisterServices binds
 * three interfaces to concrete types, and SelvoTraConstructor later resolves them through the
 * service locator. Neither method uses the environment argument.
 */
using Gardalor.Config;
using Gardalor.GUI;
using IEnvironment = ExecutionContext;
using IModuleRegistrator = ModuleRegistry;
using IServiceRegistrator = ServiceRegistry2;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;
using IArchiveIntervalsProvider = Gardalor.GUI.IArchiveIntervalsProvider;
using ArchiveIntervalsProvider = Gardalor.GUI.ArchiveIntervalsProvider;
using ArchivePlayer;
using GUISDK;

namespace SelvoTra
{
    class SelvoTraModule : RegistrationModule
    {
        public override void RegisterModules(IModuleRegistrator moduleRegistrator,
            IEnvironment environment)
        {
            moduleRegistrator.Register<Gardalor.IoC.IoC.AppStartupModules.Module>();
            moduleRegistrator.Register<Gardalor.Logging.NLog.NLogModule.Module>();
            moduleRegistrator.Register<Gardalor.Wcf.WcfBinaryModuleWithoutGzip>();
            moduleRegistrator.Register<global::ArchiveModule>();
            // Common configuration is read through VirtualCommonConfigReader, chosen by this
            // module's type argument.
            moduleRegistrator.Register<Gardalor.Config.CommonConfigModule<Gardalor.Config.VirtualCommonConfigReader>>();
            moduleRegistrator.Register<Gate.VideoBridge.Services.GuiModule>();
            moduleRegistrator.Register<Gardalor.VTP.Sources.Remote.RemoteTransportProtocolModule>();
        }

        public override void RegisterServices(IServiceRegistrator serviceRegistrator,
            IEnvironment environment)
        {
            // Archive frames come from LocalArchiveFramesReceiverFabric, which SelvoTraConstructor
            // passes to MainWindow.
            serviceRegistrator.Register<IArchiveFramesReceiverFabric,
                LocalArchiveFramesReceiverFabric>();
            serviceRegistrator.Register<IArchiveIntervalsProvider,
                ArchiveIntervalsProvider>();
            // This binding is what the constructor resolves as IUserInteractiveService and hands
            // to the main window.
            serviceRegistrator.Register<IUserInteractiveService, UserInteractiveService>();

        }
    }
}
