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
    public static partial class Log
    {
        public static void Err(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
        }

        public static void Exception(Exception exception, string message)
        {
            ErrorLogger.LogException(exception, message);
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
