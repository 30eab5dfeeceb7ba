/*
 * Hands the WPF startup and exit events to an AppViewModel, which decides how the application
 * runs, and ends the application through Current.Shutdown if either step throws.
 */
using System.Windows;

namespace HelpViewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public AppViewModel ViewModel { get; private set; }


        void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                ViewModel = new AppViewModel();
                ViewModel.Start(e);
            }
            catch
            {
                Current.Shutdown();
            }
        }

        void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                // If the AppViewModel constructor threw at startup, ViewModel is still null, so
                // this call throws and lands in the catch.
                ViewModel.Exit();
            }
            catch
            {
                Current.Shutdown();
            }
        }
    }
}
