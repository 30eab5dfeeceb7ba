using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.GUI
{
    /// <summary>The viewer settings as 033's archive player makes them (SelvoTraConstructor), and handing them to a viewer's parameters.</summary>
    public partial class VideoViewerInitParamsDependencyInjector
    {
        public VideoViewerInitParamsDependencyInjector(IFrameDecodingService frameDecodingService, IChannelsConfigReader channelsConfigReader,
            IFrameProvidingService frameProvidingService, ServiceRegistry2 container, Mediator mediator, IGlobalRenderService renderService,
            object unused1, IArchiveIntervalsProvider archiveIntervalsProvider, object unused2, object unused3, object unused4)
        {
            FrameDecodingService = frameDecodingService;
            ChannelsConfigReader = channelsConfigReader;
            FrameProvidingService = frameProvidingService;
            Container = container;
            Mediator = mediator;
            RenderService = renderService;
            ArchiveIntervalsProvider = archiveIntervalsProvider;
        }

        public IFrameDecodingService FrameDecodingService { get; private set; }
        public ServiceRegistry2 Container { get; private set; }
        public Mediator Mediator { get; private set; }
        public IArchiveIntervalsProvider ArchiveIntervalsProvider { get; private set; }

        /// <summary>Gives a viewer's parameters the services they are read through (those it has none of).</summary>
        public void InjectDependencies(PluginArchiveViewerInitParam initParams)
        {
            if (initParams.ArchiveIntervalsProvider == null)
                initParams.ArchiveIntervalsProvider = ArchiveIntervalsProvider;
            if (initParams.ChannelsConfigReader == null)
                initParams.ChannelsConfigReader = ChannelsConfigReader;
        }
    }

    /// <summary>Passes the viewers' messages to each other (a renderer's part; no viewer sends any here).</summary>
    public class Mediator
    {
    }

    /// <summary>The archive intervals a viewer shows on its timeline (the player hides the timeline; none are asked).</summary>
    public class ArchiveIntervalsProvider : IArchiveIntervalsProvider
    {
    }
}
