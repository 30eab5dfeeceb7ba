/*
 * Starts and stops the video bridge from WPF application events. Main builds the App and runs its
 * message loop. On startup, the camera service factory builds the service from an AppConstructor
 * and the command-line arguments, and the service is started and startup is reported. On exit, the
 * same service instance, kept in a field, is stopped.
 */
using Gardalor;
using Gate.VideoBridge.Services;
using System;
using System.Windows;
using GardalorApp = ServiceRun;
using AppCreationParams = CommandLineOptions;

namespace Gate.VideoBridge
{
    public partial class App : Application
    {
        GardalorApp _gardalorApp;

        void Application_Startup(object sender, StartupEventArgs e)
        {
            AppConstructor constructor = new AppConstructor();
            AppCreationParams appCreationParams = new AppCreationParams(e.Args, true);

            _gardalorApp = CameraServiceFactory.RunService<GateVideoBridgeModule>(constructor, appCreationParams);

            _gardalorApp.Start();
            AppStartupNotifier.NotifyStarted();
        }

        void Application_Exit(object sender, ExitEventArgs e)
        {
            // This relies on startup having assigned _gardalorApp; an exit before that point throws
            // here.
            _gardalorApp.Stop();
        }

        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
