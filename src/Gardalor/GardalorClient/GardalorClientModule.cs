/*
 * Declares the client's dependency composition: RegisterModules lists the feature modules to load,
 * and RegisterServices maps service interfaces to the concrete classes the container will supply.
 * Both receive the registries and an execution context from the container builder that App passes
 * this type to, and neither of them reads the context. Most services are registered by type for
 * the container to construct; the single-server config reader alone is created here and registered
 * as a ready instance.
 */
namespace Gardalor.GardalorClient
{
    using Gardalor.Archive.Services.Report;
    using Gardalor.ArchiveVideoReport;
    using Gardalor.Config;
    using Gardalor.ConfigProviding;
    using Gardalor.Connections.ArchiveSearch;
    using Gardalor.GUI;
    using Gardalor.GUI.Archive.Report;
    using Gardalor.GUI.Common.ClientConfig;
    using Gardalor.GUI.FragmentsMode;
    using Gardalor.GUI.Reports;
    using Gardalor.GUI.TimeZones;
    using Gardalor.GUI.Watermarks;
    using Gardalor.Interesting.ArchiveSearch.Reports;
    using Gardalor.LanguageProviding;
    using Gardalor.PlaceToRun.ApplicationStorage;
    using Gardalor.PlaceToRun.PlatformService;
    using Gardalor.RealTimeFrameProviding;
    using Gardalor.ThreadHandling;
    using Gardalor.VideosReport.VideoProvider;
    using Gardalor.VideosReport.VideoStitching;
    using global::GUISDK;
    using global::GUISDK.GuiEngine;
    using global::GUISDK.SmallSearchResultsContainer;
    using global::GUISDK.WatermarkContainer;
    using global::GUISDK.WorkWithArchive;

    internal class GardalorClientModule : RegistrationModule
    {
        /// <summary>
        /// Only adds module types to the registry; it constructs none of them here.
        /// </summary>
        public override void RegisterModules(ModuleRegistry moduleRegistrator, ExecutionContext environment)
        {
            moduleRegistrator.Register<PlatformServiceModule>();
            moduleRegistrator.Register<ApplicationStorageModule>();
            moduleRegistrator.Register<ConfigProvidingModule>();
            moduleRegistrator.Register<ArchiveSearchModule>();
            moduleRegistrator.Register<ThreadHandlingModule>();

            moduleRegistrator.Register<ReportModule>();
            moduleRegistrator.Register<GuiModule>();

            // The common config module is specialised with CommonConfigController, the same class
            // that RegisterServices maps to ICommonConfigController below.
            moduleRegistrator.Register<CommonConfigModule<CommonConfigController>>();

            moduleRegistrator.Register<LanguageProvidingModule>();
        }

        public override void RegisterServices(ServiceRegistry2 serviceRegistrator, ExecutionContext environment)
        {
            // Each Register<TService, TImpl> call maps an interface to the class the container
            // builds when that interface is requested.
            serviceRegistrator.Register<IPlatformService, PlatformService>();
            serviceRegistrator.Register<ISharedMemoryBufferService, SharedMemoryBufferService>();
            serviceRegistrator.Register<IReport, ArchiveReport>();
            // RtChannelProvider backs both the provider and the controller interfaces; whether
            // consumers share one object depends on the container's lifetime rules.
            serviceRegistrator.Register<IRtChannelsProvider, RtChannelProvider>();
            serviceRegistrator.Register<IRtChannelsController, RtChannelProvider>();

            // The local variable is used only for this registration, so any consumer asking for
            // ISingleServerConfigReader receives this one object.
            var serverConfigService = new SingleServerConfigReader();
            serviceRegistrator.RegisterInstance<ISingleServerConfigReader>(serverConfigService);
            
            serviceRegistrator.Register<ICommonConfigController, CommonConfigController>();
            serviceRegistrator.Register<IClientConfigRootPathProvider, ClientConfigRootPathProvider>();

            serviceRegistrator.Register<IWindowPresenter, WindowPresenter>();
            serviceRegistrator.Register<IVideosWatermarkContainer, VideosWatermarkContainer>();
            serviceRegistrator.Register<ISmallSearchResultContainer, SmallSearchResultContainer>();
            serviceRegistrator.Register<ISmallSearchResultsPool, SmallSearchResultsPool>();
            serviceRegistrator.Register<IUserInteractiveService, UserInteractiveService>();
            serviceRegistrator.Register<IVideoStitchingEngineFactory, VideoStitchingEngineFactory>();
            serviceRegistrator.Register<IArchivePreviewProvider, ArchivePreviewProvider>();
            // Registering the concrete type as well lets consumers depend on
            // ArchivePreviewProvider directly, not only through IArchivePreviewProvider.
            serviceRegistrator.Register<ArchivePreviewProvider, ArchivePreviewProvider>();
            serviceRegistrator.Register<IWaterMarkImageProvider, WaterMarkImageProvider>();
            serviceRegistrator.Register<IClientConfigFilesProvider, ClientConfigFilesProvider>();
            serviceRegistrator.Register<IClientConfigsProvider, ClientConfigsProvider>();
            serviceRegistrator.Register<IClientTimeZoneSettingsProvider, ClientTimeZoneSettingsProvider>();
        }
    }
}
