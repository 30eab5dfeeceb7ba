/*
 * Starts the bridge application when WPF starts up and assembles its services. Application_Startup
 * passes a new AppConstructor and the parsed command line to CameraServiceFactory.RunService,
 * starts the returned ServiceRun and shows the main window, and Application_Exit stops that run.
 * AppConstructor.Construct takes services from the locator, fills the static Kostyl holders and
 * the video viewer injector, and allows only one running instance through a named mutex. It then
 * loads settings, builds the tray icon and starts SyncThread. Run uses fields that Construct
 * assigns, so Construct must run first, and Release tears down what Construct created.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding.Requests.Server.ArchiveInfo;
using Gardalor.GUI;
using Gardalor.GUI.MainWindow;
using Gardalor.MacroscopOrionBridge.Properties;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using IApplicationConstructor = IChannelEvents;
using IServiceRegistrator = ServiceRegistry2;
using IApplicationTerminator = ApplicationTerminator;

namespace Gardalor.MacroscopOrionBridge
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Kept so that Application_Exit stops the same service run that startup started.
        /// </summary>
        private ServiceRun _gardalorApp;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            IApplicationConstructor appContructor = new AppConstructor();
            _gardalorApp = CameraServiceFactory.RunService<OrionBridgeAppModule>(appContructor, new CommandLineOptions(e.Args, true));
            // The service run is started before the main window is shown and registered.
            _gardalorApp.Start();
            WindowsManager.ShowAndRegistrMainWindow();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {            
            _gardalorApp.Stop();
        }
    }

    internal class AppConstructor : IApplicationConstructor
    {
        /// <summary>
        /// Held in a field for the whole process lifetime so the named mutex stays open. Other
        /// instances detect this one by the mutex existing, not by ownership, which is why
        /// initiallyOwned is false.
        /// </summary>
        private Mutex mutex;
        private IDecodingClientService _decodingClientService;
        private IArchiveInfoService _archiveInfoService;
        private ICommonConfigController _commonConfigController;
        
        /// <summary>
        /// Registers no services of its own, so every service used in Construct must be supplied by
        /// the locator.
        /// </summary>
        public void Registrate(IServiceRegistrator serviceRegistrator)
        {
        }

        public void Construct(IServiceLocator serviceLocator)
        {
            _commonConfigController = serviceLocator.Locate<ICommonConfigController>();
            _archiveInfoService = serviceLocator.Locate<IArchiveInfoService>();
            IServersConfigProvider serversConfigProvider = serviceLocator.Locate<IServersConfigProvider>();
            ICommonConfigProvider commonConfigProvider = serviceLocator.Locate<ICommonConfigProvider>();
            ISaveFileDialog saveFileDialog = serviceLocator.Locate<ISaveFileDialog>();
            IChannelsConfigReader channelsConfigReader = serviceLocator.Locate<IChannelsConfigReader>();
            IMultiServerConfigReader multiServerConfigReader = serviceLocator.Locate<IMultiServerConfigReader>();

            // These static holders are set on every start, even when the single-instance check
            // below later shuts the application down.
            Kostyl.CommonConfigReader = serviceLocator.Locate<ICommonConfigReader>();
            Kostyl.ChannelsConfigReader = channelsConfigReader;
            Kostyl.MultiServerConfigReader = multiServerConfigReader;

            _decodingClientService = serviceLocator.Locate<IDecodingClientService>();
            IPsnvImageEditor psnvImageEditor = serviceLocator.Locate<IPsnvImageEditor>();
            IGlobalRenderService globalRenderService = serviceLocator.Locate<IGlobalRenderService>();

            // The tools interface comes from the decoding client, so the decoding service has to
            // be located before the injector is built.
            IApp toolsInterface = _decodingClientService.GetToolsInterface();

            // Three of the arguments are null, so the injector singleton is built without those
            // dependencies.
            VideoViewerInitParamsDependencyInjector.InitSingleton(new VideoViewerInitParamsDependencyInjector(
                serversConfigProvider,
                channelsConfigReader,
                toolsInterface,
                psnvImageEditor,
                commonConfigProvider,
                globalRenderService,
                null,
                saveFileDialog,
                null,
                null,
                serviceLocator.Locate<IRtChannelsProvider>()
            ));


            // Starts as false so that an exception while creating the mutex is treated like
            // another instance running, which leads to shutdown.
            bool allowedNewInstance = false;
            try
            {
                // createdNew comes back false when a mutex with this name already exists, meaning
                // another instance still holds it open.
                mutex = new Mutex(false, "MacroscopOrionBridge", out allowedNewInstance);
                if (!allowedNewInstance)
                {
                    //wait for closing of the other application instance
                    for (int i = 0; i < 10; ++i)
                    {
                        // Each retry first closes this process's own handle, because otherwise
                        // that handle would keep the named mutex alive and the next check could
                        // never report it as new. Ten retries 500 ms apart give the other instance
                        // about five seconds to exit.
                        if (mutex != null)
                            mutex.Dispose();
                        ThreadUtils.SleepSmart(500);
                        mutex = new Mutex(false, "MacroscopOrionBridge", out allowedNewInstance);
                        if (mutex != null && allowedNewInstance) break;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogException(e, "Error checking whether another instance of the application is running.");
            }
            // Shutdown is requested and Construct returns early, so settings, the tray icon and
            // SyncThread are not created here. Release checks the tray icon, SyncThread and the
            // settings form for null before using them.
            if (!allowedNewInstance)
            {
                ErrorLogger.LogError("Another instance of the application has already been launched, closed");
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // If LoadSettings returns null, default settings are used, so Settings.Instance is
            // never null after this block.
            Settings.Instance = Settings.LoadSettings();
            if (Settings.Instance == null)
            {
                Settings.Instance = new Settings();
            }

            VideoServerBridge.Instance = new VideoServerBridge();
            SettingsForm.Instance = new SettingsForm();
            // The cast throws InvalidCastException if the located IRtChannelsProvider is not a
            // SyncThread.
            SyncThread.Instance = (SyncThread) serviceLocator.Locate<IRtChannelsProvider>();

            //=== TrayIcon ===========================================================================
            Kostyl.ChannelsSubMenu = new System.Windows.Forms.MenuItem("Каналы Macroscop");
            // The channels submenu starts out disabled.
            Kostyl.ChannelsSubMenu.Enabled = false;
            Kostyl.TrayIcon = new System.Windows.Forms.NotifyIcon();
            Kostyl.TrayIcon.Icon = Gate.VideoBridge.Properties.Resources.ProgramIcon;
            Kostyl.TrayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info; 
            Kostyl.TrayIcon.Text = "Интеграция Macroscop - АРМ \"Орион\"";
            Kostyl.TrayIcon.BalloonTipTitle = "Статус работы";
            Kostyl.TrayIcon.Visible = true;
            // Create a context menu for the tray icon
            Kostyl.TrayIcon.ContextMenu = new System.Windows.Forms.ContextMenu(new System.Windows.Forms.MenuItem[] 
            {
                Kostyl.ChannelsSubMenu,
                new System.Windows.Forms.MenuItem("-"),
                new System.Windows.Forms.MenuItem("Перезапустить...", delegate(Object snd, EventArgs ex) 
                { 
                    SyncThread.Instance.Restart(); 
                }),
                new System.Windows.Forms.MenuItem("Настройки интеграции...", delegate(Object snd, EventArgs ex) 
                { 
                    SettingsForm.Instance.Show();                            
                }),
                new System.Windows.Forms.MenuItem("Статус...", delegate(Object snd, EventArgs ex) 
                { 
                    MessageBox.Show(Kostyl.SyncThreadStatusToString(), "Статус", MessageBoxButton.OK, MessageBoxImage.Information); 
                }),				
                new System.Windows.Forms.MenuItem("О программе...", delegate(Object snd, EventArgs ex) 
                { 
                    new AboutWindow().Show(); 
                }),
                new System.Windows.Forms.MenuItem("-"),
                new System.Windows.Forms.MenuItem("Выход", delegate(Object snd, EventArgs ex) 
                {
                    System.Windows.Application.Current.Shutdown(); 
                })
            });
            // By default a WinForms NotifyIcon opens its context menu only on a right click. This
            // handler calls the non-public ShowContextMenu through reflection so that a left click
            // opens the same menu.
            Kostyl.TrayIcon.MouseUp += delegate(Object snd, System.Windows.Forms.MouseEventArgs args) 
            {
                if (args.Button == System.Windows.Forms.MouseButtons.Left) 
                {
                    // Show the context menu
                    var mi = typeof(System.Windows.Forms.NotifyIcon).GetMethod("ShowContextMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    mi.Invoke(Kostyl.TrayIcon, null);
                }
            };

            //=== Start ===========================================================================
            SyncThread.Instance.Start();
        }

        /// <summary>
        /// Starts the archive info service under a fresh Guid on each run. GetCommonConfig is
        /// passed as a delegate, so the config is read whenever the service calls it rather than
        /// once here.
        /// </summary>
        public void Run(IApplicationTerminator appTerminator)
        {
            IArchiveInfoRequestCreator requestCreator = new ClientAppArchiveInfoRequestCreator();
            _archiveInfoService.Start(Guid.NewGuid(), _commonConfigController.GetCommonConfig, requestCreator);
        }

        /// <summary>
        /// All steps share one try block, so an exception in an early step, such as disposing the
        /// decoding service, skips stopping SyncThread and closing the settings form. The error is
        /// only logged.
        /// </summary>
        public void Release()
        {
            try
            {
                _decodingClientService?.Dispose();
                if (Kostyl.TrayIcon != null)
                    Kostyl.TrayIcon.Dispose();
                if (SyncThread.Instance != null)
                    SyncThread.Instance.Stop();
                SettingsForm sf = SettingsForm.Instance;
                sf?.Close();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "Error in Application_Exit");
            }
        }
    }
}
