/*
 * Acts as the application startup object, and its methods must be called in order. Construct
 * resolves services from the service locator and stores the ones the main window needs. It also
 * installs a shared VideoViewerInitParamsDependencyInjector built from some of them. Run must
 * follow Construct because it builds MainWindow from those stored fields and the given terminator,
 * then shows it. Release disposes the decoded video provider creator, the only resource it frees.
 */
using IApplicationConstructor = IChannelEvents;
using IMainApplicationTerminator = ApplicationTerminator;
using Mediator = Gardalor.GUI.Mediator;
using IArchiveIntervalsProvider = Gardalor.GUI.IArchiveIntervalsProvider;
using IoCContainer = ServiceRegistry2;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;
using IDecodedVideoProviderCreator = Gardalor.RealTimeFrameProviding.IDecodedVideoProviderCreator;
using System.Windows;
using ArchivePlayer;

namespace SelvoTra
{
    class SelvoTraConstructor : IApplicationConstructor
    {
        private Window _window;
        private IDecodedVideoProviderCreator _decodedVideoProviderCreator;
        private IArchiveIntervalsProvider _archiveIntervalsProvider;
        private IFrameDecodingService _frameDecodingService;
        private IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private Gardalor.Config.ICommonConfigReader _commonConfigReader;
        private Gardalor.Config.IChannelsConfigReader _channelsConfigReader;
        private Gardalor.Config.IMultiServerConfigReader _multiServerConfigReader;
        private GUISDK.IUserInteractiveService _userInteractiveService;

        public void Construct(IServiceLocator serviceLocator)
        {
            _frameDecodingService = serviceLocator.Resolve<IFrameDecodingService>();
            _archiveFramesReceiverFabric = serviceLocator.Resolve<IArchiveFramesReceiverFabric>();
            _archiveIntervalsProvider = serviceLocator.Resolve<IArchiveIntervalsProvider>();
            _commonConfigReader = serviceLocator.Resolve<Gardalor.Config.ICommonConfigReader>();
            _channelsConfigReader = serviceLocator.Resolve<Gardalor.Config.IChannelsConfigReader>();
            _multiServerConfigReader = serviceLocator.Resolve<Gardalor.Config.IMultiServerConfigReader>();
            _decodedVideoProviderCreator = serviceLocator.Resolve<IDecodedVideoProviderCreator>();
            _userInteractiveService = serviceLocator.Resolve<GUISDK.IUserInteractiveService>();

            // These three are needed only for the injector below, so they are kept as locals
            // rather than fields.
            var unityContainer = serviceLocator.Resolve<IoCContainer>();
            var mediator = serviceLocator.Resolve<Mediator>();
            var renderService = serviceLocator.Resolve<Gardalor.GUI.IGlobalRenderService>();

            // The provider is taken once and handed to the injector. The creator itself stays in a
            // field so that Release can dispose it.
            var decVideoProvider = _decodedVideoProviderCreator.Provide();
            // InitSingleton makes this instance the shared one. Several constructor arguments are
            // passed as null here.
            Gardalor.GUI.VideoViewerInitParamsDependencyInjector.InitSingleton(new Gardalor.GUI.VideoViewerInitParamsDependencyInjector(_frameDecodingService,
                _channelsConfigReader, decVideoProvider, unityContainer, mediator, renderService, null, _archiveIntervalsProvider,
                null, null, null));

            Gardalor.GUI.Log.Write("StartArchiveLocalPlayer");
        }

        public void Run(IMainApplicationTerminator appTerminator)
        {
            _window = new MainWindow(_frameDecodingService, _archiveIntervalsProvider,
                _archiveFramesReceiverFabric, appTerminator, _commonConfigReader,
                _channelsConfigReader, _multiServerConfigReader,
                _userInteractiveService);
            // Show in WPF does not block, so Run returns as soon as the window is displayed.
            _window.Show();
        }

        public void Release()
        {
            // The null-conditional call keeps Release from throwing if Construct never ran or
            // failed before this field was assigned.
            _decodedVideoProviderCreator?.Dispose();
        }
    }
}
