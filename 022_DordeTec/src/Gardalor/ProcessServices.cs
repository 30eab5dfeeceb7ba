using System;
using System.Windows.Threading;

namespace Gardalor
{
    /// <summary>What a program that hosts the server reaches of this computer (ExecRunner).</summary>
    public interface IProcessServices
    {
        IManagedProcessService GetManagedProcessService();

        IServerTimerFactory GetServerTimerFactory();

        ExportTaskReminder GetExportTaskReminder();
    }

    /// <summary>The export tasks the NVR edition is reminded of (the source names none of its members).</summary>
    public class ExportTaskReminder
    {
    }

    public interface ITimer
    {
        void Start();

        void Stop();
    }

    /// <summary>Makes timers that tick on a dispatcher's thread.</summary>
    public interface IServerTimerFactory
    {
        ITimer CreateAndStartTimer(TimeSpan interval, DispatcherPriority priority, EventHandler tick, Dispatcher dispatcher);
    }

    public class ServerTimerFactory : IServerTimerFactory
    {
        public ITimer CreateAndStartTimer(TimeSpan interval, DispatcherPriority priority, EventHandler tick, Dispatcher dispatcher)
        {
            var timer = new DispatcherTimerAdapter(new DispatcherTimer(interval, priority, tick, dispatcher ?? Dispatcher.CurrentDispatcher));
            timer.Start();
            return timer;
        }

        private sealed class DispatcherTimerAdapter : ITimer
        {
            private readonly DispatcherTimer _timer;

            public DispatcherTimerAdapter(DispatcherTimer timer)
            {
                _timer = timer;
            }

            public void Start()
            {
                _timer.Start();
            }

            public void Stop()
            {
                _timer.Stop();
            }
        }
    }
}

namespace Gardalor
{
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// The guardian (build/RalraNo, RalraNo.exe beside the program), which restarts the server when it stops
    /// answering: started when none runs, with -nvrmode in the NVR edition (it then restarts the server in NVR mode).
    /// </summary>
    public static class Guardian
    {
        public static void SetNvrState()
        {
            Start("-nvrmode");
        }

        public static void SetNormalState()
        {
            Start(string.Empty);
        }

        private static void Start(string arguments)
        {
            var processService = new ProcessManager();
            var running = processService.GetProcessesByName(new ProcessName(ProcessNames.Guardian));
            foreach (var process in running)
                process.Dispose();
            if (running.Length > 0)
                return;
            var startFile = Path.Combine(ApplicationInfo.GetAppRoot(), ProcessNames.Guardian + ".exe");
            processService.StartProcess(new ProcessStartInfo(startFile, arguments) { UseShellExecute = false });
        }
    }
}

namespace Gardalor.Configurator
{
    using System.Diagnostics;
    using System.IO;

    public static class StartConfiguratorHelper
    {
        /// <summary>Starts the configurator beside the program, logged in with the credentials (as the client is started).</summary>
        public static void LaunchConfigurator(UserCredentials credentials, string additionalCommandLineArgs)
        {
            var arguments = string.Format(" -server {0} -port {1} -user \"{2}\" -usertype {3}", credentials.ServerInfo, credentials.ServerPort,
                credentials.Username, CommandLineArgs.GetUserTypeString(credentials.ClientCredentials));
            if (!string.IsNullOrEmpty(credentials.PassHash))
                arguments += " -ph " + CommandLineArgs.GetUserPasswordString(credentials.ClientCredentials);
            arguments += " " + additionalCommandLineArgs;
            using (Process.Start(new ProcessStartInfo(Path.Combine(ApplicationInfo.GetAppRoot(), ProcessNames.Configurator + ".exe"), arguments) { UseShellExecute = false }))
            {
            }
        }
    }
}
