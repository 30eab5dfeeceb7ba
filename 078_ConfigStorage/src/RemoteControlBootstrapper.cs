/*
 * Bootstraps the remote-control module in the order the host calls it. It maps service interfaces
 * to implementations, creates a dedicated ExternalCommands logger for the command executor, binds
 * remote command names to processor types, and releases the camera resource resolver on shutdown.
 * Initialization does nothing.
 */
using Gardalor;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.ConfigProviding;
using Gardalor.Frozen.ConfigStorage;

internal class RemoteControlBootstrapper : ModuleBootstrapperBase
{
    public override void OnInitializing(InitializingContext context, BootstrapArguments args)
    {
    }

    /// <summary>
    /// Each call maps the first type, as the requested service, to the second, as the
    /// implementation built for it.
    /// </summary>
    public override void RegisterServices(ServiceRegistrar b, BootstrapArguments args)
    {
        b.RegisterType<ServerConfigUpdaterProvider, ServerConfigUpdater>();
        b.RegisterType<IServerConfigProviderSource, ServerConfigManager>();
        b.RegisterType<IConfigSynchronizer, VideowallService>();
        b.RegisterType<IConfigService, SingleServerConfigService>();
        b.RegisterType<IPluginConfigDataService, PluginConfigService>();
        b.RegisterType<IServerConfigService, ServerConfigService>();
        b.RegisterType<IDeviceRegistry, MobilePushDeviceRegistry>();
        b.RegisterType<IPluginConfigDataService, PluginConfigService>();
        b.RegisterType<IStorageService, StorageAccessService>();

        // The log path is set before the logger is fetched on the next line, so the logger handed
        // to the executor already writes to the ExternalCommands log with this entry pattern.
        ErrorReporter.SetLogPath("ExternalCommands", "[%date]%n%message%n%n");
        IMcLogger logger = ErrorReporter.GetLogger("ExternalCommands");

        // One executor instance is registered, so every consumer that resolves
        // CommandProcessorExecContext shares it and its logger.
        b.RegisterInstance<CommandProcessorExecContext>(new ChannelCommandExecutor(logger));

        b.RegisterType<RequestValidator, AccessValidator>();
        b.RegisterType<IServersConfigReader, ServersConfigReader>();
        b.RegisterType<ISingleUserConfigHashService, SingleUserConfigHashProvider>();
    }

    public override void RegisterRemoteCommands(RemoteCommandRegistrar commands, BootstrapArguments args)
    {
        // The default processors are added first, then each named processor. The string is the
        // command name that selects that processor type when a remote request arrives.
        commands.AddProcessors(DefaultCommandProcessors.Create());
        commands.RegisterProcessor<ProfileListProcessor>("getprofiles");
        commands.RegisterProcessor<ExternalAlarmStartProcessor>("externalalarmstart");
        commands.RegisterProcessor<ExternalAlarmEndProcessor>("externalalarmend");
        commands.RegisterProcessor<ArchiveRecordingCommand>("recording");
        commands.RegisterProcessor<RecordingModeCommand>("recordingondevice");
        commands.RegisterProcessor<TimeSyncProcessor>("settime");
        commands.RegisterProcessor<ArchiveCheckCommand>("findarchive");
        commands.RegisterProcessor<ServerTimeProcessor>("gettime");
        commands.RegisterProcessor<ChannelStatesProcessor>("getchannelsstates");
        commands.RegisterProcessor<ArchiveRecordRateProcessor>("disablelimitarchiverecordrate");
        commands.RegisterProcessor<EventDescriptionsProcessor>("getallregisteredevents");
        commands.RegisterProcessor<ArchiveMarkCommand>("createarchivemark");
        commands.RegisterProcessor<ExternalEventProcessor>("generateexternalevent");
        commands.RegisterProcessor<DigitalOutputProcessor>("setdeviceoutput");
        commands.RegisterProcessor<SelfDiagnosticsActionProcessor>("simulateproblem");
        commands.RegisterProcessor<SelfDiagnosticsIssuesJsonProcessor>("getissues");
        commands.RegisterProcessor<SetProfileProcessor>("setprofile");
        commands.RegisterProcessor<ClearGridProcessor>("cleargrid");
        commands.RegisterProcessor<GetAvailableGridsProcessor>("getgrids");
        commands.RegisterProcessor<GetGridInfoProcessor>("getcurrentgrid");
        commands.RegisterProcessor<SetGridProcessor>("setgrid");
        commands.RegisterProcessor<SetViewerInCellProcessor>("setcell");
        commands.RegisterProcessor<RemoveViewerInCellProcessor>("clearcell");
        commands.RegisterProcessor<SetGuardianModeProcessor>("setguardian");
    }

    public override void OnFinalizing(FinalizingContext context, BootstrapArguments args)
    {
        // On shutdown, only the camera resource resolver is released explicitly; the other
        // registrations are left to the container.
        context.ReleaseService<CameraResourceResolver>();
    }
}
