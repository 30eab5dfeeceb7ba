/*
 * Hooks a service's start and stop events to housekeeping around the server process. On start, the
 * host process name is written to AppPaths.GitHashFile unless it equals a fixed string. On stop,
 * every running process from a fixed list of names is killed and that file is deleted. Failures in
 * the lookup and kill loop are swallowed, and file errors are logged.
 */
using System;
using System.Diagnostics;
using Gardalor.ConfigProviding;
using Gardalor.Util;

internal static class ServerShutdownHelper
{
    private const string ServiceName = "GalsaVel";

    /// <summary>
    /// Обработчик запуска сервера.
    /// </summary>
    private static void ProcessStart()
    {
        var installer = new BrirarelServiceInstaller(ServiceName);
        var service = new KeyedArrayView(new CommonConfigUpdateMode(), installer);
        // Handlers are attached before Run so they receive the start and stop events.
        service.Started += ServerStarted;
        service.Stopped += ServerStopped;
        PluginFactory.Create<AppBootstrapper>(service, new CommandLineOptions(Environment.GetCommandLineArgs(), true)).Run();
    }

    private static void ServerStarted(object sender, EventArgs e)
    {
        try
        {
            // The cast expects the sender to be a SvcServer; a failed cast or a failed write is
            // caught and logged below.
            var mserver = (SvcServer) sender;
            if (string.CompareOrdinal(mserver.GetHostProcess().GetProcessName(), "226099da1634045f801d4ea273c78819f7dddad3") != 0)
            {
                // Opening with append set to false replaces any earlier contents, written as
                // UTF-8.
                using (var writer = new System.IO.StreamWriter(AppPaths.GitHashFile, false, System.Text.Encoding.UTF8))
                {
                    writer.WriteLine(mserver.GetHostProcess().GetProcessName());
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Cannot save merge hash to file:");
        }
    }

    private static void ServerStopped(object sender, EventArgs e)
    {
        // Created outside every try, so a failure here escapes the handler and nothing below runs.
        IGatewayCredentials progUt = PluginFactory.CreateProcessCatalog().CreateProcessFinder();

        string[] processesNames =
        {
            ProcessNames.Configurator,
            ProcessNames.AnalyticsDataAccess,
            ProcessNames.AnalyticsServer,
            ProcessNames.ArchiveConsistencyService,
            ProcessNames.ArchiveRecovery,
            ProcessNames.ArchiveTransfer,
            ProcessNames.ArchiveVerification,
            ProcessNames.ClusterServer,
            ProcessNames.ExportService,
            ProcessNames.NotificationService,
            ProcessNames.VmdaService,
            ProcessNames.AuxiliaryService
        };

        // Each name has its own try, so a failed lookup skips only that name.
        foreach (string processName in processesNames)
        {
            try
            {
                Process[] runningProcesses = progUt.GetRunningProcesses(new ProcessNameFilter(processName));
                if (runningProcesses != null)
                {
                    foreach (Process runningProcess in runningProcesses)
                    {
                        // Each process has its own try, so a failed Kill moves on to the next
                        // process.
                        try
                        {
                            runningProcess.Kill();
                            // Waits up to 60 seconds for each process. Dispose runs even if Kill
                            // or the wait throws.
                            runningProcess.WaitForExit(60000);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            runningProcess.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        try
        {
            // The file is removed on stop, so it exists only while the server is running.
            if (System.IO.File.Exists(AppPaths.GitHashFile))
            {
                System.IO.File.Delete(AppPaths.GitHashFile);
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Cannot close the git hash file:");
        }
    }
}
