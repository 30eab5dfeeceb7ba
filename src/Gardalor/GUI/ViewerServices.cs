using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.GUI
{
    /// <summary>The servers' configuration as a client's video viewers read it (the bridge's viewers are set up with it).</summary>
    public interface IServersConfigProvider
    {
    }

    /// <summary>The client's save-file dialog (the viewers' snapshot saving).</summary>
    public interface ISaveFileDialog
    {
    }

    /// <summary>The client's editor of the viewers' snapshots.</summary>
    public interface IPsnvImageEditor
    {
    }

    /// <summary>The decoding client's tools interface (IDecodingClientService.GetToolsInterface).</summary>
    public interface IApp
    {
    }

    public partial class VideoViewerInitParamsDependencyInjector
    {
        /// <summary>
        /// The bridge program's set of the viewers' services: the channels' configuration reader, the render service
        /// and the live channels' provider are kept; the others have nothing the viewers read here.
        /// </summary>
        internal VideoViewerInitParamsDependencyInjector(IServersConfigProvider serversConfigProvider,
            IChannelsConfigReader channelsConfigReader, IApp toolsInterface, IPsnvImageEditor psnvImageEditor,
            ICommonConfigProvider commonConfigProvider, IGlobalRenderService renderService, object unused1,
            ISaveFileDialog saveFileDialog, object unused2, object unused3, IRtChannelsProvider rtChannelsProvider)
        {
            ChannelsConfigReader = channelsConfigReader;
            RenderService = renderService;
            RtChannelsProvider = rtChannelsProvider;
        }
    }
}
