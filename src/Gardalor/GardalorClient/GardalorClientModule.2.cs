/*
 * Describes the client's root module for the AppKernel built at startup. RegisterSubModules lists
 * the feature modules the kernel loads with it. RegisterServices binds service interfaces to the
 * implementations that other code resolves by interface.
 */
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.DataProviding;
using Gardalor.GUI;
using Gardalor.GUI.Archive.Report;
using Gardalor.GUI.Archive.Service;
using Gardalor.GUI.Backup.Scheduler;
using Gardalor.GUI.FragmentsMode;
using Gardalor.GUI.Reports;
using Gardalor.RealTimeFrameProviding;
using Gardalor.TimeTracking;
using GUISDK;
using GUISDK.GuiEngine;

namespace Gardalor.GardalorClient
{
	/// <summary>
	/// Passed as the generic argument to AppKernel.CreateAppKernel, so the kernel calls these
	/// overrides with its own registrator objects.
	/// </summary>
	internal class GardalorClientModule : AppModule
	{
		public override void RegisterSubModules(IAppModuleRegistrator moduleRegistrator, IAppEnvironment environment)
		{
			moduleRegistrator.RegisterModule<GuiAppTimeTrackingModule>();
			moduleRegistrator.RegisterModule<ArchiveBackupSchedulerModule>();
			moduleRegistrator.RegisterModule<AuthorizationModule>();
			moduleRegistrator.RegisterModule<MainWindowModule>();
			moduleRegistrator.RegisterModule<AdministrationToolsModule>();
			moduleRegistrator.RegisterModule<UserPermissionListenerModule>();
			moduleRegistrator.RegisterModule<DiagnosticsModule>();

			moduleRegistrator.RegisterModule<GuiModule>();

			// The common config module is parameterised with the client's data-accessor interface,
			// which also serves as the ICommonConfigController binding below.
			moduleRegistrator.RegisterModule<CommonConfigModule<IClientDataAccessor>>();
			moduleRegistrator.RegisterModule<UtilModule>();
		}

		public override void RegisterServices(IServiceRegistrator serviceRegistrator, IAppEnvironment environment)
		{
			serviceRegistrator.Register<IDiagnosticsService, DiagnosticsService>();
			serviceRegistrator.Register<IArchiveCleanupService, ArchiveCleanupService>();
			serviceRegistrator.Register<IReport, ArchiveReport>();
			// RealTimeFrameProvider is bound to both the channel-provider and the
			// channel-controller interface, so either one resolves to this class.
			serviceRegistrator.Register<IRtChannelsProvider, RealTimeFrameProvider>();
			serviceRegistrator.Register<IRtChannelsController, RealTimeFrameProvider>();
			// Unlike the type bindings, this reader is built here and registered as a ready
			// instance through RegisterOnly.
			var singleServerConfigReader = new SingleServerConfigReader();
			serviceRegistrator.RegisterOnly<ISingleServerConfigReader>(singleServerConfigReader);
			// The target here is an interface, not a class, so resolving ICommonConfigController
			// relies on IClientDataAccessor also being resolvable.
			serviceRegistrator.Register<ICommonConfigController, IClientDataAccessor>();
			serviceRegistrator.Register<IClientConfigRootPathProvider, ClientConfigRootPathProvider>();
			serviceRegistrator.Register<IWindowPresenter, WindowPresenter>();
			serviceRegistrator.Register<ICameraPreviewImageProvider, CameraPreviewImageProvider>();
			serviceRegistrator.Register<ICameraPreviewImageProviderForList, CameraPreviewImageProviderForList>();
			serviceRegistrator.Register<ICameraTooltipStorageAccessor, CameraTooltipStorageAccessor>();
			serviceRegistrator.Register<IUserInteractiveService, UserInteractiveService>();
			serviceRegistrator.Register<IGlobalAuthOnlyCommonTasksController, GlobalAuthOnlyCommonTasksController>();
			serviceRegistrator.Register<IArchivePreviewProvider, ArchivePreviewProvider>();
			serviceRegistrator.Register<IDiskUsageInfoProvider, DiskUsageInfoProvider>();
		}
	}
}
