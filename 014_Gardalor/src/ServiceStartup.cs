/*
 * Sets up and runs the process as an automatic delayed-start service whose name comes from the
 * server address file, falling back to LegacyServiceName when none is found. When the service
 * starts, a non-legacy name is written back to that file. When it stops, a fixed set of related
 * processes is killed and the file is deleted, so a later Run finds no file and uses the legacy
 * name unless something writes it again.
 */
using System;
using System.IO;
using System.Text;

internal static class ServiceStartup
{
    private const string LegacyServiceName = "GalsaVel";
    private const string LegacyDisplayName = "Galsavel";

    internal static void Run()
    {
        var commandLine = FindImagePath();
        var serviceInstaller = new ServiceInstaller(commandLine);

        // A null result or a trimmed empty line both count as no name. Example: a file whose first
        // line is spaces gives "" and the legacy values.
        if (!string.IsNullOrEmpty(commandLine))
        {
            serviceInstaller.ServiceName = commandLine;
            serviceInstaller.DisplayName = commandLine;
            serviceInstaller.Description = commandLine;
        }
        else
        {
            serviceInstaller.ServiceName = LegacyServiceName;
            serviceInstaller.DisplayName = ("Brirarel™ disaster recovery");
            serviceInstaller.Description = ("Brirarel™ disaster recovery Service");
        }

        // Both start settings are applied in either branch, before the wrapper is created.
        serviceInstaller.DelayedAutoStart = true;
        serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
        var serviceWrapper = new ServiceWrapper(new ServerHost(), serviceInstaller);
        // The handlers are attached before the service runs so that both the start and stop events
        // reach them.
        serviceWrapper.Started += OnServiceStarted;
        serviceWrapper.Stopped += CloseServers;
        var options = new CommandLineOptions(Environment.GetCommandLineArgs(), true);
        CameraServiceFactory.RunService<SingleServerConfigModule>((IChannelEvents)serviceWrapper, options).Run();
    }

    private static string FindImagePath()
    {
        try
        {
            if (File.Exists(AppPaths2.ServerAddressFile))
            {
                using (var reader = new StreamReader(AppPaths2.ServerAddressFile, Encoding.UTF8))
                {
                    var readString = reader.ReadLine();
                    // ReadLine returns null for an empty file, and the null-conditional operator
                    // passes that null through instead of calling Trim.
                    return readString?.Trim();
                }
            }
        }
        catch (Exception e)
        {
            LoggerFactory.LogException(e, "");
        }
        return null;
    }

    private static void OnServiceStarted(object sender, EventArgs e)
    {
        try
        {
            var serviceWrapper = (ServiceWrapper)sender;
            // The ordinal comparison is exact and case-sensitive, so only the exact legacy name
            // skips the write. The write overwrites the file (append is false) with the one name
            // line that FindImagePath reads back.
            if (string.CompareOrdinal(serviceWrapper.ServiceInstaller.ServiceName, LegacyServiceName) != 0)
            {
                using (var streamWriter = new StreamWriter(AppPaths2.ServerAddressFile, false, Encoding.UTF8))
                    streamWriter.WriteLine(serviceWrapper.ServiceInstaller.ServiceName);
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }
    }

    private static void CloseServers(object sender, EventArgs e)
    {
        var processFinder = DebugFlags.CreateSession().GetProcessFinder();
        // Twelve process names are each handled in their own try, so a lookup failure for one name
        // does not stop the rest.
        foreach (var serverName in new[] { ProcessNames.Configurator, ProcessNames.ClientProcessName, ProcessNames.ViewerProcessName, ProcessNames.ArchiveProcessName, ProcessNames.SyncProcessName, ProcessNames.ExporterProcessName, ProcessNames.AnalyzerProcessName, ProcessNames.MonitorProcessName, ProcessNames.RecorderProcessName, ProcessNames.PlayerProcessName, ProcessNames.UpdaterProcessName, ProcessNames.HelperProcessName })
        {
            try
            {
                var processesByName = processFinder.FindProcesses(new ProcessNameFilter(serverName));
                if (processesByName != null)
                {
                    foreach (var process in processesByName)
                    {
                        // Kill errors, such as a process that has already exited, are swallowed,
                        // and finally still disposes each process.
                        try
                        {
                            process.Kill();
                            // Waits up to 60 seconds for each process, so the stop can take that
                            // long per process found.
                            process.WaitForExit(60 * 1000);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            process.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // Removing the file after the processes are closed means the next Run starts from the
        // legacy name.
        try
        {
            if (File.Exists(AppPaths2.ServerAddressFile))
                File.Delete(AppPaths2.ServerAddressFile);
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }
    }
}
