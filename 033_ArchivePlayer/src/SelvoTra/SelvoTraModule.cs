using Gardalor.Config;
using Gardalor.GUI;
using ModuleBase = Gardalor.g9yUWbF6mBIypsuEv2eaKCR7hioM._lZQmCwmDFDLDjPHBiNjMwiBdxtVA;
using IEnvironment = Gardalor.g9yUWbF6mBIypsuEv2eaKCR7hioM._HTPBdoGaycNSL1XLSOaPmmDglViB;
using IModuleRegistrator = Gardalor.g9yUWbF6mBIypsuEv2eaKCR7hioM._Z0YbXPLdBrSpIP21zweoYI7sgIs;
using IServiceRegistrator = Gardalor.g9yUWbF6mBIypsuEv2eaKCR7hioM._PjdZBYTOKLzcBiPq4kB9rewklcc;
using IArchiveFramesReceiverFabric = Gardalor.RealTimeFrameProviding._5k7Dznhs7emphlO5hSH9eAz6UPP;
using IArchiveIntervalsProvider = Gardalor.U6dfSxVIu1sHZ8eK0juUelmdrTEm.Zqq54B1DX7cbEVeVEJs8rNgD6yI.U6dfSxVIu1sHZ8eK0juUelmdrTEm._VbwbMMzMxo6WyNmomtbFDURwL8I;
using ArchiveIntervalsProvider = Gardalor.gze0IUe88NTnobLPLc9ShKwGaBI.gze0IUe88NTnobLPLc9ShKwGaBI._4fmKMaYajh2aVjJHPLUBlJbwrvS;
using ArchivePlayer;
using GUISDK;

namespace SelvoTra
{
    /// <summary>
    /// Declares the modules and service bindings the local archive player starts with.
    /// </summary>
    class SelvoTraModule : ModuleBase
    {
        /// <summary>
        /// Order follows the listing; the IoC startup and logging modules come first, ahead of the
        /// modules that use them.
        /// </summary>
        public override void RegisterSubModules(IModuleRegistrator moduleRegistrator,
            IEnvironment environment)
        {
            moduleRegistrator.Use<Gardalor.IoC.IoC.AppStartupModules.Module>();
            moduleRegistrator.Use<Gardalor.Logging.NLog.NLogModule.Module>();
            moduleRegistrator.Use<Gardalor.Wcf.WcfBinaryModuleWithoutGzip>();
            moduleRegistrator.Use<Gardalor.Archiving.ArchiveModule>();
            // Common configuration comes through the virtual reader instead of the default one.
            moduleRegistrator.Use<Gardalor.Config.CommonConfigModule<Gardalor.Config.VirtualCommonConfigReader>>();
            moduleRegistrator.Use<GuiModule>();
            moduleRegistrator.Use<Gardalor.VTP.Sources.Remote.RemoteTransportProtocolModule>();
        }

        public override void RegisterServices(IServiceRegistrator serviceRegistrator,
            IEnvironment environment)
        {
            // Archive frames are read through the local receiver fabric, which suits recordings
            // stored on this machine.
            serviceRegistrator.Register<IArchiveFramesReceiverFabric,
                LocalArchiveFramesReceiverFabric>();
            serviceRegistrator.Register<IArchiveIntervalsProvider,
                ArchiveIntervalsProvider>();
            // Constructor and main window resolve this binding, so Construct fails if it is taken
            // away.
            serviceRegistrator.Register<IUserInteractiveService, UserInteractiveService>();

        }
    }
}
