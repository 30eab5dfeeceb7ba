/*
 * Builds the server side from configuration child modules, then maps service interfaces to
 * implementations and adds one packet handler. ReserveService, FrameSource and RtChannelsProvider
 * each back two interfaces.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ClientServer.ServerUpdate;


public class ServerComponentsModule 
    : ModuleBase
{
    public override void RegisterModules(IRegistrationBuilder builder, IResolveContext context)
    {
        // Eleven specific configuration modules come first, then the generic common-settings
        // module typed on ConfigSettings.
        builder.AddModule<ConnectionConfigModule>();
        builder.AddModule<ServerConfigModule>();
        builder.AddModule<ClientConfigModule>();
        builder.AddModule<DatabaseConfigModule>();
        builder.AddModule<NetworkConfigModule>();
        builder.AddModule<ChannelConfigModule>();
        builder.AddModule<FrameConfigModule>();
        builder.AddModule<UpdateConfigModule>();
        builder.AddModule<SecurityConfigModule>();
        builder.AddModule<ConfigStorageModule>();
        builder.AddModule<AuxiliaryConfigModule>();
        builder.AddModule<CommonConfigModule<ConfigSettings>>(); // Общие настройки
    }
    
    public override void RegisterBindings(IBindingBuilder builder, IResolveContext context)
    {
        builder.Bind<IConfigRegistration, ConfigRegistration>();
        builder.Bind<IReserveService, ReserveService>();
        // ReserveService also serves IReserveMonitor, and whether both resolve to one instance is
        // left to the container's defaults.
        builder.Bind<IReserveMonitor, ReserveService>();
        builder.Bind<IChannelFactory, ChannelFactory>();
        builder.Bind<IFrameSource, FrameSource>();
        builder.Bind<IFrameSourceController, FrameSource>();
        builder.Bind<IUpdateSource, UpdateSource>();
        
        builder.Bind<IServerReserving, IServerReserving2>();
        
        builder.Bind<IRtChannelsProvider, RtChannelsProvider>();
        
        builder.Bind<IRtChannelsController, RtChannelsProvider>();
        
        // ConfigSettings, the type given to CommonConfigModule above, also serves as the common
        // config controller.
        builder.Bind<ICommonConfigController, ConfigSettings>();
        
        builder.Bind<IPushHandler, PushHandler>();
    }


    public override void RegisterHandlers(IHandlerBuilder builder, IResolveContext context)
    {
        // The push-update request processor is added as a handler, apart from the IPushHandler
        // binding.
        builder.AddHandler<PushServerUpdatePacketRequestProcessor>();
    }
}
