using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.GUI
{
    /// <summary>
    /// Holds, for the whole program, the services the video viewers created later are set up with (051's
    /// AppConstructor makes it once and stores it with InitSingleton; the arguments a program passes null stay unset).
    /// </summary>
    public partial class VideoViewerInitParamsDependencyInjector
    {
        public VideoViewerInitParamsDependencyInjector(IClientLocalConfigReader localConfigReader,
            IChannelsConfigReader channelsConfigReader, IColorEstimatorFactory colorEstimatorFactory,
            ISynchronizationService synchronizationService, IFrameProvidingService frameProvidingService,
            IGlobalRenderService renderService, object unused1, Gate.VideoBridge.Services.IAppMode appMode,
            object unused2, object unused3, IRtChannelsProvider rtChannelsProvider)
        {
            LocalConfigReader = localConfigReader;
            ChannelsConfigReader = channelsConfigReader;
            ColorEstimatorFactory = colorEstimatorFactory;
            SynchronizationService = synchronizationService;
            FrameProvidingService = frameProvidingService;
            RenderService = renderService;
            AppMode = appMode;
            RtChannelsProvider = rtChannelsProvider;
        }

        public static VideoViewerInitParamsDependencyInjector Instance { get; private set; }

        public static void InitSingleton(VideoViewerInitParamsDependencyInjector injector)
        {
            Instance = injector;
        }

        public IClientLocalConfigReader LocalConfigReader { get; private set; }
        public IChannelsConfigReader ChannelsConfigReader { get; private set; }
        public IColorEstimatorFactory ColorEstimatorFactory { get; private set; }
        public ISynchronizationService SynchronizationService { get; private set; }
        public IFrameProvidingService FrameProvidingService { get; private set; }
        public IGlobalRenderService RenderService { get; private set; }
        public Gate.VideoBridge.Services.IAppMode AppMode { get; private set; }
        public IRtChannelsProvider RtChannelsProvider { get; private set; }
    }
}
