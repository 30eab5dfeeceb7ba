/*
 * Builds the running bridge once the service container is ready. Construct resolves services,
 * loads settings and fills static holders, and opens a named-pipe host for the window presenter.
 * It then enforces a single running instance with a named mutex before creating the server bridge,
 * settings form, sync thread and tray icon. Run starts the archive info service with the resolved
 * common config, and Release tears down what Construct created. The static instances set here are
 * read by other types, such as RtChannelsProvider using ServerBridge.Instance, so the order of
 * these steps matters.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding.Requests.Server.ArchiveInfo;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Gate.VideoBridge.Common;
using Gate.VideoBridge.Gui;
using Gate.VideoBridge.Gui.Settings;
using GUISDK;
using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using GateVideoBridge = Gate.VideoBridge.Properties.Resources;
using GateVideoBridgeTrayContextMenuRes = Localization.Strings.Plugins.Integration.Gate.GateVideoBridge.TrayContextMenu;

namespace Gate.VideoBridge.Services
{
    using Common;
    using ServiceHost = System.ServiceModel.ServiceHost;

    
    class AppConstructor : IChannelEvents
    {
        /// <summary>
        /// Keeps the handle to the named Gate.VideoBridge mutex referenced for the life of this
        /// object, so a second process trying to create it sees that it already exists.
        /// </summary>
        Mutex mutex;
        IDecodingClientService _decodingClientService;
        IArchiveInfoService _archiveInfoService;
        ICommonConfigController _commonConfigController;
        ServiceHost windowServiceHost;

        public void Construct(IServiceLocator serviceLocator)
        {
            _commonConfigController = serviceLocator.Resolve<ICommonConfigController>();
            _archiveInfoService = serviceLocator.Resolve<IArchiveInfoService>();
            _decodingClientService = serviceLocator.Resolve<IDecodingClientService>();
            IAuthorizator authorizator = serviceLocator.Resolve<IAuthorizator>();
            IGeneralConfigParamsReader generalConfigReader = serviceLocator.Resolve<IGeneralConfigParamsReader>();
            // ClientSettings receives its authorization and general config dependencies before the
            // bridge settings are loaded and before any form below is created.
            ClientSettings.SetDependencies(authorizator, generalConfigReader);

            IClientLocalConfigReader localConfigReader =
                serviceLocator.Resolve<IClientLocalConfigReader>();
            IChannelsConfigReader channelsConfigReader = serviceLocator.Resolve<IChannelsConfigReader>();
            IColorEstimatorFactory colorEstimatorFactory = _decodingClientService.GetColorEstimatorFactory();

            ISynchronizationService synchronizationService = serviceLocator.Resolve<ISynchronizationService>();
            IFrameProvidingService frameProvidingService = serviceLocator.Resolve<IFrameProvidingService>();
            IGlobalRenderService renderService = serviceLocator.Resolve<IGlobalRenderService>();
            IAppMode appMode = serviceLocator.Resolve<IAppMode>();

            var realTimeCameraChannelsProvider  = (RtChannelsProvider)serviceLocator.Resolve<IRtChannelsProvider>();
            IClientConfigRootPathProvider clientConfigRootPathProvider1 =
                serviceLocator.Resolve<IClientConfigRootPathProvider>();
            GateVideoBridgeSettings.LoadSettings(clientConfigRootPathProvider1);
            SdkGui.InitializeStandartResources();

            // The injector bundles the resolved readers and services with the concrete channel
            // provider and is handed to InitSingleton before the settings form and tray icon are
            // built.
            var injector = new VideoViewerInitParamsDependencyInjector(localConfigReader, channelsConfigReader,
                colorEstimatorFactory, synchronizationService, frameProvidingService, renderService, null, appMode,
                null, null, realTimeCameraChannelsProvider);
            VideoViewerInitParamsDependencyInjector.InitSingleton(injector);

            ArchiveFramesReceiverFabric archiveFramesReceiverFabric = serviceLocator.Resolve<ArchiveFramesReceiverFabric>();
            IMultiServerConfigReader multiServerConfigReader = serviceLocator.Resolve<IMultiServerConfigReader>();
            WindowPresenterService service = new WindowPresenterService(realTimeCameraChannelsProvider, archiveFramesReceiverFabric, channelsConfigReader, multiServerConfigReader, null);
            // The same WindowPresenterService object that is later passed to SyncThread is hosted
            // on the local named-pipe base address under the relative endpoint GateBridge, and the
            // host is opened before the single-instance check.
            windowServiceHost = new ServiceHost(service, new Uri("net.pipe://localhost"));
            windowServiceHost.AddServiceEndpoint(typeof(IWindowPresenterService), new NetNamedPipeBinding(), "GateBridge");
            windowServiceHost.Open();

            Kostyl.ChannelsConfigReader = channelsConfigReader;
            Kostyl.MultiServerConfigReader = multiServerConfigReader;

            bool createdNew = false;
            try
            {
                // If the named mutex already exists, createdNew comes back false and the loop
                // retries up to 10 times, 500 ms apart, giving an earlier instance about 5 seconds
                // to exit before this one gives up.
                this.mutex = new System.Threading.Mutex(false, "Gate.VideoBridge", out createdNew);
                // если не получили ==
                if (!createdNew)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (this.mutex != null)
                        {
                            // The own handle must be closed before retrying, because createdNew is
                            // true only when no handle to the named mutex remains open; keeping
                            // this one would make every retry report false.
                            this.mutex.Dispose();
                        };
                        // ожидаем перед следующей попыткой ==
                        ThreadUtils.SleepSmart(500);
                        this.mutex = new System.Threading.Mutex(false, "Gate.VideoBridge", out createdNew);
                        // если получили==
                        if ((this.mutex != null) & createdNew)
                        {
                            break;
                        };
                    };
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred while checking for running of another application instance.");
            };
            // An exception thrown by the mutex calls also leaves createdNew false, so both a held
            // mutex and a failed check end in shutdown without creating the remaining objects.
            if (!createdNew)
            {
                Log.PrintMessage("Another application instance is running, closing of current application...");
                System.Windows.Application.Current.Shutdown();
                return;
            };

            // ServerBridge.Instance must exist before RtChannelsProvider creates its first
            // channel, since channels are built through it.
            ServerBridge.Instance = new ServerBridge();
            SettingsForm.Instance = new SettingsForm();
            ICommonConfigController commonConfigController = serviceLocator.Resolve<ICommonConfigController>();
            ServerUrlStorage serverUrlStorage = serviceLocator.Resolve<ServerUrlStorage>();
            SyncThread.Instance = new SyncThread(commonConfigController, realTimeCameraChannelsProvider, service, serverUrlStorage);
            Kostyl.TrayIcon = new NotifyIcon();
            Kostyl.TrayIcon.Icon = GateVideoBridge.ProgramIcon;
            Kostyl.TrayIcon.BalloonTipIcon = ToolTipIcon.Info;
            Kostyl.TrayIcon.Text = GateVideoBridgeTrayContextMenuRes.TrayTitle;
            Kostyl.TrayIcon.BalloonTipTitle = GateVideoBridgeTrayContextMenuRes.BalloonTipTitle;
            Kostyl.TrayIcon.Visible = true;
            Kostyl.TrayIcon.ContextMenu = new System.Windows.Forms.ContextMenu(
                new MenuItem[] {
                    new MenuItem(GateVideoBridgeTrayContextMenuRes.SettingsMenuItem, (snd,ex)=> {SettingsForm.Instance.Show(); }),
                    new MenuItem("-"),
                    new MenuItem(GateVideoBridgeTrayContextMenuRes.RestartMenuItem, (snd,ex)=> {SyncThread.Instance.Restart(); }),
                    new MenuItem(GateVideoBridgeTrayContextMenuRes.ExitMenuItem, (snd,ex)=> {System.Windows.Application.Current.Shutdown(); })
                });
            // A left click calls NotifyIcon's non-public ShowContextMenu through reflection so the
            // menu opens on either button; right clicks already open it through the ContextMenu
            // property.
            Kostyl.TrayIcon.MouseUp += (snd, args) =>
            {
                if (args.Button == MouseButtons.Left)
                {
                    MethodInfo methodInfo = typeof(NotifyIcon).GetMethod("ShowContextMenu", System.Reflection.BindingFlags.Instance | BindingFlags.NonPublic);
                    methodInfo.Invoke(Kostyl.TrayIcon, null);
                }
            };

            // start
            SyncThread.Instance.Start();
            // Starting comes last, after every static instance that the tray menu handlers use has
            // been assigned.
            ApplicationStartScheduler.ScheduleApplicationStart();
        }

        /// <summary>
        /// A fresh Guid is generated on every call, and GetCommonConfig is passed as a delegate
        /// rather than as a config value taken at this moment.
        /// </summary>
        public void Run(ApplicationTerminator appTerminator)
        {
            IArchiveInfoRequestCreator archiveInfoRequestCreator = new ClientAppArchiveInfoRequestCreator();
            _archiveInfoService.Start(Guid.NewGuid(), _commonConfigController.GetCommonConfig, archiveInfoRequestCreator);
        }

        /// <summary>
        /// Each resource is null-checked, so Release copes with a Construct that returned early at
        /// the mutex check; with a single try, one failing step skips the steps after it, and the
        /// error is only logged.
        /// </summary>
        public void Release()
        {
            try
            {
                windowServiceHost?.Close();
                _archiveInfoService?.Release();
                _decodingClientService?.Dispose();
                if (Kostyl.TrayIcon != null) Kostyl.TrayIcon.Dispose();
                if (SyncThread.Instance != null) SyncThread.Instance.Stop();
                SettingsForm settingsForm = SettingsForm.Instance;
                if (settingsForm != null)
                {
                    settingsForm.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in Application_Exit");
            }
        }
    }
}
