using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Gate.VideoBridge.Common;

// The client framework services GateVideoBridgeModule registers and AppConstructor takes (the
// renderer, decoding and synchronization ones are plain stand-ins that the video viewers, 051's Gui/Viewers, would be
// set up with: they show no picture here).
namespace Gardalor.GUI
{
    /// <summary>Makes the colour estimators of the video viewers; its callers only pass it on.</summary>
    public interface IColorEstimatorFactory
    {
    }

    public class ColorEstimatorFactory : IColorEstimatorFactory
    {
    }

    /// <summary>The client's decoding service: one colour estimator factory; its own tools interface; nothing to release.</summary>
    public class DecodingClientService : IDecodingClientService, IApp
    {
        public IApp GetToolsInterface()
        {
            return this;
        }

        private readonly IColorEstimatorFactory _colorEstimatorFactory = new ColorEstimatorFactory();

        public IColorEstimatorFactory GetColorEstimatorFactory()
        {
            return _colorEstimatorFactory;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The services the client's settings are read through: set once at start, before any setting is read.</summary>
    public static class ClientSettings
    {
        public static IAuthorizator Authorizator { get; private set; }

        public static IGeneralConfigParamsReader GeneralConfigReader { get; private set; }

        public static void SetDependencies(IAuthorizator authorizator, IGeneralConfigParamsReader generalConfigReader)
        {
            Authorizator = authorizator;
            GeneralConfigReader = generalConfigReader;
        }
    }
}

namespace Gardalor.Config
{
    /// <summary>The client's local settings the viewers read; its callers only pass it on.</summary>
    public interface IClientLocalConfigReader
    {
    }

    public class ClientLocalConfigReader : IClientLocalConfigReader
    {
    }
}

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>Keeps the viewers of one window in step; its callers only pass it on.</summary>
    public interface ISynchronizationService
    {
    }

    public class SynchronizationService : ISynchronizationService
    {
    }

    /// <summary>Gives the viewers their frames; its callers only pass it on.</summary>
    public interface IFrameProvidingService
    {
    }

    public class FrameProvidingService : IFrameProvidingService
    {
    }
}

namespace Gate.VideoBridge.Services
{
    /// <summary>The mode the program runs in (the bridge: GateAppMode); the viewers are made with it.</summary>
    public interface IAppMode
    {
    }

    public class GateAppMode : IAppMode
    {
    }

    /// <summary>Makes the client's service clients; its callers only register it.</summary>
    public interface IServiceBuilderFactory
    {
    }

    public class ServiceBuilderFactory : IServiceBuilderFactory
    {
    }

    /// <summary>What the client framework is started with; its callers only register it.</summary>
    public interface IClientFrameworkInitParamsSupplier
    {
    }

    public class ClientFrameworkInitParamsSupplier : IClientFrameworkInitParamsSupplier
    {
    }

    /// <summary>Tells that the program has started: written to the bridge's log.</summary>
    public static class AppStartupNotifier
    {
        public static void NotifyStarted()
        {
            Log.PrintMessage("Gate video bridge started");
        }
    }

    /// <summary>The servers the bridge's system events channel talks to (SyncThread's).</summary>
    internal class GateCommonConfigModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<IServerUrlRegistry, ServerUrlsRegistry>();
        }
    }

    /// <summary>The configuration services over the common configuration: channels, their servers, the users.</summary>
    internal class ConfigProvidingClientServicesModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<IServerForChannelResolver, ServerForChannelResolver>();
            registry.Register<IAuthorizator, Authorizator>();
            registry.Register<IClientLocalConfigReader, ClientLocalConfigReader>();
        }
    }

    /// <summary>
    /// Frames and archive of the channels: the archive infos of the servers, archive frames asked of the channel's
    /// server (098's HlsArchiveFramesReceiverFabric does that work), the viewers' frame and synchronization services.
    /// </summary>
    internal class RealTimeFrameProvidingClientServicesModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<IArchiveServerInfoSource, ArchiveServerInfoSource>();
            registry.Register<ArchiveFramesReceiverFabric, SymeZo.Hls.HlsArchiveFramesReceiverFabric>();
            registry.Register<IFrameProvidingService, FrameProvidingService>();
            registry.Register<ISynchronizationService, SynchronizationService>();
        }
    }

    /// <summary>The client framework's decoding service.</summary>
    internal class ClientFrameworkFacadeModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<IDecodingClientService, DecodingClientService>();
        }
    }

    /// <summary>The renderer of the viewers.</summary>
    internal class GuiModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<IGlobalRenderService, GlobalRenderService>();
        }
    }

    /// <summary>The bridge's mode (GateAppMode) is registered by GateVideoBridgeModule itself: this module registers nothing.</summary>
    internal class GateAppModeModule : RegistrationModule
    {
    }

    /// <summary>The bridge follows its server through SyncThread's system events: this module registers nothing.</summary>
    internal class ServerAvailabilityModule : RegistrationModule
    {
    }
}
