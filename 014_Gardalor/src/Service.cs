/*
 * Holds a settable availability flag and, once a minute, turns the running server's info into a
 * status that is handed to a StatusBeeper. UpdateStatus does nothing unless a specific DLL existed
 * in the current directory when the monitor was built. GetServerStatus chooses Error or Enabled
 * from ServerInfoChecker's verdict on the info from ServerInfoFactory.
 */
using System;
using System.IO;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

public class ServerStatusService : IAvailabilityStatus, IService
{
    public bool IsAvailable { get; set; }
}

internal partial class ServerStatusMonitor
{
    private readonly ISingleServerConfigReader serverConfigReader;
    private readonly IAvailabilityStatus serverStatusService;
    private readonly bool isNeuroDetectLicenseEnabled;
    private DateTime lastCheckingDateTime;
    private readonly StatusBeeper statusReporter = new StatusBeeper();
    private readonly TimeSpan checkInterval = new TimeSpan(0, 1, 0);

    public ServerStatusMonitor(ISingleServerConfigReader serverConfigReader,
        IAvailabilityStatus serverStatusService)
    {
        if (serverConfigReader == null)
            throw new ArgumentNullException("serverConfigReader");
        if (serverStatusService == null)
            throw new ArgumentNullException("serverStatusService");

        this.serverConfigReader = serverConfigReader;
        this.serverStatusService = serverStatusService;
        // MinValue makes the first UpdateStatus call run a check at once.
        lastCheckingDateTime = DateTime.MinValue;

        // The relative path is resolved against the process's current directory, and it is checked
        // only here, once.
        isNeuroDetectLicenseEnabled = File.Exists("HaspShield32.dll");
    }

    public void UpdateStatus()
    {
        if (!isNeuroDetectLicenseEnabled)
            return;

        DateTime curDate = DateTime.Now;
        // Example: a check at 10:00:00 makes calls before 10:01:00 return without work, and the
        // first call at or after 10:01:00 checks again.
        if (lastCheckingDateTime + checkInterval <= curDate)
        {
            var serverStatus = GetServerStatus();
            statusReporter.SetStatus(serverStatus);
            lastCheckingDateTime = curDate;
        }
    }

    private StatusBeeper.ServerStatus GetServerStatus()
    {
        StatusBeeper.ServerStatus status;
        // IsSensitiveProcedureComplete returns false as written, so the choice is always made from
        // the server info.
        if (IsSensitiveProcedureComplete())
        {
            status = StatusBeeper.ServerStatus.ShutdownStarted;
        }
        else
        {
            var serverInfo = ServerInfoFactory.GetServerInfo(serverConfigReader, serverStatusService); //Получаем информацию о запущенном сервере
            if (ServerInfoChecker.HasError(serverInfo))
            {
                status = StatusBeeper.ServerStatus.Error;
            }
            else
            {
                status = StatusBeeper.ServerStatus.Enabled;
            }
        }

        return status;
    }

    private bool IsSensitiveProcedureComplete()
    {
        return false;
    }
}
