using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

// The modules SelvoTraModule names (the local archive player runs on the hosting framework:
// RegistrationModule, ServiceRegistry2).
namespace Gardalor.IoC.IoC.AppStartupModules
{
    /// <summary>The container itself, for the parts that take it (SelvoTraConstructor's viewer settings).</summary>
    public class Module : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.RegisterInstance(registry);
        }
    }
}

namespace Gardalor.Logging.NLog.NLogModule
{
    /// <summary>The player logs through ErrorLogger (a static log): nothing to register.</summary>
    public class Module : RegistrationModule
    {
    }
}

namespace Gardalor.Wcf
{
    /// <summary>The player reads a local archive and calls no server: nothing to register.</summary>
    public class WcfBinaryModuleWithoutGzip : RegistrationModule
    {
    }
}

namespace Gardalor.VTP.Sources.Remote
{
    /// <summary>
    /// The frames' way to the viewers: the channels' configuration reader, the archive frames' decoding and the
    /// decoded video's provider.
    /// </summary>
    public class RemoteTransportProtocolModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<IFrameDecodingService, ArchiveFramesDecodingService>();
            registry.Register<IDecodedVideoProviderCreator, DecodedVideoProviderCreator>();
        }
    }

    /// <summary>The player's decoding: the synchronous decoder over the software decoders (no live streams here).</summary>
    internal class ArchiveFramesDecodingService : SyncDecoder
    {
        public ArchiveFramesDecodingService(IChannelsConfigReader channelsConfigReader, VideoRenderParams renderParams)
            : base(new DecoderFactory(new LiveCameraStreamsSource(), renderParams), channelsConfigReader, Gardalor.IpDevices.ChannelStreamTypes.PrimaryArchive)
        {
        }
    }
}

namespace Gardalor.Config
{
    /// <summary>
    /// A configuration kept in memory only (the player's: its channels are the archive's, FillCommonConfig), never
    /// read from or saved to a store.
    /// </summary>
    public class VirtualCommonConfigReader : CommonConfigHolder
    {
        public VirtualCommonConfigReader() : base(new CommonConfig(""))
        {
        }
    }
}

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>Makes the decoded video's provider the viewers share (SelvoTraConstructor), and releases it.</summary>
    public interface IDecodedVideoProviderCreator
    {
        IFrameProvidingService Provide();

        void Dispose();
    }

    public class DecodedVideoProviderCreator : IDecodedVideoProviderCreator
    {
        private FrameProvidingService _provider;

        public IFrameProvidingService Provide()
        {
            return _provider ?? (_provider = new FrameProvidingService());
        }

        public void Dispose()
        {
            _provider = null;
        }
    }
}
