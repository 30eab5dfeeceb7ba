using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Basic.Utils.Events;

namespace Gardalor
{
    /// <summary>
    /// The program this process runs: its start file and folder, its process name, the system it runs on, and its
    /// edition (this build is not the demo edition, as the server's IsDemoMode says, so the demo checks are false).
    /// </summary>
    public static class PlatformInfo
    {
        public static string ExecuteFullFileName
        {
            get { return Path.GetFullPath(Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : AppDomain.CurrentDomain.BaseDirectory); }
        }

        public static string DirectoryWithExeFile
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>The process name of this program (its start file without ".exe").</summary>
        public static string MainProcessName
        {
            get { return Path.GetFileNameWithoutExtension(ExecuteFullFileName); }
        }

        public static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static bool IsDemoVersion()
        {
            return false;
        }

        /// <summary>The demo edition for this country (the purchase links it shows).</summary>
        public static bool IsUrlInvalid()
        {
            return IsDemoVersion();
        }

        /// <summary>The demo edition for other countries.</summary>
        public static bool IsUrlInvalidForeign()
        {
            return false;
        }
    }

    /// <summary>The standalone server's settings that its parts read: standalone mode, the data folder, the edition.</summary>
    public static class GeneralConfig
    {
        public static bool IsStandaloneMode { get; set; }

        public static string GetAppDataDir()
        {
            return AppDataLocator.GetAppDataPath();
        }

        public static bool IsDemoMode()
        {
            return PlatformInfo.IsDemoVersion();
        }
    }

    public static class ExeVersionInfo
    {
        /// <summary>The version of the program's start file.</summary>
        public static string GetProductVersion()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version.ToString();
        }
    }

    /// <summary>The log of the program's GUI parts (the common error log).</summary>
    public static class ExceptionLogger
    {
        public static IMcLogger Logger
        {
            get { return ErrorLogger.GetLogger("Errors"); }
        }

        public static void LogException(Exception exception, string info)
        {
            ErrorLogger.LogException(exception, info);
        }
    }

    public static class ApplicationManager
    {
        /// <summary>Ends the WPF application with the exit code (at once when there is none).</summary>
        public static void ShutdownApplication(int exitCode)
        {
            ErrorLogger.IsExiting = true;
            if (Application.Current == null)
                Environment.Exit(exitCode);
            else
                Application.Current.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown(exitCode)));
        }
    }

    /// <summary>An event one program sends the others on this computer (InterproccessEventsExchange).</summary>
    [Serializable]
    public abstract class InterprocessEventBase
    {
    }

    /// <summary>Asks the standalone server started from the same folder as the initiator to show its status window.</summary>
    [Serializable]
    public class ShowStatusWindowNotify : InterprocessEventBase
    {
        public ShowStatusWindowNotify() { }
        public ShowStatusWindowNotify(string initiatorFullPath) { InitiatorFullPath = initiatorFullPath; }

        public string InitiatorFullPath { get; set; }
    }

    /// <summary>
    /// Events between the programs of this computer through a file of the programs' data folder: Send writes the event
    /// into it; a listener (StartListen) raises EventReceived with each event written after it started (with the one
    /// the file already holds too when told to), on a pool thread.
    /// </summary>
    public class InterproccessEventsExchange
    {
        private readonly string _path;
        private FileSystemWatcher _watcher;

        public InterproccessEventsExchange(string fileName)
        {
            _path = Path.Combine(AppDataLocator.GetAppDataPath(), fileName);
        }

        public EventHandler<EventArg<InterprocessEventBase>> EventReceived { get; set; }

        public void Send(InterprocessEventBase interprocessEvent)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var temporary = _path + "." + Guid.NewGuid().ToString("N");
            using (var file = File.Create(temporary))
                new BinaryFormatter().Serialize(file, interprocessEvent);
            if (File.Exists(_path))
                File.Replace(temporary, _path, null);
            else
                File.Move(temporary, _path);
        }

        public void StartListen(bool receiveCurrentEvent)
        {
            StopListen();
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(_path), Path.GetFileName(_path));
            _watcher.Created += (sender, e) => Receive();
            _watcher.Changed += (sender, e) => Receive();
            _watcher.Renamed += (sender, e) => Receive();
            _watcher.EnableRaisingEvents = true;
            if (receiveCurrentEvent && File.Exists(_path))
                Receive();
        }

        public void StopListen()
        {
            if (_watcher == null)
                return;
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
            _watcher = null;
        }

        private void Receive()
        {
            InterprocessEventBase received;
            try
            {
                using (var file = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    received = (InterprocessEventBase)new BinaryFormatter().Deserialize(file);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Interprocess event not read");
                return;
            }
            var handler = EventReceived;
            if (handler != null)
                handler(this, new EventArg<InterprocessEventBase>(received));
        }
    }
}
