using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Localization;
using Microsoft.Win32;

namespace Gardalor.GUI
{
    /// <summary>The client screens' common helpers: messages to the user, the UI thread, the element's window.</summary>
    public static class GUIcommon
    {
        /// <summary>A message to the user, over the window of the element given (none: the program's).</summary>
        public static void ShowInfo(DependencyObject owner, string text)
        {
            InvokeIfRequired(() =>
            {
                var window = owner == null ? null : owner as Window ?? FindAncestor<Window>(owner);
                if (window != null)
                    MessageBox.Show(window, text, window.Title);
                else
                    MessageBox.Show(text);
            });
        }

        /// <summary>The nearest element of the type above the element (its visual, else its logical parents); null when none.</summary>
        public static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            var current = element;
            while (current != null)
            {
                var parent = current is Visual ? VisualTreeHelper.GetParent(current) : null;
                current = parent ?? LogicalTreeHelper.GetParent(current);
                if (current is T)
                    return (T)current;
            }
            return null;
        }

        /// <summary>Runs the action on the program's UI thread, at once when this is that thread.</summary>
        public static void InvokeIfRequired(Action action)
        {
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>Runs the action on the program's UI thread, later when this is another thread.</summary>
        public static void BeginInvokeIfRequired(Action action)
        {
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        /// <summary>An error of a screen: logged, and its message shown to the user.</summary>
        public static void Catch(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
            ShowInfo(null, exception.Message);
        }
    }

    /// <summary>An error the user is to see: logged and shown with its message.</summary>
    public static class ExceptionWindow
    {
        public static void Show(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
            GUIcommon.ShowInfo(null, string.IsNullOrEmpty(message) ? exception.Message : message + Environment.NewLine + exception.Message);
        }
    }

    /// <summary>The client screens' log.</summary>
    public static class Log
    {
        public static void Err(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
        }
    }

    /// <summary>A command that runs the action given; it can always run.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    public enum WaitDialogStyle
    {
        Standard,
    }

    /// <summary>
    /// A window that waits for work run off the UI thread (Run: shown until the work ends); Result is what the work
    /// gave, null when it failed (the user is shown why).
    /// </summary>
    public class WaitDialog : IDisposable
    {
        private readonly Visual _owner;
        private readonly string _text;
        private readonly Func<WaitDialog, object> _work;
        private Window _window;

        public WaitDialog(Visual owner, string text, Func<WaitDialog, object> work, bool canCancel, WaitDialogStyle style)
        {
            _owner = owner;
            _text = text;
            _work = work;
        }

        public object Result { get; private set; }

        public void Run()
        {
            _window = new Window
            {
                Content = new TextBlock { Text = _text, Margin = new Thickness(20) },
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = _owner as Window ?? GUIcommon.FindAncestor<Window>(_owner)
            };
            Exception failure = null;
            var worker = new Thread(() =>
            {
                try
                {
                    Result = _work(this);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                _window.Dispatcher.BeginInvoke(new Action(_window.Close));
            }) { IsBackground = true };
            _window.Loaded += (sender, e) => worker.Start();
            _window.ShowDialog();
            if (failure != null)
                ExceptionWindow.Show(failure, _text);
        }

        public void Dispose()
        {
            if (_window != null && _window.IsVisible)
                _window.Close();
        }
    }

    /// <summary>Where the client keeps its own files (the user's application data).</summary>
    public static class PathService
    {
        public static string GetConfigurationPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Gardalor", "MonitoringClient");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>The user's settings of the client, by name (the user's registry).</summary>
    public class WindowsUserSettingsProvider
    {
        private const string KeyPath = @"Software\Gardalor\MonitoringClient";

        public string Get(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
                return key == null ? null : key.GetValue(name) as string;
        }

        public void Set(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                key.SetValue(name, value);
        }
    }

    /// <summary>A program's command line: its "-name value" options.</summary>
    public class CommandLineArgs
    {
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineArgs(string[] args, bool namedOptions)
        {
            for (var i = 0; args != null && i < args.Length; i++)
            {
                if (namedOptions && args[i].StartsWith("-") && i + 1 < args.Length)
                    _options[args[i].TrimStart('-')] = args[++i];
            }
        }

        /// <summary>The option's value; null when the line has none.</summary>
        public string this[string name]
        {
            get
            {
                string value;
                return _options.TryGetValue(name, out value) ? value : null;
            }
        }
    }

    /// <summary>The settings the command line sets: "-language culture" keeps the client's language.</summary>
    public class SettingsEditor
    {
        internal const string LanguageSetting = "Language";

        private readonly WindowsUserSettingsProvider _settings;
        private readonly CommandLineArgs _args;

        public SettingsEditor(WindowsUserSettingsProvider settings, CommandLineArgs args)
        {
            _settings = settings;
            _args = args;
        }

        public void ProcessSettingsActions()
        {
            var language = _args["language"];
            if (!string.IsNullOrEmpty(language))
                _settings.Set(LanguageSetting, new CultureInfo(language).Name);
        }
    }

    /// <summary>The client's language, as the user's settings keep it, for the login and the screens after it.</summary>
    public static class LoginLocalizationManager
    {
        public static void Initialize()
        {
            var language = new WindowsUserSettingsProvider().Get(SettingsEditor.LanguageSetting);
            if (!string.IsNullOrEmpty(language))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
        }
    }

    /// <summary>
    /// WPF's tablet support, which on a machine with a touch screen can make the windows stop answering: the program's
    /// tablet devices are removed (the usual workaround through the input manager's stylus logic).
    /// </summary>
    public static class SensorScreenHelper
    {
        public static void FixWpfTabletSupportProblems()
        {
            try
            {
                var devices = Tablet.TabletDevices;
                if (devices.Count == 0)
                    return;
                var stylusLogic = typeof(InputManager).InvokeMember("StylusLogic",
                    BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null, InputManager.Current, null);
                if (stylusLogic == null)
                    return;
                var removed = stylusLogic.GetType().GetMethod("OnTabletRemoved", BindingFlags.Instance | BindingFlags.NonPublic);
                while (devices.Count > 0 && removed != null)
                    removed.Invoke(stylusLogic, new object[] { (uint)0 });
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "Tablet support");
            }
        }
    }
}

namespace SharedLIB
{
    /// <summary>An error the program goes on after: logged.</summary>
    public static class ErrorHandling
    {
        public static void RegisterErrorAndContinueCurrentOperation(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
        }
    }
}

namespace McMonitorCommon
{
    /// <summary>An error of the monitoring client's screens: logged.</summary>
    public static class ErrorHandler
    {
        public static void HandleException(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
        }
    }
}
