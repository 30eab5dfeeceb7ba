/*
 * Application class: the constructor applies the tablet-support workaround first, and startup runs
 * the settings actions built from the command-line arguments, initializes login localization and
 * then opens the main window.
 */
using System.Windows;
using Gardalor;
using Gardalor.GUI;
using GUISDK;
using Gardalor.MonitoringClient;

namespace MonitoringClient
{
    public partial class App : Application
    {
        public App()
        {
            SensorScreenHelper.FixWpfTabletSupportProblems();
        }

		/// <summary>
		/// При запуске программы
		/// </summary>
		private void App_OnStartup(object sender, StartupEventArgs e) 
		{
            new SettingsEditor(new WindowsUserSettingsProvider(), new CommandLineArgs(e.Args, true)).ProcessSettingsActions();

            LoginLocalizationManager.Initialize();
			
			MainWindow window = new MainWindow();

			// сразу всегда открываем окно в обычном режиме
			window.Show();
		}
	}
}
