/*
 * Registers the plugin's services with the application injector and pairs each external command
 * name with the processor type that handles it. The domain injector gets no bindings. The
 * "ExternalCommands" logger is created from its format template before it is fetched and passed
 * into the one ChannelCommandService instance bound as CommandContext.
 */
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.Frozen.ConfigStorage;

internal class ExternalCommandInjectConfigurator : PluginInjectConfigurator
{
    public override void ConfigureDomainInject(IDomainInjector injector, PluginBinder binder)
    {
    }

    public override void ConfigureAppInject(IInjector injector, PluginBinder binder)
    {
        // These bindings supply the config storage chain that EngineInterface reads through
        // IConfigServiceHost, and the device registry kept by MobileDeviceStorage.
        injector.Bind<IConfigDataServiceFactory, ConfigDataServiceFactory>();
        injector.Bind<IServiceInitializer, ConfigStorageService>();
        injector.Bind<IConfigServiceHost, ServerConfigService>();
        injector.Bind<IPluginConfigDataService, PluginConfigStorage>();
        injector.Bind<IEngineInterface, EngineInterface>();
        injector.Bind<IMobileDeviceStorage, MobileDeviceStorage>();

        injector.Bind<IPluginConfigDataService, PluginConfigStorage>();
        injector.Bind<IStorageService, StorageService>();

        // The template writes the date, then the message, then a blank line for each entry.
        ErrorLogger.CreateLoggerFromTemplate("ExternalCommands", "[%date]%n%message%n%n");
        var logger = ErrorLogger.GetLogger("ExternalCommands");
        // BindInstance binds this one object rather than a type, so it is built once here with the
        // logger.
        injector.BindInstance<CommandContext>(new ChannelCommandService(logger));

        injector.Bind<IRequestValidator, RequestAccessValidator>();
    }

    public override void ConfigureJson(JsonSetup jsonSetup, PluginBinder binder)
    {
        // The command type setting is added first; each later call pairs a processor type with the
        // lower-case command name given as its string.
        jsonSetup.AddJsonSetting(TypeOfJsonCommands.Create());
        
        jsonSetup.AddJsonSetting<MapListProcessor>("getprofiles");

        jsonSetup.AddJsonSetting<ExternalAlarmStartProcessor>("externalalarmstart");
        jsonSetup.AddJsonSetting<ExternalAlarmEndProcessor>("externalalarmend");

        jsonSetup.AddJsonSetting<ToggleRecordingCommandProcessor>("recording");
        jsonSetup.AddJsonSetting<SetRecordingModeCommandProcessor>("recordingondevice");

        jsonSetup.AddJsonSetting<SetTimeProcessor>("settime");

        // A name need not match its processor's type name: "findarchive" goes to
        // CheckArchiveProcessor and "disablelimitarchiverecordrate" to
        // LimitArchiveRecordRateProcessor.
        jsonSetup.AddJsonSetting<CheckArchiveProcessor>("findarchive");
        jsonSetup.AddJsonSetting<ServerTimeProcessor>("gettime");
        jsonSetup.AddJsonSetting<ChannelStatesProcessor>("getchannelsstates");

        jsonSetup.AddJsonSetting<LimitArchiveRecordRateProcessor>("disablelimitarchiverecordrate");
        jsonSetup.AddJsonSetting<EventDescriptionsProcessor>("getallregisteredevents");
        jsonSetup.AddJsonSetting<ArchiveMarkProcessor>("createarchivemark");
        jsonSetup.AddJsonSetting<ExternalEventProcessor>("generateexternalevent");

        jsonSetup.AddJsonSetting<SetDigitalOutputProcessor>("setdeviceoutput");
        jsonSetup.AddJsonSetting<SelfDiagnosticsProblemCheck>("simulateproblem");

        jsonSetup.AddJsonSetting<SelfDiagnosticsReportProcessor>("getissues");

        jsonSetup.AddJsonSetting<SetProfileProcessor>("setprofile");
        jsonSetup.AddJsonSetting<ClearGridProcessor>("cleargrid");
        jsonSetup.AddJsonSetting<GetAvailableGridsProcessor>("getgrids");
        jsonSetup.AddJsonSetting<GetGridInfoProcessor>("getcurrentgrid");
        jsonSetup.AddJsonSetting<SetGridProcessor>("setgrid");
        jsonSetup.AddJsonSetting<SetViewerInCellProcessor>("setcell");
        jsonSetup.AddJsonSetting<RemoveViewerInCellProcessor>("clearcell");
        jsonSetup.AddJsonSetting<SetGuardianModeProcessor>("setguardian");
    }
}
