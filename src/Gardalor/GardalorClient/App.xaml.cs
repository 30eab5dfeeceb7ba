/*
 * Runs the WPF client's application lifecycle. On startup it applies GUI SDK styles, then builds a
 * dependency container from GardalorClientModule with the command-line arguments and starts it; if
 * any of this throws, the process exits. The _started flag is set only after a successful start,
 * gates activation logging and is cleared on exit before the container is released. Unhandled
 * dispatcher exceptions are logged and swallowed, session-ending requests are always cancelled,
 * and a user-style exit is triggered only on system shutdown.
 */
namespace Gardalor.GardalorClient
{
    using System;
    using System.Windows;
    using System.Windows.Threading;
    using Gardalor.GUI;
    using Gardalor.GUI.Themes;
    using global::Common.Logging;
    using global::GUISDK;

    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Volatile flag read by several event handlers; it is true only between a completed
        /// _app.Start() and application exit.
        /// </summary>
        private volatile bool _started;
        private IMcLogger _logger;
        private AppContainer _app;
        private ClientConstructor _clientConstructor;

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            SensorScreenHelper.FixWpfTabletSupportProblems();

            _logger = LoggerFactory.GetLogger();

            try
            {
                Profile.Start("StartClient");

                if (!_started)
                {
                    // инициализация не позволяет переопределить стили, принадлежащие к модулям библиотек
                    // из стандартных стилей можно только расширить 
                    GuiSdkStyleDictionary.ApplyTemplates(Current);
                }

                Profile.WriteExeptions = true;


                Dispatcher.Thread.Name = "Main";
                _clientConstructor = new ClientConstructor();

                _app = AppContainer.BuildContainer<GardalorClientModule>(_clientConstructor, new CommandLineOptions(e.Args, false));
                _app.Start();
                // Set only after Start returns, so a start that throws leaves activation and
                // deactivation logging switched off.
                _started = true;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Initialization error.");

                // The process is terminated here rather than left running without a container.
                Environment.Exit(0);
            }
        }

        private void ApplicationDispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            LoggerFactory.GetLogger().LogWarning(string.Format("Unprocessed exception. \n{0}",
                e.Exception.ToString()));

            // Marking the exception handled keeps the WPF dispatcher running instead of letting
            // the application terminate.
            e.Handled = true;
        }

        private void ApplicationSessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Cancelling first means Windows is always asked to wait; when the reason is shutdown,
            // the application closes itself through ExitByUser instead.
            e.Cancel = true;

            if (e.ReasonSessionEnding == ReasonSessionEnding.Shutdown)
            {
                _logger.LogInfo("Attempt to close the Windows session.Allowed.");
                try
                {
                    //GardalorClient'ом управляет окно, которое не закрывается после остановки сервера.
                    //Оно должно закрыться, если выключился комп, поэтому оно будет закрыто принудительно.
                    //Отчёты о том почему нужно перед этим закрыться: 4358225, 6072302
                    _clientConstructor.ExitByUser();
                }
                catch (NullReferenceException exc) //может возникнуть если GUI еще не успел создаться   
                {
                    // Reached when ExitByUser is called before startup has assigned
                    // _clientConstructor, because the null field throws.
                    LoggerFactory.GetLogger().LogWarning("We notify the main control of closure " + exc);
                }
            }
            else
            {
                _logger.LogInfo("Attempt to close the Windows session.Denied.");
            }
        }

        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            _started = false;
            _app.Release(0, "");
            Environment.Exit(0);
        }

        private void ApplicationActivated(object sender, EventArgs e)
        {
            if (!_started)
            {
                return;
            }

            _logger?.LogInfo("Application activated.");
        }

        private void ApplicationDeactivated(object sender, EventArgs e)
        {
            if (!_started)
            {
                return;
            }

            _logger?.LogInfo("Application deactivated.");
        }
    }
}
