using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Gardalor
{
    /// <summary>
    /// Runs a console program (the guardian) through the hosting framework: its modules register, the program takes
    /// its services and runs on the calling thread until its Run returns (CameraServiceFactory's run, without the
    /// service's Ctrl+C wait: Ctrl+C ends the process). Also gives the program this computer's processes.
    /// </summary>
    public static class Factory
    {
        public static ConsoleApplicationResult ExecConsoleAppWithResultHandling<TModule>(IChannelEvents application, CommandLineOptions options)
            where TModule : RegistrationModule, new()
        {
            var run = CameraServiceFactory.RunService<TModule>(application, options);
            try
            {
                run.Start();
                return new ConsoleApplicationResult(run, null);
            }
            catch (Exception ex)
            {
                return new ConsoleApplicationResult(run, ex);
            }
        }

        public static ExecRunner GetExecRunner()
        {
            return new ExecRunner();
        }
    }

    /// <summary>How a console program's run ended: HandleResult releases the program and sets the exit code (1 when it failed).</summary>
    public class ConsoleApplicationResult
    {
        private readonly ServiceRun _run;
        private readonly Exception _error;

        public ConsoleApplicationResult(ServiceRun run, Exception error)
        {
            _run = run;
            _error = error;
        }

        public void HandleResult()
        {
            try
            {
                _run.Stop();
            }
            finally
            {
                if (_error != null)
                {
                    ErrorLogger.LogError(_error, "The program ended with an error");
                    Console.Error.WriteLine(_error);
                }
                Environment.ExitCode = _error != null ? 1 : _run.Terminator.ExitCode;
            }
        }
    }

    /// <summary>What a program reaches of the computer it runs on.</summary>
    public class ExecRunner : IProcessServices
    {
        public IManagedProcessService GetManagedProcessService()
        {
            return new ProcessManager();
        }

        public IServerTimerFactory GetServerTimerFactory()
        {
            return new ServerTimerFactory();
        }

        public ExportTaskReminder GetExportTaskReminder()
        {
            return new ExportTaskReminder();
        }

        public ApplicationInfo GetApplicationInfo()
        {
            return new ApplicationInfo();
        }
    }

    /// <summary>The product's program the guardian watches: the server, started from the guardian's own folder.</summary>
    public class ApplicationInfo
    {
        public string GetApplicationStartFile()
        {
            return AppConstants.GalsaVelExeFileName + ".exe";
        }

        public static string GetAppRoot()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }

    /// <summary>Starts the server as the NVR edition (its -nvrmode switch, CommandLineArgs).</summary>
    public static class BrirarelLauncher
    {
        public static void LaunchNvrMode()
        {
            var startFile = Path.Combine(ApplicationInfo.GetAppRoot(), new ApplicationInfo().GetApplicationStartFile());
            new ProcessManager().StartProcess(new ProcessStartInfo(startFile, "-nvrmode"));
        }
    }

    /// <summary>The services every program shares; none of them is built yet, so it registers nothing.</summary>
    public class CommonModule : RegistrationModule
    {
    }
}

namespace Gardalor.Util
{
    /// <summary>The system's multimedia timer (winmm).</summary>
    public static class Kernel32
    {
        [DllImport("winmm.dll")]
        public static extern uint timeEndPeriod(uint period);
    }
}
